using UnityEngine;

/// <summary>
/// Extend this class to gain access to a virtual bool that validates whether the object is to
/// be instanced in the current game. Extend this class to specify more detailed validation methods
/// to support setting configurations for multiple game types.
/// </summary>
public abstract class ValidateInMode : MonoBehaviour
{
    /// <summary>
    /// Returns whether whether this object is valid in the current environment.
    /// Extend this class to override this behaviour based on the need.
    /// </summary>
    public virtual bool GetIsValid()
    {
        return true;
    }

    /// <summary>
    /// Just checks for a valid GameObject, and then gets the bool component for ValidateInMode and returns its validity.
    /// Returns true if the component is not found.
    /// </summary>
    /// <param name="go"></param>
    /// <returns></returns>
    public static bool CheckObjectIsValid(GameObject go)
    {
        if (go == null)
        {
            return false;
        }

        // Only the first ValidateInMode on the object is asked.
        var toMode = go.GetComponent<ValidateInMode>();
        return toMode == null || toMode.GetIsValid();
    }
}

using UnityEngine;

/// <summary>
/// A named spot in the scene (a spawn or return point). Every MappedTransform is listed under its
/// id in MappedTransformDictionary for as long as it exists.
/// </summary>
public class MappedTransform : MonoBehaviour
{
    public string Id;

    private string _registeredId;

    private void Awake()
    {
        _registeredId = string.IsNullOrEmpty(Id) ? name : Id;
        MappedTransformDictionary.Add(_registeredId, this);
    }

    private void OnDestroy()
    {
        MappedTransformDictionary.Remove(_registeredId, this);
    }
}

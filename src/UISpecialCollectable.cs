using UnityEngine;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Triggerable;
using Playful.SuperLucky.Records;

/// <summary>
/// Adds more flexibility to UIActivateSpecialCollectable: If everything's managed in the one place (rather than
/// the more delicate world of prefabs or shaders), it's easier and slightly safer.
/// </summary>
public partial class UISpecialCollectable : MonoBehaviour
{
    /// <summary>
    /// Whenever we hack active, we name our container this.
    /// </summary>
    public const string FairyContainerName = "FairyContainer";

	/// <summary>
	/// Activate if we collect it, deactivate if we don't.
	/// </summary>
	public GameObject ToActivate;

	/// <summary>
	/// Deactivate if we collect it, activate if we don't.
	/// </summary>
	public GameObject ToDeactvate;

	/// <summary>
	/// Name used for collectable.
	/// </summary>
	public string CollectableName;

	/// <summary>
	/// Whether this is locked to the level data (presently, this needs to be true if
	/// prefab instances are persistent across scenes).
	/// </summary>
	public bool CheckLevelData = true;

	/// <summary>
	/// Readonly value indicates what the collect state of this object -should- be.
	/// </summary>
	public bool ShouldBeActive
	{
		get;
		private set;
	}

    /// <summary>
    /// Refresh our state when enabled
    /// </summary>
    void OnEnable()
    {
        // State is recomputed on every enable, since the collected state may have changed while
        // disabled.
        Refresh();
    }

    /// <summary>
    /// Reactivates the fairy container, sending it an OnEnable if that container is active already.
    /// (Must be called prior to the next select, in some cases)
    /// </summary>
    public static void Hacktivate()
    {
        // Apparently we can't rely on -people- to keep their data sane, so now we hunt for strings
        // in order to keep behavior sane.
        GameObject fairyContainer = UniqueTag.GetObject(FairyContainerName);
        if (fairyContainer != null)
        {
            // An already active container gets no OnEnable from Unity, so the message is sent by
            // hand to it and its direct children only.
            if (fairyContainer.activeSelf)
            {
                // Oh, goddesses. Why must we -touch- that accursed fairy container,
                // and yet...
                // Send an enable message. Then send one to all the children.
                fairyContainer.SendMessage("OnEnable", SendMessageOptions.DontRequireReceiver);

                foreach (Transform t in fairyContainer.transform)
                {
                    t.SendMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                // Since not active, this will send the OnEnable message
                // to us and all of our children..
                fairyContainer.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Bloop!
    /// </summary>
    public void Bloop()
    {
        // The scale tween runs on the parent of ToActivate, doubling its current scale and
        // returning over 0.35 seconds.
        Vector3 defaultScale = ToActivate.transform.parent.localScale;
        Vector3 midVec = defaultScale * 2f;
        GoSpline scaleSpline =  new GoSpline(new Vector3[]
        {
            defaultScale, midVec, defaultScale
        });
        Go.to(ToActivate.transform.parent, 0.35f, new GoTweenConfig().scalePath(scaleSpline));
    }

    /// <summary>
    /// Forces the object's active state to equal the provided value.
    /// </summary>
    public void ForceState(bool state)
    {
        if (ToActivate != null)
        {
            ToActivate.SetActive(state);
            // Only the collectable collected most recently bloops when shown.
            if (state && SpecialCollectable.LastCollected == CollectableName)
            {
                Bloop();
            }
        }
        
        if (ToDeactvate != null)
        {
            ToDeactvate.SetActive(!state);
        }
    }
}

/// <summary>
/// The kind of link a shared trigger or signal field draws between the components that send and receive it.
/// </summary>
public enum VisualLinkType
{
    Trigger,
    Signal
}

/// <summary>
/// The stages of a platform's movement that it reports through PlatformActionEvent.
/// </summary>
public enum PlatformActionType
{
    None,
    OnBeginMovement,
    OnBeginMovementTranslation,
    OnEndMovementTranslation,
    OnEndMovement,
    OnBeginRumble,
    OnEndRumble,
    OnBreak
}

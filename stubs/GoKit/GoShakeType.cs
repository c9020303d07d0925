// Stand-in for GoKit's GoShakeType: what a shake tween moves.
public enum GoShakeType
{
    Position,
    Scale
}

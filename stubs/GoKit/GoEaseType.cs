// Stand-in for GoKit's GoEaseType: the easing curves the game's tweens name.
public enum GoEaseType
{
    Linear,
    SineIn,
    SineOut,
    SineInOut,
    BounceOut
}

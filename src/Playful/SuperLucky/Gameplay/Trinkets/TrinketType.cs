/*
 * Kinds of trinket, ranging from coins and health to a custom string.
 */
namespace Playful.SuperLucky.Gameplay.Trinkets
{
    public enum TrinketType
    {
        Coin,
        Health,
        LuckLetter,
        Shamrock,
        Points,
        BonusLife,
        CustomString
    }
}

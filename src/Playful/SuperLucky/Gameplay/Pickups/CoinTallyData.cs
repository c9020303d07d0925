namespace Playful.SuperLucky.Gameplay.Pickups
{
    /// <summary>
    /// The coin tally as kept in StaticData.
    /// </summary>
    public class CoinTallyData
    {
        public CoinTally Tally = CoinTally.Instance;
    }
}

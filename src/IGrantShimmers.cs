/// <summary>
/// Something that hands out collectibles when it is used up: how many coins (shimmers) and special
/// collectibles it will spawn in all.
/// </summary>
public interface IGrantShimmers
{
    int ShimmerSpawnCount { get; }

    int SpecialSpawnCount { get; }
}

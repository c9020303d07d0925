namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// A step that hooks into the stages of a level generator; generators call every one found on
    /// their object and its children.
    /// </summary>
    public interface ILevelGenerationOp
    {
        void OnGenerationBegin(LevelGenerator generator);
        void OnSocketsSelected(LevelGenerator generator);
        void OnPlatformsFinished(LevelGenerator generator);
        void OnGenerationEnd(LevelGenerator generator);
    }
}

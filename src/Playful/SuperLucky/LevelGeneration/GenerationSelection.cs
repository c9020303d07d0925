using System.Collections.Generic;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// The sockets picked for each slot of the level being generated, kept in StaticData.
    /// </summary>
    public class GenerationSelection
    {
        public readonly Dictionary<string, string> SocketsBySlot = new Dictionary<string, string>();
    }
}

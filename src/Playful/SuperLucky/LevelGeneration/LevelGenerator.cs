using System;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// Base of the generators that build a level from placed platforms.
    /// </summary>
    public abstract class LevelGenerator : Element
    {
        /// <summary>
        /// What a caller asks of a socket.
        /// </summary>
        public class SocketMeta
        {
            public string CategoryConstraint;
        }

        public abstract IEnumerable<GameObject> PlacedPlatforms { get; }

        public abstract int PlacedPlatformCount { get; }

        public abstract int Seed { get; }

        /// <summary>
        /// The base generator holds no sockets of its own, so it finds none; generators that load
        /// sockets look them up.
        /// </summary>
        public virtual GenerationSocket GetSocketForMeta(SocketMeta meta)
        {
            return null;
        }

        /// <summary>
        /// Runs the action on every generation step on this object and its children.
        /// </summary>
        protected void DoGenerationOp(Action<ILevelGenerationOp> action)
        {
            foreach (var op in GetComponentsInChildren<ILevelGenerationOp>())
            {
                action(op);
            }
        }
    }
}

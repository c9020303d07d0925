/*
 * Player contract that exposes only its Transform.
 */
using UnityEngine;

namespace Playful.Unity.Entities
{
    public interface IPlayer
    {
        Transform GetTransform();
    }
}

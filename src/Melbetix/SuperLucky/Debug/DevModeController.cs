/*
 * Destroys its own GameObject as soon as it wakes, while its static members stay callable without
 * an instance. These are a rumble version setting that starts at Original, and projectile and
 * trinket recording and logging hooks whose bodies are empty.
 */
using UnityEngine;

namespace Playful.SuperLucky.Debug
{
    public class DevModeController : MonoBehaviour
    {
        public enum RumbleVersion
        {
            Original,
            V1,
            V2
        }

        public static RumbleVersion CinematicRumbleVersion = RumbleVersion.Original;

        public static DevModeController Instance { get; private set; }

        private static int _sceneIndex;

        private void Awake()
        {
            Destroy(gameObject);
        }

        public static void RecordProjectileCollision(GameObject projectile, Collision collisionData)
        {
        }

        public static void RecordProjectileTimeout(Unity.ProjectileSystem.Projectile projectile)
        {
        }

        public static void LogTrinketCollection(Gameplay.Trinkets.Trinket trinket)
        {
        }

        public static void LogTrinketCreation(Gameplay.Trinkets.Trinket trinket)
        {
        }
    }
}

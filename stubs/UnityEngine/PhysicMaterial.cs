// Stand-in for UnityEngine.PhysicMaterial: the friction and bounce of a collider's surface (kept, not simulated).
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public float bounciness;
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
    }
}

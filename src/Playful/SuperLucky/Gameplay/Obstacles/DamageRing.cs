/*
 * Damages the player on every frame their capsule overlaps a ring-shaped band around this object,
 * tested in local space rather than with physics. Update first skips a missing, dead or
 * invulnerable player. It then checks a vertical slab and whether the horizontal distance falls
 * within the band. Gizmos draw the ring in scaled local space and the band edges at world radius.
 */
namespace Playful.SuperLucky.Gameplay.Obstacles
{
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
using Playful.SuperLucky.Interactions;

public class DamageRing : MonoBehaviour
{
    [SerializeField]
    private float _ringOffset;

    [SerializeField]
    private EffectData _damageEffect;

    [SerializeField]
    private float _ringLocalRadius = 1.0f;

    [SerializeField]
    private float _edgeRadius = 0.5f;

    [SerializeField]
    private float _ringHeight = 1.0f;

    void DamagePlayer()
    {
        if (_damageEffect != null)
        {
            // Only reached from Update after the player null check, so Instance is assumed present
            // here.
            _damageEffect.DoEffects(PlayerController.Instance.transform.position);
        }

        PlayerController player = PlayerController.Instance;
        player.Events.SendEvent(new DamageInteractionEvent(this));
    }

    void Update()
    {
        PlayerController player = PlayerController.Instance;
        if (player == null || player.IsDead || player.Health.Invulnerable)
        {
            return;
        }

        // Check if player is the correct height to collide with ring
        Vector3 pos = transform.InverseTransformPoint(player.transform.position);
        // The slab runs from one collider height below _ringOffset to _ringHeight above it. A
        // player below the ring base whose capsule still reaches up into it therefore counts.
        float height = player.Collider.height;
        if (pos.y < _ringOffset - height || pos.y > _ringOffset + _ringHeight)
        {
            return;
        }

        // Check if within circle
        float playerRadius = (player.Collider.radius + _edgeRadius) / transform.lossyScale.x;
        float delta = _ringLocalRadius - playerRadius;
        float delta2 = _ringLocalRadius + playerRadius;
        pos.y = 0;
        float sqrMag = pos.sqrMagnitude;
        // When the player radius exceeds the ring radius, the inner bound drops to 0 and the band
        // becomes a solid disc.
        float sqrInner = delta > 0 ? delta * delta : 0;
        if (sqrMag < sqrInner || sqrMag > delta2 * delta2)
        {
            return;
        }

        DamagePlayer();
    }

    private void OnDrawGizmos()
    {
        // Draw at center
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.red;
        Vector3 delta = Vector3.up * _ringOffset;
        HelperFunctions.DrawGizmoWireCircle(delta, _ringLocalRadius);
        HelperFunctions.DrawGizmoWireCircle(Vector3.up * (_ringOffset + _ringHeight), _ringLocalRadius);

        // Draw edges
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        Gizmos.color = Color.yellow;
        float radius = transform.lossyScale.x * _ringLocalRadius;
        HelperFunctions.DrawGizmoWireCircle(delta, radius - _edgeRadius);
        HelperFunctions.DrawGizmoWireCircle(delta, radius + _edgeRadius);
    }
}
}

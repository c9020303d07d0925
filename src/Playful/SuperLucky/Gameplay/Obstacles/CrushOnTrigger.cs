/*
 * Crushes a grounded player when this trigger volume comes down onto them. It sends a damage
 * event, calls Squish, and, when Squish returns true, moves the player to their last ground
 * contact position. A smoothed copy of the object's position, updated every frame, tells whether
 * the object is descending. While a crush is active, further trigger contacts only push back the
 * end time. Update calls EndCrush, which unsquishes, once that time passes.
 */
namespace Playful.SuperLucky.Gameplay.Obstacles
{
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
using Playful.SuperLucky.Interactions;

public class CrushOnTrigger : MonoBehaviour
{
    [SerializeField]
    private float _crushHoldDuration = 0.5f;

    /// <summary>
    /// Each Update moves _lastPosition a tenth of the way toward the current position. Example: a
    /// drop from y=5 to y=4 in one frame leaves the average at 4.9, which is above the object, so
    /// it reads as moving down.
    /// </summary>
    private const int AveragingSamples = 10;
    private Vector3 _lastPosition;
    private float _crushEndDuration;
    private bool _crushing;

    private void BeginCrush()
    {
        if (PlayerController.Instance == null)
        {
            return;
        }

        // Sending damage and Squish again are skipped, and the hold window is restarted from now.
        if (_crushing) // Already crushing, just increase duration
        {
            _crushEndDuration = Time.time + _crushHoldDuration;
            return;
        }

        _crushing = true;
        _crushEndDuration = Time.time + _crushHoldDuration;
        PlayerController player = PlayerController.Instance;
        player.Events.SendEvent(new DamageInteractionEvent(this));
        if (player.Squish(this))
        {
            player.transform.position = PlayerController.Instance.LastGroundContactPosition;
        }
    }

    private void EndCrush()
    {
        if (!_crushing)
        {
            return;
        }

        // The flag is cleared before the player check, so a missing player still ends the crush
        // state.
        _crushing = false;
        if (PlayerController.Instance == null)
        {
            return;
        }

        PlayerController.Instance.Unsquish(this);
    }

    private void HandleTrigger(Collider hitCollider)
    {
        if (!hitCollider.CompareTag("Player"))
        {
            return;
        }

        // Check for moving down or already crushing
        if (!_crushing)
        {
            // Only an average strictly below the current height rejects the contact, so a volume
            // at rest, whose average has caught up, also passes.
            if (_lastPosition.y < transform.position.y)
            {
                return;
            }
        }

        PlayerController controller = hitCollider.GetComponentInParent<PlayerController>();
        // The Grounded requirement applies only to starting a crush. During a crush, any move
        // state keeps extending it.
        if (controller == null || (!_crushing && controller.MoveState != PlayerMoveState.Grounded))
        {
            return;
        }

        BeginCrush();
    }

    private void OnTriggerEnter(Collider hitCollider)
    {
        HandleTrigger(hitCollider);
    }

    private void OnTriggerStay(Collider hitCollider)
    {
        HandleTrigger(hitCollider);
    }

    private void Start()
    {
        _lastPosition = transform.position;
    }

    private void Update()
    {
        // Smooth out position to mellow out smaller up and down movements
        _lastPosition += (transform.position - _lastPosition) / AveragingSamples;

        // Check for de-squish
        if (_crushing && Time.time > _crushEndDuration)
        {
            EndCrush();
        }
    }

    private void OnDrawGizmos()
    {
        // Red marks the smoothed position and green the actual one.
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(_lastPosition, 0.1f);
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, 0.1f);
    }
}
}

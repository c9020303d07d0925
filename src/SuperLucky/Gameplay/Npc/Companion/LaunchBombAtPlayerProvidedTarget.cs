/*
 * Turns a companion fire press into a bomb launch at the aimed point, with a cooldown shared by
 * every press. With _shouldFireInstantly set, it launches a bomb at the aim point directly.
 * Otherwise it hands the NPC to the bomber controller with a temporary target object at the aim
 * point and starts its attack routine. After a fixed delay, BackToChase gives control back to the
 * chasing controller and restores the remembered target. _isLaunching keeps a second hand-over
 * from starting before the first returns.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Events;

namespace SuperLucky.Gameplay.Npc.Companion
{
    /// <summary>
    /// Controls the flow of events for companion spawning ordnance at desired destination
    /// NPCChasingController takes it over and continues behavior post ordnance launch
    /// </summary>
    [RequireComponent(typeof(NPCBomberController))]
    [RequireComponent(typeof(NPCChasingController))]
    [RequireComponent(typeof(CompanionTargetVisualIndicator))]
    public class LaunchBombAtPlayerProvidedTarget : MonoBehaviour
    {
        [SerializeField] private float _launchCooldown = 0.5f;
        [TooltipAttribute("Delay duration begins when bomb is spawned")]
        private float _returnToPlayerDelay = 2.5f;
        [SerializeField] private bool _shouldFireInstantly;

        /// <summary>
        /// Counted down in Update, using frame time.
        /// </summary>
        private float _currentCooldown;
        private NPCBomberController _npcBomberController;
        private NPCChasingController _npcChasingController;
        private CompanionTargetVisualIndicator _targetIndicator;
        private GameObject _companionAnchorTarget;
        private GameObject _bomberTarget;
        private bool _isLaunching;

        private void Start()
        {
            _npcBomberController = GetComponent<NPCBomberController>();
            _npcChasingController = GetComponent<NPCChasingController>();
            _targetIndicator = GetComponent<CompanionTargetVisualIndicator>();

            PlayerController.Instance.Events.RegisterEventHandler<PlayerCompanionFireEvent>(OnLaunchEvent);
        }

        private void OnDestroy()
        {
            // Skips unregistering when the player is already gone.
            if (PlayerController.Instance != null)
            {
                PlayerController.Instance.Events.RemoveEventHandler<PlayerCompanionFireEvent>(OnLaunchEvent);
            }
        }

        private void Update()
        {
            if (_currentCooldown > 0)
            {
                _currentCooldown -= Time.deltaTime;
            }
        }

        private void OnLaunchEvent(PlayerCompanionFireEvent e)
        {
            if (_currentCooldown > 0)
            {
                return;
            }
            // The cooldown is re-armed and the indicator moved even for a press that arrives
            // mid-launch and then starts nothing.
            _currentCooldown = _launchCooldown;
            _targetIndicator.PutCompanionTargetIndicator(e.PlayerAimTarget);
            if (_shouldFireInstantly)
            {
                _npcBomberController.LaunchAtTarget(_npcBomberController.PrimaryLaunchPrefab, e.PlayerAimTarget);
            }
            else if (!_isLaunching)
            {
                _isLaunching = true;
                if (_companionAnchorTarget == null)
                {
                    // Captured only while empty, so later launches restore the same anchor target.
                    _companionAnchorTarget = _npcChasingController.NPC.Target;
                }
                if (_bomberTarget == null)
                {
                    // Recreated after BackToChase destroys it, because a destroyed object compares
                    // equal to null.
                    _bomberTarget = new GameObject("BomberTarget");
                }
                _bomberTarget.transform.position = e.PlayerAimTarget;
                _npcBomberController.NPC.Target = _bomberTarget;
                _npcBomberController.NPC.ActiveController = _npcBomberController;
                StartCoroutine(_npcBomberController.AttackRoutine());
                StartCoroutine(BackToChase());
            }
        }

        public System.Collections.IEnumerator BackToChase()
        {
            yield return new WaitForSeconds(_returnToPlayerDelay);
            // Returns control to the chasing controller, which resumes following the restored
            // target.
            _npcBomberController.NPC.ActiveController = GetComponent<NPCChasingController>();
            _npcBomberController.NPC.Target = _companionAnchorTarget;
            Destroy(_bomberTarget);
            _targetIndicator.DestroyCompanionTargetIndicator();
            _isLaunching = false;
        }
    }
}

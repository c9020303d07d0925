/*
 * Keeps an NPC buried until it is provoked, then reveals it. Start marks it as burrowing, freezes
 * its rigidbody's position and rotation, and registers handlers. A target change, or a continuing
 * burrow interaction, unburrows it: it switches layer, sets up the ground-wandering passive
 * controller, plays ambush effects, hides the dirt mound, drops the squish damage types, turns on
 * objects and restores the rigidbody constraints. Being stunned or dying while still buried plays
 * a buried death reaction, once.
 */
using UnityEngine;
using Playful.Unity.Events;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Npc.Controllers;
using Playful.SuperLucky.Interactions;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
	public class NpcAmbushModifier : NPCModifier
	{
        #region Serialized Fields
		
            [SerializeField]
		    private float _burrowedStunDuration = 3f;
            [SerializeField]
            private string _burrowedDeathAnimTrigger;
            [SerializeField]
            private string _unburrowedDeathVisualEffect;
            [SerializeField]
            private string _unburrowedDeathSoundEffect;
            [SerializeField]
            private string _unburrowedAmbushVisualEffect;
            [SerializeField]
            private string _unburrowedAmbushSoundEffect;
            [SerializeField]
            private NpcKnockbackResponse _normallyLethalKnockbackResponse;
            [SerializeField]
            private GameObject _dirtMound;
			[SerializeField]
		    private GameObject[] _unburrowedObjectsEnabled;
		#endregion


        #region Local Constants
		    /// <summary>
		    /// Looked up once in Start. NameToLayer returns -1 when no layer has this name.
		    /// </summary>
		    private const string UnburrowLayerName = "DoesNotCollideWithBurrow";
		#endregion


        #region Fields
			
	        /// <summary>
	        /// Wander settings applied to the passive controller on unburrow.
	        /// </summary>
	        private float _defaultWriggleWanderRadius = 6f;
	        private float _defaultWriggleWanderSpeed = 3f;
	        private float _defaultWriggleTwitchSpeed = 2f;

            private NpcReduceHealthDamageResponse _healthResponse;
            /// <summary>
            /// Makes sure the buried death reaction plays only once.
            /// </summary>
            private bool _sentDeathTrigger;
            /// <summary>
            /// Guards OnEnable, which Unity calls before Start on the first enable.
            /// </summary>
            private bool _initialized;
            private Rigidbody _rb;
            private RigidbodyConstraints _rbConstraintsOriginal;
            private int _unburrowLayer;
        #endregion


        #region Unity Callbacks
		    private void Start()
            {
                _unburrowLayer = LayerMask.NameToLayer(UnburrowLayerName);
                _initialized = true;
                NPC.IsBurrowing = true;

                Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
                Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
                Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteraction);

                _rb = GetComponent<Rigidbody>();
                if (_rb != null)
                {
                    _rbConstraintsOriginal = _rb.constraints;
                    // |= adds the freeze flags and keeps the existing ones. The saved original is
                    // restored in EnableUnburrowedObjects.
                    _rb.constraints |= RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
                }
            }
        #endregion


        #region Local Methods
            private void Unburrow()
            {
                // Unburrowing happens once: after the first run IsBurrowing is false, so later
                // target changes do nothing here.
                if (!NPC.IsAlive || !NPC.IsBurrowing)
                {
                    return;
                }

                gameObject.layer = _unburrowLayer;

                var wiggle = NPC.PassiveController as NPCGroundWanderingController;
                if (wiggle != null)
                {
	                wiggle.WanderRadius = _defaultWriggleWanderRadius;
	                wiggle.WanderSpeed = _defaultWriggleWanderSpeed;
	                wiggle.TwitchSpeed = _defaultWriggleTwitchSpeed;
	                wiggle.enabled = true;
                }

                EffectUtil.PlayEffect(this,  _unburrowedAmbushSoundEffect);
                EffectUtil.PlayEffect(this,  _unburrowedAmbushVisualEffect);

                if (_dirtMound != null)
                    _dirtMound.SetActive(false);
                    
                // Change damage mask so we no longer hurt player
                _healthResponse = GetComponent<NpcReduceHealthDamageResponse>();
                if (_healthResponse != null)
                {
	                // Clears both squish bits and keeps the rest. A mask of
	                // NpcSquish|PlayerSquish|Default becomes Default.
	                _healthResponse.DamageMask &= ~(DamageMask.NpcSquish|DamageMask.PlayerSquish);
                }

                EnableUnburrowedObjects();

                NPC.IsBurrowing = false;

                if (_normallyLethalKnockbackResponse)
                {
	                _normallyLethalKnockbackResponse.SetKnockbackConditions(true);
                }
            }

		    private void OnTargetChanged(NPCTargetChangedEvent e)
		    {
			    Unburrow();
		    }

		    private void OnStateChange(NPCStateChangedEvent e)
		    {
                // Stun counts here too. OnBurrowInteraction unburrows before stunning, so that
                // path doesn't trigger the buried death reaction.
                if (NPC.State == NPCState.Dead || NPC.State == NPCState.Dying || NPC.State == NPCState.Stunned)
                {
                    if (NPC.IsBurrowing && !_sentDeathTrigger)
                    {
                        _sentDeathTrigger = true;
                        EnableUnburrowedObjects();
                        // The death effects play only when an animator exists. Only the trigger
                        // also needs a non-empty name.
                        if (NPC.Visual.Animator != null)
                        {
                            if (!string.IsNullOrEmpty(_burrowedDeathAnimTrigger))
                                NPC.Visual.Animator.SetTrigger(_burrowedDeathAnimTrigger);
                            
                            EffectUtil.PlayEffect(this, _unburrowedDeathVisualEffect);
                            EffectUtil.PlayEffect(this, _unburrowedDeathSoundEffect);
                        }
                        
                        if (_dirtMound != null)
                            _dirtMound.SetActive(false);
                    }
                }
		    }

		    private void OnBurrowInteraction(BurrowInteractionEvent e)
		    {
                // Only a continuing burrow interaction against a still-buried NPC reveals and
                // stuns it.
                if (e.Type == BurrowInteractionType.Continue && NPC.IsBurrowing)
                {
                    Unburrow();
                    NPC.StunFor(_burrowedStunDuration, false);
                    NPC.SetKnockbackState(false);
                }
            }

		    private void EnableUnburrowedObjects()
		    {
			    for (var i = 0; i < _unburrowedObjectsEnabled.Length; ++i)
			    {
				    if (_unburrowedObjectsEnabled[i] != null)
				    {
					    _unburrowedObjectsEnabled[i].SetActive(true);
				    }
			    }
			    
			    if (_rb != null)
			    {
				    // Restores the constraints saved in Start. This runs both on unburrow and on
				    // the buried death reaction.
				    _rb.constraints = _rbConstraintsOriginal;
			    }
            }
            
            private void OnEnable()
            {
                // Play alert anim if we're already unburrowed
                if (_initialized && !NPC.IsBurrowing)
                {
                    NPC.Visual.Animator.SetTrigger(NPC.Visual.AnimationAlertTriggerName);
                }
            }
        #endregion
	}
}

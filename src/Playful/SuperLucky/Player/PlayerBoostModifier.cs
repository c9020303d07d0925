/*
 * Speeds the player up for a fixed time after each boost event and drives a trail particle effect
 * that fades out near the end. OnBoost only stamps the time; Update derives everything from that
 * stamp every frame, so a second boost simply restarts the window.
 */
namespace Playful.SuperLucky.Player
{
    using Gameplay.Player;
    using Unity.Events;
    using UnityEngine;

    /// <summary>
    /// Empty marker event; receiving it is the whole message.
    /// </summary>
    public class PlayerBoostEvent
    {
    }

    public class PlayerBoostModifier : PlayerModifier
    {
        public ParticleSystem BoostTrail;

        private float _lastBoost;
        /// <summary>
        /// -1 means no trail rate was captured in Start, which turns off the rate fade in Update.
        /// </summary>
        private float _maxEmission = -1.0f;

        public float DefaultBoostDuration      = 3.0f;
        public float BaseWalkSpeed             = 7.0f;
        public float BoostWalkSpeed            = 10.0f;
        public float BoostTrailLostDuration    = 1.0f;

        private void OnBoost(PlayerBoostEvent e)
        {
            _lastBoost = Time.time;
        }

        private void Update()
        {
            bool hasBoost = Time.time < _lastBoost + DefaultBoostDuration;

            if(Player != null)
            {
                // Written every frame while Player is set, so any other change to WalkSpeed is
                // overwritten on the next Update.
                Player.WalkSpeed = hasBoost ? BoostWalkSpeed : BaseWalkSpeed;
            }

            if(BoostTrail != null)
            {
                var emission = BoostTrail.emission;
                emission.enabled = hasBoost;

                if(hasBoost && _maxEmission > 0.0f)
                {
                    // Example: a boost at t=10 with duration 3 and lost duration 1 gives
                    // timeOfLoss 12. At t=12.5 percentLost is 0.5 and emission is half the
                    // maximum. At t=13 the boost ends and emission is disabled.
                    float timeOfLoss = _lastBoost + DefaultBoostDuration - BoostTrailLostDuration;
                    float emissionVal;

                    if(Time.time < timeOfLoss)
                    {
                        // Still within HasBoost section
                        emissionVal = _maxEmission;
                    }
                    else
                    {
                        // Still has boost but is losing it
                        float percentLost = (Time.time - timeOfLoss) / BoostTrailLostDuration;
                        emissionVal = Mathf.Lerp(_maxEmission, 0.0f, percentLost);
                    }

                    var rate = emission.rate;
                    // Setting min and max equal makes the rate a constant at the faded value.
                    rate.constantMin = rate.constantMax = emissionVal;
                    emission.rate = rate;
                }
            }
        }

        private void Start()
        {
            Events.RegisterEventHandler<PlayerBoostEvent>(OnBoost);

            if(BoostTrail != null)
            {
                _maxEmission = BoostTrail.emission.rate.constantMax;
            }
        }
    }
}

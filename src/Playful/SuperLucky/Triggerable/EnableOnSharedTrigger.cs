/*
 * When the named shared trigger fires, this component waits _delay seconds and then switches
 * ToEnable on or off according to SetEnabled. Behaviours and renderers get their enabled flag set.
 * Game objects and transforms get their game object activated or deactivated, and any other kind
 * of object only logs an error. An unassigned target defaults to this component's own game object.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Triggerable
{
    public class EnableOnSharedTrigger : Element
    {
        public Object ToEnable;

        public bool SetEnabled = true;

        [SerializeField]
        private float _delay;

        [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
        public string SharedTriggerName;

        private void Start()
        {
            if (ToEnable == null)
            {
                ToEnable = gameObject;
            }

            Playful.Unity.Events.SharedTrigger.Listen(this, OnSharedTrigger, SharedTriggerName);
        }

        private void OnSharedTrigger()
        {
            HelperFunctions.DelayAction(this,
                delegate
                {
                    // The target can be destroyed during the delay, and then nothing happens.
                    if (ToEnable == null)
                    {
                        return;
                    }

                    // A collider, for example, is neither a Behaviour nor a Renderer, so it
                    // reaches the error branch.
                    if (ToEnable is Behaviour)
                    {
                        (ToEnable as Behaviour).enabled = SetEnabled;
                    }
                    else if (ToEnable is Renderer)
                    {
                        (ToEnable as Renderer).enabled = SetEnabled;
                    }
                    else if (ToEnable is GameObject)
                    {
                        (ToEnable as GameObject).SetActive(SetEnabled);
                    }
                    else if (ToEnable is Transform)
                    {
                        (ToEnable as Transform).gameObject.SetActive(SetEnabled);
                    }
                    else
                    {
                        Playful.Unity.Debug.DebugPlayful.LogError("ToEnable is not Behaviour, Renderer, or GameObject");
                    }
                },
                _delay);
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(SharedTriggerName, this);
        }
    }
}

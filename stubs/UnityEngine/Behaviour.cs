// Stand-in for UnityEngine.Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool _enabledInLoop;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_destroyed || gameObject == null || !gameObject.activeInHierarchy || !_awoken) return;
                if (value) Enable(); else Disable();
            }
        }

        public bool isActiveAndEnabled { get { return _enabledInLoop && !_destroyed; } }

        internal override void OnBecameActive()
        {
            base.OnBecameActive();
            if (_enabled && !_destroyed && gameObject.activeInHierarchy) Enable();
        }

        internal override void OnBecameInactive()
        {
            Disable();
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        void Enable()
        {
            if (_enabledInLoop) return;
            _enabledInLoop = true;
            EngineLoop.CallMessage(this, "OnEnable");
        }

        void Disable()
        {
            if (!_enabledInLoop) return;
            _enabledInLoop = false;
            EngineLoop.CallMessage(this, "OnDisable");
        }
    }
}

// Stand-in for UnityEngine.EventSystems.BaseInputModule: the base of the modules that turn input into UI events.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public virtual void Process() { }

        public virtual bool IsModuleSupported() { return true; }
    }
}

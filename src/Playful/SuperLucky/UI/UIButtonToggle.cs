/*
 * Base on/off button whose label switches between two localization terms. Subclasses tie it to a
 * stored setting through two hooks that do nothing here. UpdateToggleStateFromPersistence is
 * called by OnEnable to load the state before the label refreshes. ChangePersistentSettings runs
 * after every click and every assignment to Value.
 */
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class UIButtonToggle : UIButton
    {
        protected bool _toggleState;
        [SerializeField] private TMP_Text _label;
        
        [SerializeField]
        private string _onLocTerm;

        [SerializeField]
        private string _offLocTerm;

        public string OnLocTermPS4;
        public string OffLocTermPS4;
        
        public string OnLocTermXboxOne;
        public string OffLocTermXboxOne;
        
        private I2.Loc.Localize _loc;

        public bool Value
        {
            get
            {
                return _toggleState;
            }

            // Assigning Value also writes through to persistence, even when the value is
            // unchanged.
            set
            {
                _toggleState = value;
                UpdateLocalizedString();
                ChangePersistentSettings(_toggleState);
            }
        }

        protected override void OnClick()
        {
            bool affectState = true;
            
            base.OnClick();

            // XOR with true flips the state.
            _toggleState ^= affectState;
            UpdateLocalizedString();
            ChangePersistentSettings(_toggleState);
        }

        protected virtual void UpdateToggleStateFromPersistence() { }

        private void UpdateLocalizedString()
        {
            // _loc is fetched in OnEnable; label updates are skipped until then.
            if (_loc != null)
            {
                if (_toggleState)
                {
                    _loc.SetTerm(_onLocTerm, null);
                }
                else
                {
                    _loc.SetTerm(_offLocTerm, null);
                }
            }
        }

        private void OnEnable()
        {
            UpdateToggleStateFromPersistence();
            
            _loc = _label.GetComponent<I2.Loc.Localize>();
            UpdateLocalizedString();
        }

        private void OnDisable()
        {
        }
        
        protected virtual void ChangePersistentSettings(bool value) {}
    }
}

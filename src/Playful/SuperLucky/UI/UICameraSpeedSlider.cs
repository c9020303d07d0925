/*
 * Keeps a slider and the persistent camera gain proportion in sync. In VR camera mode only, Start
 * seeds the slider from the active VR camera's gain. Update fetches the settings lazily and seeds
 * the slider from the stored proportion on the first fetch. After that it copies any differing
 * slider value into the settings each frame, marking them dirty and applying them.
 */
using Playful.SuperLucky.Camera;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class UICameraSpeedSlider : MonoBehaviour
    {
        public UISlider Slider;
        private bool _anyChanged;
        PersistentSettings _settings;

        private void Update()
        {
            if (Slider == null)
            {
                return;
            }

            // In VR mode Start has already set _settings, so this seeding is skipped. The slider
            // keeps the VR camera's gain, and the comparison below writes that gain into the
            // settings if it differs.
            if (_settings == null)
            {
                _settings = PersistentSettings.Instance;
                Slider.SetValue(_settings.CameraGainProportion);
            }

            float proportionToApply = _settings.CameraGainProportion;

            // An exact float comparison, so any slider movement at all is applied on the same
            // frame.
            if (Slider.Value != proportionToApply)
            {
                _settings.CameraGainProportion = Slider.Value;
                _settings.SetDirty();
                _settings.ApplySettings();
                _anyChanged = true;
            }
        }

        void Start()
        {
            if (Slider == null)
            {
                return;
            }

            if (Global.GameConfiguration.InVrCameraMode() == false)
            {
                //flat panel mode
                return;
            }

            _settings = PersistentSettings.Instance;

            float startingProportion = 0f;

            startingProportion = CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.GainCameraProportion;

            Slider.SetValue(startingProportion);
        }
    }
}

/*
 * Dims the lights on the player's object in inverse proportion to this object's own light. The
 * brighter this light is compared with its starting intensity, the darker the player's lights are
 * eased toward. Until a player with lights is found, Update retries the lookup each frame.
 */
using Playful.SuperLucky.Gameplay.Player;

using UnityEngine;

public class TurnOffLuckyLightRig : MonoBehaviour {

    #region PRIVATE VARIABLES

    private Light _myLight;

    private float _maxIntensity;

    private Light[] _lights;

    private float[] _lightIntensity;

    private PlayerController _player;

    #endregion

    #region PRIVATE METHODS

    private void Start() {
        TryAndFindLights();
    }

    private void TryAndFindLights() {

        _player = PlayerController.Instance;
        if(_player == null) {
            return;
        }

        _myLight = GetComponent<Light>();
        _maxIntensity = _myLight.intensity;

        _lights = _player.gameObject.GetComponentsInChildren<Light>();
        _lightIntensity = new float[_lights.Length];
        for(int i = 0; i < _lights.Length; ++i) {
            _lightIntensity[i] = _lights[i].intensity;
        }

    }

    private void Update() {

        if(_player == null || _lights.Length == 0) {
            TryAndFindLights();
            return;
        }

        // For example, this light at half its starting intensity gives a factor of 0.5, so each
        // player light eases toward half its recorded intensity; at or above full brightness the
        // target is 0.
        float currentScale = _myLight.intensity / _maxIntensity;

        float factor = Mathf.Clamp01(1f - currentScale);

        SetIntensity(factor);
    }

    private void SetIntensity(float factor) {

        // Eases at 8 per second, clamped to 1; at 60 frames per second each frame closes about
        // 0.13 of the remaining gap.
        float deltaTime = Time.deltaTime * 8f;
        deltaTime = Mathf.Clamp01(deltaTime);

        for(int i = 0; i < _lights.Length; ++i) {
            var light = _lights[i];

            light.intensity = Mathf.Lerp(light.intensity, _lightIntensity[i] * factor, Mathf.Clamp01(deltaTime));
        }
    }

    #endregion
}

/*
 * Moves, scales and recolours a single mesh over a fixed lifetime, writing colour, a named float
 * and the player's position to its own instanced material each frame.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Utilities;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    public class MeshParticle : MonoBehaviour
    {
        [SerializeField] float _lifeTime = 1;
        [SerializeField] Gradient _colorOverLife;

        [SerializeField] Vector3 _startSize;
        [SerializeField] Vector3 _endSize;
        [SerializeField] AnimationCurve _sizeOverLife;

        [SerializeField] Vector3 _velocity;
        Vector3 _worldVelocity;
        [SerializeField] AnimationCurve _velocityOverLife;

        [SerializeField] string _parmName;
        [SerializeField] float _parmStart;
        [SerializeField] float _parmEnd;
        [SerializeField] AnimationCurve _parmOverLife;

        float _currentLife;
        Material _material;

        void Start()
        {
            _worldVelocity = transform.localToWorldMatrix.MultiplyVector(_velocity);
            _material = MaterialInstanceController.RequestFirstInstancedMaterial(this, this);
        }

        void Update()
        {
            _currentLife += Time.deltaTime;
            // Example: a 2 s lifetime at 0.5 s gives a factor of 0.25; past the lifetime the
            // factor stays at 1, so the curves hold their final values.
            var factor = Mathf.Clamp01(_currentLife / _lifeTime);

            transform.localPosition += _velocity * _velocityOverLife.Evaluate(factor);

            var scale = transform.localScale;
            // The size curve's value is the lerp amount shared by all three axes; Mathf.Lerp
            // clamps it to 0..1.
            var sizeLerp = _sizeOverLife.Evaluate(factor);
            scale.x = Mathf.Lerp(_startSize.x, _endSize.x, sizeLerp);
            scale.y = Mathf.Lerp(_startSize.y, _endSize.y, sizeLerp);
            scale.z = Mathf.Lerp(_startSize.z, _endSize.z, sizeLerp);

            transform.localScale = scale;

            _material.SetColor("_ColorParm", _colorOverLife.Evaluate(factor));
            _material.SetFloat(_parmName, Mathf.Lerp(_parmStart, _parmEnd, _parmOverLife.Evaluate(factor)));
            // The player position is read every frame, so PlayerController.Instance must exist
            // while this runs.
            _material.SetVector("_PlayerPos", PlayerController.Instance.transform.position);
        }
    }
}

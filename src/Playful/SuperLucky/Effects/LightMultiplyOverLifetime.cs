/*
 * Animates a light over its lifetime by multiplying its starting colour by a gradient and its
 * starting intensity by the gradient's alpha and an optional curve, with optional looping.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    [RequireComponent(typeof(Light))]
    public class LightMultiplyOverLifetime : MonoBehaviour
    {
        [SerializeField] bool _randomizeLife;
        [SerializeField] float _lifeTime = 1;
        [SerializeField] float _randomTime = 1;

        [SerializeField] Gradient _colorOverLife;
        [SerializeField] bool _loop;

        [SerializeField] bool _useCurve;
        [SerializeField] AnimationCurve _intensityOverLife;

        Light _light;
        float _currentLife;
        Color _originalColor = Color.black;
        float _originalIntensity;

        void Start()
        {
            if (_randomizeLife)
            {
                // Adds between 0 and _randomTime seconds once, so lights that share settings fall
                // out of step.
                _lifeTime += Random.Range(0, _randomTime);
            }

            _light = GetComponent<Light>();
            _originalIntensity = _light.intensity;
            _originalColor = _light.color;

            UpdateLight();
        }

        void UpdateLight()
        {
            // Wraps back by one lifetime per call; without looping, life keeps growing and the
            // factor stays at 1.
            if (_loop)
            {
                if (_currentLife > _lifeTime)
                {
                    _currentLife -= _lifeTime;
                }
            }

            // Example: a 2 s lifetime at 0.5 s of life gives a factor of 0.25 for both the
            // gradient and the curve.
            float factor = Mathf.Clamp01(_currentLife / _lifeTime);

            Color color = _colorOverLife.Evaluate(factor);

            Color newColor = _originalColor;
            newColor.r *= color.r;
            newColor.g *= color.g;
            newColor.b *= color.b;

            float intensityOverLife = 1;

            if (_useCurve && _intensityOverLife != null)
            {
                intensityOverLife = _intensityOverLife.Evaluate(factor);
            }

            _light.color = newColor;
            // Gradient alpha scales brightness only, not the colour.
            _light.intensity = _originalIntensity * color.a * intensityOverLife;
        }

        void Update()
        {
            _currentLife += Time.deltaTime;

            UpdateLight();
        }
    }
}

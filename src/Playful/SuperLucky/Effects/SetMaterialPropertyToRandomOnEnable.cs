/*
 * Each enable writes a fresh Random.value (0 to 1) into the named float of the target image's
 * material. The material is fetched on the first enable and reused after that.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Effects
{
    public class SetMaterialPropertyToRandomOnEnable : MonoBehaviour
    {
        [SerializeField] string _propertyName;
        [SerializeField] Image _targetImage;
        Material _targetMaterial = null;

        void OnEnable()
        {
            if (_targetMaterial == null)
                _targetMaterial = _targetImage.material;
            _targetMaterial.SetFloat(_propertyName, Random.value);
        }
    }
}

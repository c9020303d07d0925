/*
 * Gives an object a second copy drawn with a single draw-behind material. At the end of the first
 * frame the coroutine clones the object and strips this component and any CharShadow from the
 * clone. It places the clone beside the original under the same parent, moves it to layer 1, and
 * gives every material slot the chosen material with shadows and motion vectors turned off. While
 * blend-shape syncing is on, Update copies each weight from the original's skinned mesh to the
 * clone. Refresh re-points the clone at the original's current mesh, and enabling or disabling
 * this component shows or hides the clone.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using Playful.Unity.Utility;
using Playful.SuperLucky.Effects;

namespace Playful.SuperLucky.Outline
{
    public class DrawBehind : MonoBehaviour
    {
        [SerializeField, FormerlySerializedAs("_material")]
        public Material Material;
        /// <summary>
        /// The clone; null until the coroutine has run, so Refresh, OnEnable and OnDisable do
        /// nothing before then.
        /// </summary>
        private GameObject _newGO;

        [SerializeField]
        bool _UpdateBlendeShapes = false;
        private SkinnedMeshRenderer _skinSource;
        private SkinnedMeshRenderer _skinTarget;
        /// <summary>
        /// Blend-shape count of the original mesh, read once when the clone is made; Update copies
        /// exactly this many weights.
        /// </summary>
        private int _shapeCount;

        void Start()
        {
            StartCoroutine(CreateDrawBehind());
        }

        public void Refresh()
        {
            if (_newGO == null)
                return;

            SkinnedMeshRenderer source = GetComponent<SkinnedMeshRenderer>();
            SkinnedMeshRenderer target = _newGO.GetComponent<SkinnedMeshRenderer>();

            if (source == null || target == null)
                return;

            // With no mesh on the original there is nothing to draw, so the clone is hidden until
            // a later Refresh finds a mesh.
            if (source.sharedMesh == null)
            {
                _newGO.SetActive(false);
                return;
            }

            target.sharedMesh = source.sharedMesh;
            AnimationUtility.RepairPlayerSkinnedMesh(source, target);

            _newGO.SetActive(true);
        }

        private IEnumerator CreateDrawBehind()
        {
            // Runs after the first frame has finished, so the copy is made from the object's state
            // after its first Start and Update calls.
            yield return new WaitForEndOfFrame();

            GameObject go = gameObject;
            _newGO = Instantiate(go);
            // Without this the clone would carry this component and start cloning itself in turn.
            Destroy(_newGO.GetComponent<DrawBehind>());

            _newGO.layer = 1;
            _newGO.name = go.name + "_DrawBehind";
            _newGO.transform.parent = go.transform.parent;
            _newGO.transform.localPosition = go.transform.localPosition;
            _newGO.transform.localScale = go.transform.localScale;
            _newGO.transform.localRotation = go.transform.localRotation;
            _skinTarget = _newGO.GetComponent<SkinnedMeshRenderer>();

            MeshRenderer _meshTarget = _newGO.GetComponent<MeshRenderer>();

            // Falls back to the Lucky_DrawBehind material from Resources when none was assigned;
            // the loaded material stays in the field for later use.
            if (Material == null)
            {
                Material = Resources.Load("Lucky_DrawBehind", typeof(Material)) as Material;
            }

            if (_skinTarget != null)
            {
                _skinTarget.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
                _skinTarget.receiveShadows = false;
                _skinTarget.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                // The array is edited and then assigned back whole, because changing the returned
                // array alone does not update the renderer; a renderer with three slots ends with
                // all three referring to the one material.
                Material[] materials = _skinTarget.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = Material;
                }

                _skinTarget.sharedMaterials = materials;
            }

            if (_meshTarget != null)
            {
                _meshTarget.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
                _meshTarget.receiveShadows = false;
                _meshTarget.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _meshTarget.sharedMaterial = Material;
            }

            CharShadow _shadow = _newGO.GetComponent<CharShadow>();
            if (_shadow != null)
            {
                Destroy(_shadow);
            }


            //Check for blendshape animation
            if (_UpdateBlendeShapes == true)
            {
                _skinSource = go.GetComponent<SkinnedMeshRenderer>();
                // Zero shapes, a missing source renderer or a missing clone renderer turns syncing
                // off, so Update never reaches a null renderer.
                _shapeCount = (_skinSource != null && _skinSource.sharedMesh != null) ? _skinSource.sharedMesh.blendShapeCount : 0;

                if (_skinSource == null || _skinTarget == null || _shapeCount == 0)
                    _UpdateBlendeShapes = false;
            }

		
        }

        private void Update()
        {
            if (_UpdateBlendeShapes == true)
            {
                for (int i = 0; i < _shapeCount; i++)
                {
                    // Needed every frame because the clone is a separate renderer and does not
                    // share the original's animated weights.
                    _skinTarget.SetBlendShapeWeight(i, _skinSource.GetBlendShapeWeight(i));
                }
            }
        }

        void OnEnable()
        {
            if (_newGO != null)
                _newGO.SetActive(true);
        }

        void OnDisable()
        {
            if (_newGO != null)
                _newGO.SetActive(false);
        }
    }
}

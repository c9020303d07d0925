/*
 * Swaps an animated skinned mesh for a baked static copy when the camera is far away. Start finds
 * the Animator above the skinned renderer and starts a coroutine. The coroutine waits until layer
 * 0 is in the snapshot state and at least 10% through it, then bakes the current pose into a new
 * hidden MeshRenderer object. Each Update, once that copy exists and a main camera is present,
 * compares this object's distance from the camera with 45 units. It then shows either the animator
 * and skinned renderer or the static copy, never both.
 */
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Animators
{
	/// <summary>
	/// Lowers impact to CPU by replacing a skinned mesh with a static bone based one at a distance.
	/// Vital for really short animations with lots of characters.
	/// </summary>
	public class StaticSkinnedMeshLod : MonoBehaviour
	{
		private const float StaticSkinnedMeshDistance = 45;
		private const float WaitAfterEnterSnapshotState = 0.1f;
		
		[SerializeField]
		private SkinnedMeshRenderer _skinnedMeshRenderer;
		[SerializeField]
		private string _staticMeshSnapshotAnimStateName = "Idle01";

		private GameObject _staticMesh;
		private Animator _animator;

		private void Start () {
			_animator = HelperFunctions.FindComponentUpwards<Animator>( _skinnedMeshRenderer );
			StartCoroutine( WaitToInit() );
		}

		private IEnumerator WaitToInit() {
			while( !_animator.GetCurrentAnimatorStateInfo(0).IsName(_staticMeshSnapshotAnimStateName) || _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < WaitAfterEnterSnapshotState ) {
				yield return null;
			}
			InitStaticMesh();
		}
		
		private void InitStaticMesh () {
			var mesh = new Mesh();

			_skinnedMeshRenderer.BakeMesh(mesh);
			
			_staticMesh = new GameObject("StaticMeshInstance");
			_staticMesh.transform.localScale= Vector3.one;
			// Parenting to the skinned renderer's parent and copying its local position and
			// rotation places the baked copy exactly where the skinned mesh draws.
			_staticMesh.transform.parent = _skinnedMeshRenderer.transform.parent;
			_staticMesh.transform.localPosition = _skinnedMeshRenderer.transform.localPosition;
			_staticMesh.transform.localRotation = _skinnedMeshRenderer.transform.localRotation;
			
			var meshFilter = _staticMesh.AddComponent<MeshFilter>();
			meshFilter.sharedMesh = mesh;
			var meshRenderer = _staticMesh.AddComponent<MeshRenderer>();
			meshRenderer.sharedMaterials = _skinnedMeshRenderer.sharedMaterials;
			
			meshRenderer.receiveShadows = false;
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			
			_staticMesh.SetActive(false);
		}
		
		private void Update()
		{
			var mainCamera = UnityEngine.Camera.main;
			if(!_staticMesh || !mainCamera)
				return;

			var cameraPos = mainCamera.transform.position;

			var atDistance =
				Vector3.Magnitude( transform.position - cameraPos) > StaticSkinnedMeshDistance;

			_animator.enabled = !atDistance;
			_skinnedMeshRenderer.enabled = !atDistance;
			_staticMesh.SetActive(atDistance);
		}
	}
}

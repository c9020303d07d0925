/*
 * Builds a LineRenderer path in local space by stepping from the origin along a list of axis
 * directions, one cell length per step. Each frame it then feeds the material a looping 0 to 1
 * time and a normalized line length through the _LineInfo vector. The path is laid out only in
 * OnEnable, so changes to the directions or cell length show on the next enable. Update disables
 * itself when no material instance was obtained.
 */
using UnityEngine;
using Playful.SuperLucky.Utilities;

namespace Playful.SuperLucky.Effects {
	public class CubicTrails : MonoBehaviour {
		[SerializeField] private CubicTrailDirection[] _trailPath;
		[SerializeField, Range(0.1f, 200.0f)] private float _animationTimeSecs = 1.0f;
		[SerializeField, Range(0.1f, 200.0f)] private float _cellLength = 0.1f;
		[SerializeField, Range(0.01f, 200.0f)] private float _lineWidth = 0.1f;
		[SerializeField, Range(0.01f, 1.0f), Tooltip("Normalized line length, where 1.0 is the length of the complete path")] private float _lineLength = 0.01f;
		private LineRenderer _lineRenderer;
		private Material _mat;

		public enum CubicTrailDirection
		{
			PositiveX,
			NegativeX,
			PositiveY,
			NegativeY,
			PositiveZ,
			NegativeZ
		};

		private void OnEnable () {
			_lineRenderer = GetComponent<LineRenderer>();
			if(_lineRenderer == null) {
				UnityEngine.Debug.LogError("Missing line renderer on " + gameObject);
				gameObject.SetActive(false);
				return;
			}

			_mat = MaterialInstanceController.RequestFirstInstancedMaterial(this, _lineRenderer);
			// The colour runs from transparent black at the path's start to opaque white at its
			// end.
			_lineRenderer.startColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			_lineRenderer.endColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			_lineRenderer.startWidth = _lineWidth;
			_lineRenderer.endWidth = _lineWidth;

			// One point for the origin plus one per direction, e.g. three directions give four
			// points.
			_lineRenderer.positionCount = _trailPath.Length + 1;
			
			// Set up initial position
			Vector3 cell = Vector3.zero;
			_lineRenderer.SetPosition(0, cell);
			
			for(int i = 0; i < _trailPath.Length; ++i) {
				// Get next cell;
				Vector3 nextCell;
				nextCell.x = 0.0f;
				nextCell.y = 0.0f;
				nextCell.z = 0.0f;
				// Each direction moves exactly one axis by plus or minus _cellLength. E.g.
				// PositiveX, PositiveX, NegativeY with cell 0.1 visits (0,0,0), (0.1,0,0),
				// (0.2,0,0) and (0.2,-0.1,0).
				switch(_trailPath[i]) {
					case CubicTrailDirection.PositiveX: {
						nextCell.x = _cellLength;
						break;
					}
					case CubicTrailDirection.NegativeX: {
						nextCell.x = -_cellLength;
						break;
					}
					case CubicTrailDirection.PositiveY: {
						nextCell.y = _cellLength;
						break;
					}
					case CubicTrailDirection.NegativeY: {
						nextCell.y = -_cellLength;
						break;
					}
					case CubicTrailDirection.PositiveZ: {
						nextCell.z = _cellLength;
						break;
					}
					case CubicTrailDirection.NegativeZ: {
						nextCell.z = -_cellLength;
						break;
					}
				}

				// Adding each step to the running point chains the steps into one continuous path.
				cell += nextCell;
				_lineRenderer.SetPosition(i + 1, cell);
			}
		}

		private void Update () {
			if(_mat == null) {
				enabled = false;
				return;
			}

			// Time.time modulo the period, divided by the period, gives a phase in [0,1), e.g.
			// period 2 at time 5.5 gives 0.75. The extra % 1.0 on the next line leaves that value
			// as it is.
			float animationTime = (Time.time % _animationTimeSecs) / _animationTimeSecs;
			_mat.SetVector("_LineInfo", new Vector4(animationTime % 1.0f, _lineLength, 0.0f, 0.0f));
		}
	}
}

/*
 * Moves a balloon marker between the nodes of a spline loaded from PathFilename, one node per
 * input, and labels it with the map name for that node. Start creates a level info object below
 * each node that has a matching name. Once a camera exists, it points the main camera's FaceTarget
 * at the balloon. Update steps forward or back with wraparound and tweens along a two-point path
 * at Speed. It hides the label during the move and restores it when the move completes, and
 * _moving blocks further moves until then.
 */
using UnityEngine;
using System.Collections;

using Playful.Events;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.Unity.Audio;

public class UIMetamapBalloon : MonoBehaviour
{
	public ShadowText Text = null;
	public string[] MapNames = null;
	public GameObject LevelInfoPrefab = null;
	
	public string MoveSound = "CollectPurpleCoin";
	public string SelectSound = "CollectObjective";

	public string PathFilename = "Metamap_LevelPath";

	public float Speed = 3.0f;
	public float LevelInfoUIOffset = -8.0f;
	
	private System.Collections.Generic.List<Vector3> _nodes;
	private int _currentIndex;
	private bool _moving = false;
	private bool _loadingLevel = false;

	private void CreateLevelInfo(Vector3 position, string levelName)
	{
		GameObject go = Instantiate(LevelInfoPrefab, position, Quaternion.identity) as GameObject;
		
		UILevelInfo levelInfoData = go.GetComponent<UILevelInfo>();
		levelInfoData.LevelName = levelName;
	}

	private void Start()
	{
		GoSpline spline = new GoSpline(PathFilename, false);
		
		_nodes = spline.nodes;

		if (_nodes.Count > 0)
		{
			_currentIndex = 0;
			
			UpdateTextMesh();

			// Only as many info objects are created as both nodes and names allow; a
			// LevelInfoUIOffset of -8 places each one eight units below its node.
			for (int i = 0; i < Mathf.Min(_nodes.Count, MapNames.Length); i++)
			{
				Vector3 worldPos = _nodes[i] + Vector3.up * LevelInfoUIOffset;
				
				CreateLevelInfo(worldPos, MapNames[i]);
			}
		}
		
		StartCoroutine(WaitUntilWeHaveCamera());
	}

	private IEnumerator WaitUntilWeHaveCamera()
	{
		while (Camera.main == null)
		{
			yield return null;
		}

		FaceTarget ft = HelperFunctions.FindComponent<FaceTarget>(Camera.main);
		if (ft != null)
		{
			ft.Target = transform;
		}
	}

	private void UpdateTextMesh()
	{
		Text.gameObject.SetActive(true);

		// The modulo keeps the index in range when there are more nodes than names; for example,
		// node 5 with 3 names shows name 2.
		int index = _currentIndex % MapNames.Length;
		
		Text.SetText(MapNames[index]);
	}

	private IEnumerator DoLevelLoad()
	{
		_loadingLevel = true;
		PlayfulAudio.PostEventAttached(SelectSound, transform);

		throw new System.NotImplementedException("UIMetamapBalloon::DoLevelLoad not supported");
		
		yield break;
	}
	
	private void Update()
	{
		if (_loadingLevel)
		{
			return;
		}

		if (GlobalInputManager.Action1.WasReleased)
		{
			StartCoroutine(DoLevelLoad());
		}

		if (_moving)
		{
			return;
		}
		
		Vector3 a = Vector3.zero;
		Vector3 b = Vector3.zero;
		bool isMoving = false;
		
		// The stick is read every frame, so holding it chains moves as each tween finishes.
		if (GlobalInputManager.Action2.WasReleased ||
	        GlobalInputManager.LeftStick.X > 0.2f)
		{
			a = _nodes[_currentIndex];
			
			_currentIndex += 1;
			_currentIndex %= _nodes.Count;

			b = _nodes[_currentIndex];

			isMoving = true;
		}
		else if (GlobalInputManager.Action3.WasReleased ||
		         GlobalInputManager.LeftStick.X < -0.2f)
		{
			a = _nodes[_currentIndex];
			
			if (_currentIndex > 0)
			{
				_currentIndex -= 1;
			}
			else
			{
				_currentIndex = _nodes.Count - 1;
			}
			
			b = _nodes[_currentIndex];
			
			isMoving = true;
		}
		
		if (isMoving)
		{
			PlayfulAudio.PostEventAttached(MoveSound, transform);

			float distance = (b - a).magnitude;
			// Duration grows with distance: 6 units at Speed 3 takes 2 seconds.
			float time = distance / Speed;

			Vector3[] points = new Vector3[2];
			points[0] = a;
			points[1] = b;
			
			GoSpline path = new GoSpline(points, false);
			
			_moving = true;

			Text.gameObject.SetActive(false);

			Go.to(transform, time, new GoTweenConfig().positionPath(path, false).onComplete(delegate(AbstractGoTween tween) {
				_moving = false;
				UpdateTextMesh();
			}));
		}
	}
}

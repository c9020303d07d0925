using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Records;
using TMPro;
using UnityEngine;

/// <summary>
/// The lives counter that hovers over the player. A new life shows it for ShowDuration seconds
/// with the new total and plays its new-life animation (a separate one for lives bought with
/// shimmers); then it hides again.
/// </summary>
public class UIPlayerHover : MonoBehaviour
{
	public TextMeshPro LivesText;
	public Animator Animator;
	public GameObject VisualRoot;
	public float ShowDuration = 2f;
	public Vector3 OffsetFromPlayer = Vector3.up * 3f;

	private float _hideTime;

	public static UIPlayerHover Instance { get; private set; }

	public bool IsShowing { get { return VisualRoot != null && VisualRoot.activeSelf; } }

	private void Awake()
	{
		Instance = this;
		if (VisualRoot != null)
		{
			VisualRoot.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void ShowNewLife(bool fromShimmers = false)
	{
		if (LivesText != null && SuperLuckyRecordManager.Instance != null)
		{
			LivesText.text = SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.GetIntValue().ToString();
		}
		if (VisualRoot != null)
		{
			VisualRoot.SetActive(true);
		}
		if (Animator != null)
		{
			Animator.SetTrigger(fromShimmers ? "NewLifeFromShimmers" : "NewLife");
		}
		_hideTime = Time.time + ShowDuration;
	}

	private void LateUpdate()
	{
		if (!IsShowing)
		{
			return;
		}
		if (Time.time > _hideTime)
		{
			VisualRoot.SetActive(false);
			return;
		}
		// Follows the player after the frame's movement, like the coin count above it.
		if (PlayerController.Instance != null)
		{
			transform.position = PlayerController.Instance.AnimatorPosition + OffsetFromPlayer;
		}
	}
}

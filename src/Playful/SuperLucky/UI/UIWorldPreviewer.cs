/*
 * Drives a world preview display in two phases. The Set methods stage a material, a title
 * material, a sprite, a localization term and a custom locked overlay in pending fields, and
 * ChangePreview then applies them all at once. StartAnimation and ChangeToDefault fire animator
 * triggers. When a return to the default animation is required first, the requested trigger waits
 * in a half-second realtime coroutine that can be restarted or cancelled. With the start flag set,
 * Start stages the current region hub level and applies it at once.
 */
using System.Collections;
using I2.Loc;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui
{
public class UIWorldPreviewer : MonoBehaviour
{
  /// <summary>
  /// Pending values are applied only by ChangePreview, which assigns them even while they are null,
  /// clearing the target.
  /// </summary>
  private Sprite _nextPreviewSprite = null;
  private Material _nextPreviewMaterial = null;
  private Material _nextPreviewTitleMaterial = null;
  private string _nextPreviewTextTerm = null;

  [Header("Set to Current World")]
  [SerializeField] private bool _setToCurrentWorldOnStart = false;
  [SerializeField] private Localize _currentWorldLocalizer;

  [Header ("FrontEnd")]
  [SerializeField] private Image _frontEndPreview = null;

  [Header("Material / Mesh")]
  [SerializeField] private MeshRenderer _previewMesh = null;
  [SerializeField] private MeshRenderer _previewTitleMesh = null;
  [SerializeField] private GameObject _worldLockedObject = null;
  private GameObject _worldLockedObjectCustom = null;

  [Header("Animation")]
  [SerializeField] private string _animatorAction = string.Empty;
  [SerializeField] private string _defaultAnimatorAction = "Action_Default";
  [SerializeField] private Animator _animator = null;
  [SerializeField] private bool _requireTransitionToDefault = false;
  private bool _inBaseState = true;
  public bool ShowPreviewLocked = false;

  /// <summary>
  /// Holds the overlay replaced by the latest SetPreviewLockedCustom call, so ChangePreview can
  /// deactivate it once.
  /// </summary>
  private GameObject _previousCustomLockedImage = null;

  private const float DefaultTransitionTime = 0.50f;
  private Coroutine _queuedStartAnimationCoroutine = null;

  public void Start()
  {
    if (_setToCurrentWorldOnStart)
    {
      var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
      var levelInfo = worldMapManager.GetCurrentRegionHubLevelInfo();
      if (levelInfo != null)
      {
        // Passing false hides the world name when the current language name contains "english".
        SetPreviewText(levelInfo, false);
        SetPreviewMaterial(levelInfo);
        ChangePreview();
        StartAnimation(false);
      }
    }
  }

  private IEnumerator QueueStartAnimation()
  {
    // The wait runs on realtime, so the delay still elapses while timeScale is zero.
    yield return new WaitForSecondsRealtime(DefaultTransitionTime);
    // It is cleared before calling StartAnimation so that ChangeToDefault no longer sees a queued
    // start; passing true skips the default-transition branch.
    _queuedStartAnimationCoroutine = null;
    StartAnimation(true);
  }

  public void StartAnimation(bool skipDefault = false)
  {
    if (_animator == null)
    {
      return;
    }

    // Repeated calls during the delay restart the coroutine instead of triggering the default
    // action again, so the delay counts from the latest call.
    if (!_inBaseState && !skipDefault && _requireTransitionToDefault)
    {
      if (_queuedStartAnimationCoroutine != null)
      {
        StopCoroutine(_queuedStartAnimationCoroutine);
      }
      else
      {
        ChangeToDefault();
      }

      _queuedStartAnimationCoroutine = StartCoroutine(QueueStartAnimation());
      return;
    }

    _inBaseState = false;
    _animator.SetTrigger(_animatorAction);
  }

  public void ChangeToDefault()
  {
    if (_animator == null)
    {
      return;
    }

    // A queued start means the default trigger was already sent when it was queued, so cancelling
    // the start is enough.
    if (_queuedStartAnimationCoroutine != null)
    {
      StopCoroutine(_queuedStartAnimationCoroutine);
      _queuedStartAnimationCoroutine = null;
    }
    else
    {
      _animator.SetTrigger(_defaultAnimatorAction);
    }
  }

  public void SetPreviewText(LevelInfo worldLevelInfo, bool showEnglish = true)
  {
    if (worldLevelInfo == null ||
        string.IsNullOrEmpty(worldLevelInfo.LocalizationKey) ||
        _currentWorldLocalizer == null)
    {
      return;
    }

    string language = LocalizationManager.CurrentLanguage;
    // Example: with language "English (UK)" and showEnglish false the term is empty, which
    // ChangePreview turns into a hidden localizer. Any other language, or showEnglish true, keeps
    // the level's key.
    if (showEnglish ||
        language.IndexOf("english", System.StringComparison.CurrentCultureIgnoreCase) < 0)
    {
      _nextPreviewTextTerm = worldLevelInfo.LocalizationKey;
    }
    else
    {
      _nextPreviewTextTerm = string.Empty;
    }
  }

  public void SetPreviewMaterial(LevelInfo worldLevelInfo)
  {
    if (worldLevelInfo == null)
    {
      return;
    }

    // Null materials on the level leave the previously staged material in place.
    if (worldLevelInfo.MenuPreviewMaterial != null)
    {
      _nextPreviewMaterial = worldLevelInfo.MenuPreviewMaterial;
    }

    if (worldLevelInfo.MenuPreviewTitleMaterial != null)
    {
      _nextPreviewTitleMaterial = worldLevelInfo.MenuPreviewTitleMaterial;
    }
  }

  public void SetFrontEndPreviewSprite(Sprite sprite)
  {
    _nextPreviewSprite = sprite;
  }

  public void SetPreviewLockedCustom(GameObject customLockedImage)
  {
    // Setting the same object again returns early, so the overlay still in use is not recorded as
    // one to hide.
    if (customLockedImage == _worldLockedObjectCustom)
    {
      return;
    }

    _previousCustomLockedImage = _worldLockedObjectCustom;

    _worldLockedObjectCustom = customLockedImage;
  }

  /// <summary>
  /// Call this after the Set methods and after setting ShowPreviewLocked, because nothing staged is
  /// visible until it runs.
  /// </summary>
  public void ChangePreview()
  {
    if (_previewMesh != null)
    {
      _previewMesh.sharedMaterial = _nextPreviewMaterial;
    }

    if (_previewTitleMesh != null)
    {
      _previewTitleMesh.sharedMaterial = _nextPreviewTitleMaterial;
    }

    if (_frontEndPreview != null)
    {
      _frontEndPreview.sprite = _nextPreviewSprite;
    }

    if (_previousCustomLockedImage != null)
    {
      _previousCustomLockedImage.SetActive(false);
      _previousCustomLockedImage = null;
    }

    if (ShowPreviewLocked)
    {
      // The custom overlay takes precedence, and the default one is hidden when both exist.
      if (_worldLockedObjectCustom != null)
      {
        _worldLockedObjectCustom.SetActive(true);
        if (_worldLockedObject != null)
        {
          _worldLockedObject.SetActive(false);
        }
      }
      else if (_worldLockedObject != null)
      {
        _worldLockedObject.SetActive(true);
      }
    }
    else
    {
      if (_worldLockedObjectCustom != null)
      {
        _worldLockedObjectCustom.SetActive(false);
      }

      if (_worldLockedObject != null)
      {
        _worldLockedObject.SetActive(false);
      }
    }

    if (_currentWorldLocalizer != null)
    {
      // A null or empty term hides the localizer object.
      if (!string.IsNullOrEmpty(_nextPreviewTextTerm))
      {
        _currentWorldLocalizer.gameObject.SetActive(true);
        _currentWorldLocalizer.Term = _nextPreviewTextTerm;
      }
      else
      {
        _currentWorldLocalizer.gameObject.SetActive(false);
      }
    }
  }
}
}

/*
 * Shows one toast at a time through an animator and queues further requests in reusable slots
 * ordered by an increasing number. A request with a non-empty id replaces the content of a queued
 * toast with the same id rather than adding another. A request for the id already on screen
 * updates it in place with a bloop trigger, or is held as pending while the toast is hidden or
 * hiding. Update reads the animator's integer state: it hides a visible toast sooner when more are
 * queued and later otherwise, and once hidden it shows pending content or the oldest queued toast.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui
{
  public class UiToast : MonoBehaviour
  {
    private static UiToast _instance;

    [SerializeField] private TextMeshPro _content;
    [SerializeField] private TextMeshPro _title;
    [SerializeField] private Image _image;
    [SerializeField] private GameObject _imagePanel;
    [SerializeField] private Animator _animator;

    /// <summary>
    /// Holds the id of the toast last put on screen; a request with this id bypasses the queue.
    /// </summary>
    private string _currentId;

    [SerializeField]
    private string _beVisibleProperty = "BeVisible";
    [SerializeField]
    private string _bloopTrigger = "Bloop";
    [SerializeField]
    private string _visibleStateProperty = "State";
    [SerializeField, Tooltip("If there's nothing else in the queue, wait this long before disappearing.")]
    private float _idleVisibilityTime = 5.0f;
    [SerializeField, Tooltip("If there's something else in the queue, wait this long before swapping.")]
    private float _multiVisibilityTime = 3.0f;

    /// <summary>
    /// Holds content for the on-screen id that arrived while the toast was hidden or hiding, shown
    /// again when Update finds the toast hidden.
    /// </summary>
    private ToastContent _pendingContent;
    private bool _hasPendingContent;
    private Coroutine _hideRoutine;
    /// <summary>
    /// The counter is incremented before use, so queued order numbers start at 1 and never equal a
    /// free slot's -1.
    /// </summary>
    private int _currentIndexNumber = 0;
    /// <summary>
    /// This flag means something is waiting, and it also selects the shorter _multiVisibilityTime
    /// in UpdateVisible.
    /// </summary>
    private bool _hasToastData;
    private float _visibleBeginTime = 0;

    private List<ToastData> _toastData = new List<ToastData>();

    enum VisibleState
    {
      Hidden,
      Showing,
      Visible,
      Hiding,
    }
    private VisibleState _previousState;

    private void SetVisible(bool state)
    {
      if (_animator == null)
      {
        return;
      }

      _animator.SetBool(_beVisibleProperty, state);
    }

    private bool GetVisibleBool()
    {
      if (_animator == null)
      {
        return false;
      }

      return _animator.GetBool(_beVisibleProperty);
    }

    /// <summary>
    /// The animator's State integer must follow the enum order: 0 Hidden, 1 Showing, 2 Visible, 3
    /// Hiding.
    /// </summary>
    private VisibleState GetVisibleState()
    {
      return (VisibleState)_animator.GetInteger(_visibleStateProperty);
    }

    /// <summary>
    /// Returns false only when id is non-empty and equals the on-screen id; every other request is
    /// queued. Null or empty ids never merge with an existing entry.
    /// </summary>
    private bool EnqueueIfNotActive(string id, ToastContent content)
    {
      if (!string.IsNullOrEmpty(id) && id == _currentId)
      {
        return false;
      }

      // See if we have an existing toast with the same string id. If so, update the text... no sense cycling multiple toasts with the same meaning.
      int indexOfExisting = -1;
      for (int i = 0; i < _toastData.Count; i++)
      {
        var entry = _toastData[i];
        if (entry.OrderNumber >= 0 && !string.IsNullOrEmpty(entry.Id) && entry.Id == id)
        {
          indexOfExisting = i;
          break;
        }
      }

      if (indexOfExisting < 0)
      {
        // New entries take the next order number, so the oldest request is shown first.
        ++_currentIndexNumber;

        ToastData unusedData = null;
        for (int i = 0; i < _toastData.Count; ++i)
        {
          var toast = _toastData[i];
          if (toast.OrderNumber < 0)
          {
            unusedData = toast;
            break;
          }
        }

        if (unusedData == null)
        {
          unusedData = new ToastData();
          _toastData.Add(unusedData);
        }

        unusedData.Initialize(_currentIndexNumber, id, content);
      }
      else
      {
        var existingToast = _toastData[indexOfExisting];
        // The entry keeps its order number, so an updated toast keeps its place in the queue.
        existingToast.Initialize(existingToast.OrderNumber, id, content);
      }

      _hasToastData = true;

      return true;
    }

    private void SetContent(string id, ToastContent content)
    {
      _currentId = id;
      _hasPendingContent = false;

      if (_content != null)
      {
        _content.text = content.Content;
      }

      if (_title != null)
      {
        _title.text = content.Title;
      }

      if (_imagePanel != null)
      {
        _imagePanel.SetActive(content.Sprite != null);
      }

      if (content.Sprite != null && _image != null)
      {
        _image.sprite = content.Sprite;
      }
    }

    private void TryTrigger(string trigger)
    {
      if (_animator == null ||
          string.IsNullOrEmpty(trigger))
      {
        return;
      }

      _animator.SetTrigger(trigger);
    }
    /// <summary>
    /// OrderNumber -1 marks a free slot, and Clear leaves Id and Content in place.
    /// </summary>
    private class ToastData
    {
      public int OrderNumber { get; private set; }
      public string Id { get; private set; }
      public ToastContent Content { get; private set; }

      public void Clear()
      {
        OrderNumber = -1;
      }

      public void Initialize(int number, string id, ToastContent content)
      {
        OrderNumber = number;
        Id = id;
        Content = content;
      }
    }

    private void Awake()
    {
      _instance = this;
    }

    private void UpdateVisible()
    {
      if (!GetVisibleBool())
      {
        return;
      }

      // Example with the default times: a toast visible at 10.0 hides after 13.0 with more queued,
      // or after 15.0 otherwise.
      float endTime = _visibleBeginTime;
      if (_hasToastData)
      {
        endTime += _multiVisibilityTime;
      }
      else
      {
        endTime += _idleVisibilityTime;
      }

      if (Time.unscaledTime > endTime)
      {
        SetVisible(false);
      }
    }

    private void UpdateHiddenWithPendingText()
    {
      SetContent(_currentId, _pendingContent);
      _hasPendingContent = false;
      SetVisible(true);

      _hasToastData = false;
      for (int i = 0; i < _toastData.Count; i++)
      {
        // Any positive order number marks a queued entry.
        if (_toastData[i].OrderNumber > 0)
        {
          _hasToastData = true;
          break;
        }
      }
    }

    private void UpdateHiddenNoPendingText()
    {
      int enabledCount = 0;
      int lowestIndex = -1;
      int lowestIndexValue = 0;

      _hasToastData = false;
      for (int i = 0; i < _toastData.Count; i++)
      {
        ToastData data = _toastData[i];
        if (data.OrderNumber < 0)
        {
          continue;
        }

        if (lowestIndex < 0 || data.OrderNumber < lowestIndexValue)
        {
          lowestIndex = i;
          lowestIndexValue = data.OrderNumber;
        }

        enabledCount++;

      }

      // The chosen entry is cleared below, so more than one active entry means another still
      // waits. Example: entries 3 and 5 show 3 and keep _hasToastData true.
      if (enabledCount > 1)
      {
        _hasToastData = true;
      }

      if (lowestIndex >= 0)
      {
        var data = _toastData[lowestIndex];

        SetContent(data.Id, data.Content);
        data.Clear();
        SetVisible(true);
      }
    }

    private void Update()
    {
      VisibleState visibleState = GetVisibleState();

      if (visibleState != _previousState)
      {
        // Visible time is measured from the frame the animator first reports Visible, not from
        // when SetVisible was called.
        _previousState = visibleState;
        if (visibleState == VisibleState.Visible)
        {
          _visibleBeginTime = Time.unscaledTime;
        }
      }

      if (visibleState == VisibleState.Visible)
      {
        UpdateVisible();
        return;
      }

      if (_hasToastData)
      {
        // Content is swapped only when the animator is fully hidden and has not already been told
        // to show.
        if (visibleState == VisibleState.Hidden && !GetVisibleBool())
        {
          if (!_hasPendingContent)
          {
            UpdateHiddenNoPendingText();
          }
          else
          {
            UpdateHiddenWithPendingText();
          }
        }
      }
    }

    private void ShowRawInternal(string id, ToastContent content)
    {
      if (EnqueueIfNotActive(id, content))
      {
        return;
      }
      var visibleState = GetVisibleState();
      // When hidden or hiding, the update is deferred until Update re-shows the toast; otherwise
      // the text changes now with a bloop.
      if (visibleState == VisibleState.Hidden ||
          visibleState == VisibleState.Hiding)
      {
        _hasPendingContent = true;
        _pendingContent = content;
        _hasToastData = true;
      }
      else
      {
        SetContent(id, content);
        TryTrigger(_bloopTrigger);
      }
    }

    /// <summary>
    /// Requires a UiToast to have run Awake, and the most recently awoken instance receives every
    /// request.
    /// </summary>
    public static void Show(string id, ToastContent content)
    {
      _instance.ShowRawInternal(id, content);
    }
  }
}

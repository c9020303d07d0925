/*
 * Adds windowed scrolling to a UIList: only _optionsOnScreen rows are visible, starting at row
 * _topIdx. Each selection change moves the window just enough to keep the selection visible,
 * animates the scroll content to the matching height, and plays a "bloop" on the arrow toward the
 * direction moved. The arrow roots get mouse colliders that forward clicks to this object, which
 * turns them into up or down input.
 */
using UnityEngine;
using System.Collections;
using Playful.Events;
using Playful.SuperLucky.Input;

namespace Playful.SuperLucky.Ui
{
  public class UIGenericScrollList : UIList, IMouseClickable
  {
    private const string _arrowBloopTrigger = "Bloop";

    [SerializeField] private RectTransform _scroll;
    [SerializeField] private Animator _upArrow;
    [SerializeField] private Animator _downArrow;
    [SerializeField] private GameObject _upArrowRoot;
    [SerializeField] private GameObject _downArrowRoot;

    [SerializeField] private int _optionsOnScreen;
    [SerializeField] private float _scrollTravelTime = 0.25f;

    /// <summary>
    /// Local y of the scroll content when row 0 is at the top; captured in Start before any
    /// scrolling.
    /// </summary>
    private float _scrollHomeY;
    private int _topIdx;
    private Vector3 _currentScrollVelocity;
    private Coroutine _scrollCoroutine;
    private GameObject mousedOverGO;

    // Use this for initialization
    private void Start()
    {
      _scrollHomeY = _scroll.localPosition.y;

      base.Start();
      // Clicks on either arrow are routed to this object's OnClicked.
      if (_upArrowRoot != null)
        _upArrowRoot.AddComponent<MouseCollider>().SetClickReceiver(this.gameObject);

      if (_downArrowRoot != null)
        _downArrowRoot.AddComponent<MouseCollider>().SetClickReceiver(this.gameObject);
    }

    public void OnClicked(Vector3 mousePosition)
    {
      if (mousedOverGO)
      {
        // Hovering the up arrow or a direct child of it scrolls up; any other hovered object
        // counts as down.
        if (mousedOverGO == _upArrowRoot || mousedOverGO.transform.parent.gameObject == _upArrowRoot)
          DoInput(0.0f, 1.0f);
        else
          DoInput(0.0f, -1.0f);
      }
    }

    public void OnMouseEntered(GameObject enteredObj)
    {
      mousedOverGO = enteredObj;
    }

    public void OnMouseExited(GameObject exitedObj)
    {
      mousedOverGO = null;
    }

    /// <summary>
    /// Triggers the arrow animation and also sends a UIClickEvent from the arrow root.
    /// </summary>
    protected void BloopUpArrow()
    {
      if (_upArrow != null)
        _upArrow.SetTrigger(_arrowBloopTrigger);

      if (_upArrowRoot != null)
        _upArrowRoot.transform.SendExplicitEvent(new UIClickEvent(_upArrowRoot));
    }

    protected void BloopDownArrow()
    {
      if (_downArrow != null)
        _downArrow.SetTrigger(_arrowBloopTrigger);

      if (_downArrowRoot != null)
        _downArrowRoot.transform.SendExplicitEvent(new UIClickEvent(_downArrowRoot));
    }

    /// <summary>
    /// Example with 4 rows on screen and _topIdx 0: selecting row 5 of 10 bloops down and sets
    /// _topIdx to 5 - 4 + 1 = 2; selecting the last row sets _topIdx to count - 4 so it sits at the
    /// bottom; selecting row 1 afterwards bloops up and sets _topIdx to 1.
    /// </summary>
    public override void SetSelection(int idx)
    {
      if (idx < _topIdx)
      {
        BloopUpArrow();
        if (idx > 0)
          _topIdx = idx;
        else
          _topIdx = 0;
      }
      else if (idx > _topIdx + _optionsOnScreen - 1)
      {
        BloopDownArrow();
        if (idx < ListObjects.Count - 1)
          _topIdx = idx - _optionsOnScreen + 1;
        else
          _topIdx = ListObjects.Count - _optionsOnScreen;
      }

      Vector3 newScrollPos = _scroll.localPosition;
      // Every row is taken to be as tall as the first one, so the offset is _topIdx rows of that
      // height.
      newScrollPos.y = _scrollHomeY + _topIdx * (ListObjects[0].GetComponent<RectTransform>().rect.height);

      ScrollTo(newScrollPos);

      base.SetSelection(idx);
    }

    private void ScrollTo(Vector3 pos)
    {
      // Stops any running scroll so two coroutines never fight over the position.
      if (_scrollCoroutine != null)
        StopCoroutine(_scrollCoroutine);

      _scrollCoroutine = StartCoroutine(SmoothScrollTo(pos));
    }

    private IEnumerator SmoothScrollTo(Vector3 pos)
    {
      _currentScrollVelocity = Vector3.zero;
      while ((pos - _scroll.localPosition).sqrMagnitude > Mathf.Epsilon)
      {
        // Uses unscaled time so the list still scrolls while the game's time scale is zero.
        _scroll.localPosition = Vector3.SmoothDamp(_scroll.localPosition, pos, ref _currentScrollVelocity, _scrollTravelTime, float.PositiveInfinity, Time.unscaledDeltaTime);

        yield return null;
      }
    }
  }
}

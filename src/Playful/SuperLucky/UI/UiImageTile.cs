/*
 * Gallery tile that toggles a selected flag on each click and reports the tile and its new state
 * through OnClickCallback. Keyboard or controller selection tints the button graphic by hand with
 * the button's own colors, and cancel is forwarded to the gallery.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui
{
  public class UiImageTile : MonoBehaviour, ISelectHandler, IDeselectHandler, ICancelHandler
  {
    public RawImage ContentImage;

    public Action<UiImageTile, bool> OnClickCallback;

    public bool ClickSelected;

    /// <summary>
    /// Cached in Awake; the select and deselect handlers need it.
    /// </summary>
    private Button _button;

    public void OnCancel(BaseEventData eventData)
    {
      UiArtGallery.Instance.OnCancel(eventData);
    }

    public void OnDeselect(BaseEventData eventData)
    {
      _button.targetGraphic.color = _button.colors.normalColor;
    }

    public void OnSelect(BaseEventData eventData)
    {
      _button.targetGraphic.color = _button.colors.highlightedColor;
    }

    void Awake()
    {
      _button = GetComponent<Button>();
    }

    public void OnClick()
    {
      ClickSelected = !ClickSelected;
      if (OnClickCallback != null)
        OnClickCallback(this, ClickSelected);
    }
  }
}

/*
 * A base clickable menu button. Mouse clicks become a UIClickEvent on the button, but only while
 * its owning UIList has input focus. Hovering sends select attempts to the list and the button.
 * Selection toggles the hover visuals. An unseen-unlock event prefixes the label with an asterisk.
 * Start registers the handlers, adds a MouseCollider if needed, and finds the owning list upward
 * in the hierarchy. Subclasses override OnClick and call the base for the sound and seen-marking.
 */
using UnityEngine;
using System;
using Playful.Events;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.UnlockTracking;
using Playful.Unity.Audio;
using TMPro;

public class UIButton : Element, IMouseClickable
{
    protected UIList _upwardsList;

    [SerializeField]
    private TextMeshPro _buttonLabel;

    [SerializeField]
    private GameObject _hoverFlavorVisualsRoot;

    public string SFXOnClick = "UI_Select";

    private bool _disabled;

    private bool _currentlyUnseen;
    protected bool Disabled
    {
        get
        {
            return _disabled;
        }
    }

    /// <summary>
    /// Besides setting the flag, broadcasts a UIDisabledEvent so other components on this object
    /// can react.
    /// </summary>
    protected void DisableButton(bool disable)
    {
        _disabled = disable;
        Events.SendExplicitEvent(new UIDisabledEvent(gameObject, _disabled));
    }

    protected virtual void OnClick()
    {
        if (!String.IsNullOrEmpty(SFXOnClick))
        {
            PlayfulAudio.PostEvent(SFXOnClick);
        }

        // The base HasUnseenUnlocks returns false, so seen-marking happens only in subclasses that
        // override it.
        if (_currentlyUnseen && HasUnseenUnlocks())
        {
            UnlockableContentManager.Instance.AddElementSeenUnlock(gameObject.name);
        }
    }

    protected virtual void OnMouseEnterAttempt()
    {
        // Mouse hover is ignored while the gamepad is the active device, so a stray cursor cannot
        // steal selection.
        if (PlayerInputManager.WasGamepadLastDeviceUsed)
        {
            return;
        }

        if (_upwardsList != null)
        {
            // The same attempt event goes first to the owning list, then to this button.
            var selectEvent = new UISelectAttemptEvent(gameObject);
            _upwardsList.SendEvent(selectEvent);
            this.SendEvent(selectEvent);
        }
    }

    protected virtual void OnMouseExitAttempt()
    {
        
    }
    
    protected virtual void Start()
    {
        Events.RegisterEventHandler<UIClickEvent>((e) => { OnClick(); });
        Events.RegisterEventHandler<UnlockUnseenNotifier.UnlockUnseenEvent>(OnUnlockUnseen);
        Events.RegisterEventHandler<UISelectEvent>(OnSelected);

        if (GetComponent<MouseCollider>() == null)
        {
            gameObject.AddComponent<MouseCollider>();
        }

        // A list given through SetListOwner before Start is kept; otherwise the nearest UIList
        // upward is used.
        if (_upwardsList == null)
        {
            _upwardsList = HelperFunctions.FindComponentUpwards<UIList>(gameObject);
        }

        if (_buttonLabel == null)
        {
            _buttonLabel = GetComponent<TextMeshPro>();
        }
    }

    public void SetListOwner(UIList list)
    {
        _upwardsList = list;
    }

    public void OnClicked(Vector3 mousePosition)
    {
        // Buttons in a list ignore clicks unless that list has focus; buttons without a list
        // always accept them.
        if (_upwardsList != null && !GlobalInputManager.HasFocus(_upwardsList))
        {
            return;
        }

        Events.SendExplicitEvent(new UIClickEvent(gameObject));
    }

    public void OnMouseEntered(GameObject enteredObj)
    {
        OnMouseEnterAttempt();
    }

    public void OnMouseExited(GameObject exitedObj)
    {
        OnMouseExitAttempt();
    }

    public virtual bool HasUnseenUnlocks()
    {
        return false;
    }

    private void OnSelected(UISelectEvent e)
    {
        if (_hoverFlavorVisualsRoot != null)
        {
            _hoverFlavorVisualsRoot.SetActive(e.Selected);
        }
    }

    private void OnUnlockUnseen(UnlockUnseenNotifier.UnlockUnseenEvent e)
    {
        // Once marked unseen, later events are ignored, so the asterisk is added only once.
        if (_currentlyUnseen)
        {
            return;
        }

        if (_buttonLabel != null)
        {
            string newText = "*" + _buttonLabel.text;
            // With a hub table present, the label object is cloned with the new text, swapped into
            // the list in place of the original, and marked unseen; the original is then
            // destroyed.
            if (UiHubTable.Instance != null)
            {
                var originalObject = _buttonLabel.gameObject;
                var newObj = Instantiate(_buttonLabel.gameObject, _buttonLabel.gameObject.transform.parent);
                newObj.name = originalObject.name;
                _upwardsList.SwapListObject(originalObject, newObj);
                
                newObj.GetComponent<TextMeshPro>().text = newText;
                newObj.GetComponent<UIButton>()._currentlyUnseen = true;

                Destroy(originalObject);
            }
            else
            {
                _buttonLabel.text = newText;
            }
        }

        _currentlyUnseen = true;
    }
}

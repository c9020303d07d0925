/*
 * Runs the pause screen's options page as a root menu plus sub menus, keeping exactly one of them
 * receiving input. Each serialized SubMenuOption pairs a root button with a panel; clicking the
 * button hides the root visuals and moves input focus to the panel's UIList, and Back or ShowMenu
 * in a sub menu returns to the root. All switching goes through SetAsActiveButton(int), where
 * index -1 means the root. _activeSubMenu is shared by Update, OnDisable and the switch logic.
 * Disabling the page restores player camera settings, drops every focus it gave and resets to the
 * root.
 */
using Playful.Events;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.UI.PauseScreen;
using Playful.Unity.Audio;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
  public class UIGameplayOptionsMenu : MonoBehaviour
  {
    /// <summary>
    /// Index into _subMenuOptions of the open sub menu; any out-of-range value, normally -1, means
    /// the root menu is showing.
    /// </summary>
    private int _activeSubMenu = -1;

    [SerializeField] private GameObject _keyBindings;
    [SerializeField] private UIPauseMenuController _pauseMenuController;
    [SerializeField] private SubMenuOption[] _subMenuOptions;
    [SerializeField] private UIList _rootMenuUIList;
    [SerializeField] private GameObject _rootMenuVisuals;

    [SerializeField] private string _navigateBackFromSubMenuSFX = "UI_Select";

    // Use this for initialization
    private void Awake()
    {
      // Options missing a button or panel are skipped entirely: no Init, no click handler, and
      // their panel is not hidden.
      for (var i = 0; i < _subMenuOptions.Length; ++i)
      {
        if (!_subMenuOptions[i].IsValid())
          continue;

        // Init must run before SetActive so the panel's UIList is cached and SetActive can move
        // focus.
        _subMenuOptions[i].Init();
        _subMenuOptions[i].MenuButton.RegisterEventHandler<UIClickEvent>(OnSubMenuButtonSelected);
        _subMenuOptions[i].SetActive(false);
      }

      _activeSubMenu = -1;
      _rootMenuVisuals.SetActive(true);
    }

    // Use this for initialization
    private void Start()
    {
    }

    private void OnEnable()
    {
      // The page registers itself as a hide-level-preview lock while enabled; OnDisable removes
      // the same owner.
      _pauseMenuController.AddHideLevelPreviewLock(this);
    }

    private void OnDisable()
    {
      _pauseMenuController.RemoveHideLevelPreviewLock(this);

      // Restore camera to player set
      CameraManager.Instance.ApplyCameraPlayerSettings();

      // Clear input focus
      ClearFocus();

      // clear sub menu focus
      if (_activeSubMenu >= 0 && _activeSubMenu < _subMenuOptions.Length)
        _subMenuOptions[_activeSubMenu].SetActive(false);

      // reset
      _activeSubMenu = -1;
    }

    private void Update()
    {
      // Back presses on the root menu are ignored here; only an open sub menu reacts.
      if (UIInputManager.Back.WasPressed || UIInputManager.ShowMenu.WasPressed)
      {
        // In submenu?
        if (_activeSubMenu >= 0 && _activeSubMenu < _subMenuOptions.Length)
        {
          // -1 closes the sub menu and returns focus to the root list.
          SetAsActiveButton(-1);
          if (!string.IsNullOrEmpty(_navigateBackFromSubMenuSFX))
            PlayfulAudio.PostEvent(_navigateBackFromSubMenuSFX);
        }
      }
    }

    private void OnSubMenuButtonSelected(UIClickEvent e)
    {
      // Maps the clicked object back to its option by its UIButton component.
      SetAsActiveButton(e.Target.GetComponent<UIButton>());
    }

    /// <summary>
    /// Linear search by button; a button that matches no option leaves the menu unchanged.
    /// </summary>
    private void SetAsActiveButton(UIButton button)
    {
      for (var i = 0; i < _subMenuOptions.Length; ++i)
      {
        if (_subMenuOptions[i].MenuButton == button)
        {
          SetAsActiveButton(i);
          break;
        }
      }
    }

    /// <summary>
    /// Focus here means the list is registered as a listener with the global input manager.
    /// </summary>
    private void GiveFocus()
    {
      GlobalInputManager.AddListener(_rootMenuUIList);
    }

    private void ClearFocus()
    {
      GlobalInputManager.RemoveListener(_rootMenuUIList);
      _rootMenuUIList.OnLostFocused();
    }

    /// <summary>
    /// Example: from the root, selecting option 2 clears root focus, hides the root visuals, shows
    /// panel 2 and gives it focus; a later Back calls this with -1, which hides panel 2 and
    /// restores the root visuals and focus.
    /// </summary>
    private void SetAsActiveButton(int idx)
    {
      // Clear current menu focus
      if (_activeSubMenu >= 0 && _activeSubMenu < _subMenuOptions.Length)
        _subMenuOptions[_activeSubMenu].SetActive(false);
      else
        ClearFocus();

      // Set new
      _activeSubMenu = idx;
      if (_activeSubMenu >= 0 && _activeSubMenu < _subMenuOptions.Length)
      {
        _rootMenuVisuals.SetActive(false);
        _subMenuOptions[_activeSubMenu].SetActive(true);
      }
      else
      {
        _rootMenuVisuals.SetActive(true);
        GiveFocus();
      }
    }

    /// <summary>
    /// One root button and the panel it opens; the panel's UIList, if any, is found once in Init.
    /// </summary>
    [System.Serializable]
    private class SubMenuOption
    {
      [SerializeField] private UIButton _menuButton;
      [SerializeField] private GameObject _menuToShowGameObject;
      private UIList _myUIList;

      public UIButton MenuButton { get { return _menuButton; } }

      public bool IsValid()
      {
        return _menuButton != null && _menuToShowGameObject != null;
      }

      public void Init()
      {
        _myUIList = _menuToShowGameObject.GetComponentInChildren<UIList>();
      }

      /// <summary>
      /// Panels with no UIList are only shown or hidden; focus changes only when a list was found.
      /// </summary>
      public void SetActive(bool active)
      {
        if (_menuToShowGameObject == null)
          return;

        _menuToShowGameObject.SetActive(active);
        if (_myUIList != null)
        {
          if (!active)
            ClearFocus();
          else
            GiveFocus();
        }
      }

      public void GiveFocus()
      {
        GlobalInputManager.AddListener(_myUIList);
      }

      public void ClearFocus()
      {
        GlobalInputManager.RemoveListener(_myUIList);
        _myUIList.OnLostFocused();
      }

      /// <summary>
      /// HasFocus, IsLocked and CanHaveFocus all report false when the panel has no UIList.
      /// </summary>
      public bool HasFocus()
      {
        return _myUIList != null && GlobalInputManager.HasFocus(_myUIList);
      }

      public bool IsLocked()
      {
        return _myUIList != null && _myUIList.ListNavigationLock.IsLocked;
      }

      public bool CanHaveFocus()
      {
        return _myUIList != null;
      }
    }
  }
}

/*
 * Tracks one active menu plus a history list, so that pushed menus can be popped back to the one
 * before. SetMenu and PushMenu call the new menu owner's OnEnter; SetMenu also discards the
 * history.
 */
using System.Collections.Generic;

public class MenuStack
{
    private MenuLayout                activeMenu;
    private List< MenuLayout >    menuStack = new List< MenuLayout >();

    public void SetMenu( MenuLayout menu )
    {
        menuStack.Clear();
        activeMenu = menu;
        activeMenu.GetOwner().OnEnter();
    }

    public MenuLayout GetMenu()
    {
        return activeMenu;
    }

    public void PushMenu( MenuLayout menu )
    {
        menuStack.Add( activeMenu );
        activeMenu = menu;
        activeMenu.GetOwner().OnEnter();
    }

    /// <summary>
    /// With an empty history this does nothing. Otherwise it restores the last pushed menu without
    /// calling its owner's OnEnter.
    /// </summary>
    public void PopMenu()
    {
        if ( menuStack.Count > 0 )
        {
            activeMenu = menuStack[ menuStack.Count - 1 ];
            menuStack.RemoveAt( menuStack.Count - 1 );
        }
    }
}

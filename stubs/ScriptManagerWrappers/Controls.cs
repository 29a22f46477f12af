// A stand-in for the game's menu engine (ScriptManagerWrappers): the kinds of menu item, the menu
// root and the game that the user charts module uses, with only the members that it calls.
namespace ScriptManagerWrappers
{
  public class FocusMenuItemWrapper : MenuItemWrapper
  {
    public enum Focusable_Types { Focusable }

    public Focusable_Types Focusable_Type { get; set; }

    public FocusMenuItemWrapper(string namepassed, MenuItemWrapper parentpassed) : base(namepassed, parentpassed)
    {
    }
  }

  public class CheckBoxWrapper : FocusMenuItemWrapper
  {
    public event ParametrizedEventDelegate Clicked;

    public string Text { get; set; }
    public bool IsChecked { get; private set; }

    public CheckBoxWrapper(string namepassed, MenuItemWrapper parentpassed) : base(namepassed, parentpassed)
    {
    }

    /// <summary>
    /// Sets the tick and, when asked, raises Clicked as a click does. A player's click is
    /// SetCheck(!IsChecked, true).
    /// </summary>
    public void SetCheck(bool valuepassed, bool fireeventpassed)
    {
      IsChecked = valuepassed;

      if(fireeventpassed)
      {
        Clicked?.Invoke(this);
      }
    }
  }

  public class ControlGroupWrapper : MenuItemWrapper
  {
    public ControlGroupWrapper(string namepassed, MenuItemWrapper parentpassed) : base(namepassed, parentpassed)
    {
    }
  }

  public class MenuPageWrapper : MenuItemWrapper
  {
    public MenuPageWrapper(string namepassed) : base(namepassed, null)
    {
    }
  }

  public class StaticBitmapsArrayWrapper : MenuItemWrapper
  {
    public StaticBitmapsArrayWrapper(string namepassed, MenuItemWrapper parentpassed) : base(namepassed, parentpassed)
    {
    }
  }

  /// <summary>
  /// A list box's items are its Controls.
  /// </summary>
  public class ListBoxWithItemsWrapper : FocusMenuItemWrapper
  {
    public ListBoxWithItemsWrapper(string namepassed, MenuItemWrapper parentpassed) : base(namepassed, parentpassed)
    {
    }

    public int NumberOfItems
    {
      get
      {
        return Controls.Length;
      }
    }

    public void AddAndWrapMenuItem(MenuItemWrapper itempassed)
    {
      if(itempassed.Parent != this)
      {
        itempassed.AttachTo(this);
      }
    }

    // The stand-in draws nothing, so there is nothing to scroll.
    public void EnsureVisibleItem(int indexpassed)
    {
    }

    public void ClearAllContents()
    {
      foreach(MenuItemWrapper item in Controls)
      {
        item.AttachTo(null);
      }
    }
  }

  public class MenuRootWrapper : INativeClassWrapper
  {
    // The stand-in has no frames, so the item is taken out of its parent at once.
    public void DeleteItemOnEndOfFrame(MenuItemWrapper itempassed)
    {
      itempassed.AttachTo(null);
    }
  }

  public class GameWrapper : INativeClassWrapper
  {
  }
}

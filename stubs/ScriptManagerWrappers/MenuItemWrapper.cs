// A stand-in for the game's menu engine (ScriptManagerWrappers), which runs only inside the game:
// a plain in-memory tree of menu items with only the members that the user charts module calls. It
// draws nothing, lays nothing out and holds no textures.
using System.Collections.Generic;
using System.Drawing;

namespace ScriptManagerWrappers
{
  public class INativeClassWrapper
  {
    public delegate void ParametrizedEventDelegate(INativeClassWrapper parameter);
  }

  public class MenuItemWrapper : INativeClassWrapper
  {
    public enum ResizabilityTypes { NotResizable }
    public enum LocationPresets { TopLeft }
    public enum MouseCursors { Link }
    public enum TooltipOnMouseOverTypes { IndependantTooltip }

    // Children are kept back to front: the last one is drawn in front.
    private List<MenuItemWrapper> children = new List<MenuItemWrapper>();
    private List<MenuItemHandleWrapper> handles = new List<MenuItemHandleWrapper>();

    public event ParametrizedEventDelegate Resized;
    public event ParametrizedEventDelegate MouseIn;
    public event ParametrizedEventDelegate MouseOut;

    public string Name { get; set; }
    public MenuItemWrapper Parent { get; private set; }
    public bool Visible { get; set; }
    public bool Enabled { get; set; }
    public bool DrawBorder { get; set; }
    public bool LimitRenderToBoundingRectangle { get; set; }
    public string Tooltip { get; set; }
    public TooltipOnMouseOverTypes TooltipOnMouseOver { get; set; }
    public MouseCursors MouseCursorToDisplayWhenFocused { get; set; }
    public SizeF Size { get; private set; }
    public SizeF MinimumSize { get; set; }
    public SizeF MaximumSize { get; set; }
    public ResizabilityTypes Resizability { get; set; }
    public SnapFromAnchorWrapper SnapFromAnchor { get; private set; }
    public MenuItemHandleWrapper HandleBeingDragged { get; private set; }

    public MenuItemWrapper(string namepassed, MenuItemWrapper parentpassed)
    {
      Name = namepassed;
      Visible = true;
      SnapFromAnchor = new SnapFromAnchorWrapper();
      AttachTo(parentpassed);
    }

    public MenuItemWrapper[] Controls
    {
      get
      {
        return children.ToArray();
      }
    }

    public MenuItemHandleWrapper[] Handles
    {
      get
      {
        return handles.ToArray();
      }
    }

    public float Width
    {
      get
      {
        return Size.Width;
      }
    }

    public float Height
    {
      get
      {
        return Size.Height;
      }
    }

    // The flag is the engine's layout option; the stand-in lays nothing out.
    public void Resize(float widthpassed, float heightpassed, bool layoutpassed)
    {
      Size = new SizeF(widthpassed, heightpassed);
    }

    public void SnapChildZones()
    {
    }

    public void UnloadTextures()
    {
    }

    public void BringToFrontZOrder()
    {
      if(Parent != null && Parent.children.Remove(this))
      {
        Parent.children.Add(this);
      }
    }

    public MenuItemWrapper CreateACloneAsAChildOfAndBringToFront(MenuItemWrapper parentpassed)
    {
      MenuItemWrapper clone = (MenuItemWrapper)MemberwiseClone();
      clone.Parent = null;
      clone.children = new List<MenuItemWrapper>();
      clone.handles = new List<MenuItemHandleWrapper>();
      clone.SnapFromAnchor = new SnapFromAnchorWrapper();
      clone.AttachTo(parentpassed);

      foreach(MenuItemWrapper child in children)
      {
        child.CreateACloneAsAChildOfAndBringToFront(clone);
      }

      return clone;
    }

    public MenuItemHandleWrapper AddMoveFixedSizeHandle()
    {
      MenuItemHandleWrapper handle = new MenuItemHandleWrapper(true);
      handles.Add(handle);
      return handle;
    }

    public void AddCornerSizeHandles(bool topleftpassed, bool toprightpassed, bool bottomleftpassed, bool bottomrightpassed, int sizepassed)
    {
      AddSizeHandles(topleftpassed, toprightpassed, bottomleftpassed, bottomrightpassed, sizepassed);
    }

    public void AddSizeHandles(bool leftpassed, bool toppassed, bool rightpassed, bool bottompassed, int sizepassed)
    {
      foreach(bool wanted in new bool[] { leftpassed, toppassed, rightpassed, bottompassed })
      {
        if(wanted)
        {
          MenuItemHandleWrapper handle = new MenuItemHandleWrapper(false);
          handle.Resize(sizepassed, sizepassed, false);
          handles.Add(handle);
        }
      }
    }

    // The game raises these from the player's pointer; the example raises them the same way.
    public void RaiseMouseIn()
    {
      MouseIn?.Invoke(this);
    }

    public void RaiseMouseOut()
    {
      MouseOut?.Invoke(this);
    }

    /// <summary>
    /// The player drags a size handle until the item is the given size; false when the item has
    /// no size handle.
    /// </summary>
    public bool DragSizeHandle(float widthpassed, float heightpassed)
    {
      foreach(MenuItemHandleWrapper handle in handles)
      {
        if(handle.Moves == false)
        {
          HandleBeingDragged = handle;
          Resize(widthpassed, heightpassed, false);
          Resized?.Invoke(this);
          HandleBeingDragged = null;
          return true;
        }
      }

      return false;
    }

    internal void AttachTo(MenuItemWrapper parentpassed)
    {
      if(Parent != null)
      {
        Parent.children.Remove(this);
      }

      Parent = parentpassed;

      if(Parent != null)
      {
        Parent.children.Add(this);
      }
    }
  }

  public class SnapFromAnchorWrapper
  {
    public float AnchorRelativeX { get; set; }
    public float AnchorRelativeY { get; set; }
    public float DependentRelativeX { get; set; }
    public float DependentRelativeY { get; set; }
    public float OffsetX { get; set; }
    public float OffsetY { get; set; }

    public void SetDependentPosition()
    {
    }
  }

  public class MenuItemHandleWrapper : MenuItemWrapper
  {
    /// <summary>
    /// True for a move handle, false for a size handle.
    /// </summary>
    public bool Moves { get; private set; }
    public MenuItemWrapper SnapParent { get; private set; }

    public MenuItemHandleWrapper(bool movespassed) : base(null, null)
    {
      Moves = movespassed;
    }

    public void SetSnapParent(MenuItemWrapper itempassed, LocationPresets presetpassed)
    {
      SnapParent = itempassed;
    }
  }
}

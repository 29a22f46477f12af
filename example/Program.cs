// The game's part, which the game's menu script does inside the game: it lays the HUD page out in
// the stand-in menu engine, creates the user charts module and relays the player's actions to it.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

using ObleZa;
using ObleZa.SilentHunter5;
using ScriptManagerWrappers;

namespace Example
{
  public static class Program
  {
    private static ControlGroupWrapper userchartscg;
    private static ControlGroupWrapper userchartsforgame;
    private static TDWMouse mouse;
    private static ObdaVio obdavio;
    
    /// <summary>
    /// Lays the HUD page out as ObdaVio looks it up: a "Clonable" group holding the
    /// "UserChartCheckBox" template, the user charts panel holding the "Charts" and "Categories"
    /// groups with one list box each, and the HUD group holding the chart slots uc1 to uc50.
    /// </summary>
    public static MenuPageWrapper LayOutHudPage(out ControlGroupWrapper userchartscgpassed, out ControlGroupWrapper userchartsforgamepassed)
    {
      MenuPageWrapper page = new MenuPageWrapper("PageDefaultHud");
      ControlGroupWrapper clonable = new ControlGroupWrapper("Clonable", page);
      clonable.Visible = false;
      new CheckBoxWrapper("UserChartCheckBox", clonable).Resize(150, 20, false);
      userchartscgpassed = new ControlGroupWrapper("UserCharts", page);
      new ListBoxWithItemsWrapper("ChartsList", new ControlGroupWrapper("Charts", userchartscgpassed));
      new ListBoxWithItemsWrapper("CategoriesList", new ControlGroupWrapper("Categories", userchartscgpassed));
      userchartsforgamepassed = new ControlGroupWrapper("UserChartsForGame", page);
      
      for(int slot = 1; slot <= 50; ++slot)
      {
        new StaticBitmapsArrayWrapper("Chart", new ControlGroupWrapper("uc" + slot, userchartsforgamepassed));
      }
      
      return page;
    }
    
    /// <summary>
    /// The entries of the list box in the panel's group "Charts" or "Categories".
    /// </summary>
    public static CheckBoxWrapper[] Entries(ControlGroupWrapper userchartscgpassed, string grouppassed)
    {
      return userchartscgpassed.Controls.First(group => group.Name == grouppassed).Controls[0].Controls.OfType<CheckBoxWrapper>().ToArray();
    }
    
    public static int Main(string[] args)
    {
      if(args.Length != 1)
      {
        Console.Error.WriteLine("Usage: mono Example.exe GAMEFOLDER");
        return 1;
      }
      
      Trace.Listeners.Add(new ConsoleTraceListener(true));
      LayOutHudPage(out userchartscg, out userchartsforgame);
      mouse = new TDWMouse();
      // The game hands over its install folder as a full path; Mono maps backslashes only in those.
      obdavio = new ObdaVio(mouse, Path.GetFullPath(args[0]), new GameWrapper(), new MenuRootWrapper(), userchartscg, userchartsforgame);
      obdavio.ShowCharts(true);
      PrintState();
      string line;
      
      while((line = Console.ReadLine()) != null && line.Trim() != "quit")
      {
        Console.WriteLine("> " + line);
        
        if(Relay(line.Trim()))
        {
          PrintState();
        }
        else
        {
          Console.WriteLine("cannot do: " + line + " (nothing changed)");
        }
      }
      
      obdavio.Destroy();
      Console.WriteLine("destroyed");
      return 0;
    }
    
    /// <summary>
    /// Does one player's action as the game would; false when the line names no action that can be
    /// done.
    /// </summary>
    private static bool Relay(string line)
    {
      string[] words = line.Split(new char[] { ' ' }, 2);
      string rest = (words.Length > 1) ? words[1].Trim() : "";
      string[] numbers = rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      MenuItemWrapper slot = userchartsforgame.Controls.FirstOrDefault(item => item.Name == "uc" + numbers.FirstOrDefault());
      CheckBoxWrapper entry = null;
      float width, height;
      
      switch(words[0])
      {
        case "category":
        case "chart":
          entry = Entries(userchartscg, (words[0] == "chart") ? "Charts" : "Categories").FirstOrDefault(cb => cb.Text == rest);
          
          if(entry == null)
          {
            return false;
          }
          
          entry.SetCheck(!entry.IsChecked, true);
          return true;
        case "hover":
          entry = Entries(userchartscg, "Charts").FirstOrDefault(cb => cb.Text == rest);
          
          if(entry == null)
          {
            return false;
          }
          
          entry.RaiseMouseIn();
          return true;
        case "in":
        case "out":
          if(slot == null || numbers.Length != 1)
          {
            return false;
          }
          
          if(words[0] == "in")
          {
            slot.RaiseMouseIn();
          }
          else
          {
            slot.RaiseMouseOut();
          }
          
          return true;
        case "wheel":
          if(rest != "up" && rest != "down")
          {
            return false;
          }
          
          mouse.MouseWheelTurned(rest == "up");
          return true;
        case "size":
          return slot != null && numbers.Length == 3 && float.TryParse(numbers[1], NumberStyles.Float, CultureInfo.InvariantCulture, out width) && float.TryParse(numbers[2], NumberStyles.Float, CultureInfo.InvariantCulture, out height) && slot.DragSizeHandle(width, height);
        case "show":
          if(rest != "1" && rest != "0")
          {
            return false;
          }
          
          obdavio.ShowCharts(rest == "1");
          return true;
      }
      
      return false;
    }
    
    private static void PrintState()
    {
      foreach(string group in new string[] { "Categories", "Charts" })
      {
        Console.WriteLine(group.ToLower() + ":");
        
        foreach(CheckBoxWrapper cb in Entries(userchartscg, group))
        {
          Console.WriteLine("  [" + (cb.IsChecked ? "x" : " ") + "] " + cb.Text + (cb.Tooltip != null ? " - " + cb.Tooltip : ""));
        }
      }
      
      // A slot is loaded once the module has sized it; the layout leaves every slot without a size.
      MenuItemWrapper[] loaded = userchartsforgame.Controls.Where(slot => slot.Width > 0).ToArray();
      Console.WriteLine("slots (HUD " + (userchartsforgame.Visible ? "shown" : "hidden") + "):");
      
      foreach(MenuItemWrapper slot in loaded.OrderBy(slot => int.Parse(slot.Name.Substring(2))))
      {
        MenuItemHandleWrapper handle = slot.Handles.FirstOrDefault(h => h.Moves);
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0}: {1}, {2}x{3}, offset {4},{5}{6}", slot.Name, slot.Visible ? "visible" : "hidden", slot.Width, slot.Height, slot.SnapFromAnchor.OffsetX, slot.SnapFromAnchor.OffsetY,
          (handle != null) ? string.Format(CultureInfo.InvariantCulture, ", move handle {0}x{1}", handle.Width, handle.Height) : ""));
      }
      
      Console.WriteLine("front to back: " + string.Join(" ", loaded.Reverse().Select(slot => slot.Name)));
    }
  }
}

using System;
using System.IO;
using System.Linq;

using Example;
using ObleZa;
using ObleZa.SilentHunter5;
using ScriptManagerWrappers;
using Xunit;

namespace Tests
{
  /// <summary>
  /// Runs the module as the game does, through the example's page layout, on a game folder that
  /// each test writes.
  /// </summary>
  public class ObdaVioTests : IDisposable
  {
    private string gamefolder = Path.Combine(Path.GetTempPath(), "obdavio-" + Guid.NewGuid().ToString("N"));
    private ControlGroupWrapper userchartscg;
    private ControlGroupWrapper userchartsforgame;
    private TDWMouse mouse = new TDWMouse();

    public ObdaVioTests()
    {
      Directory.CreateDirectory(Path.Combine(gamefolder, "data", "UserCharts"));
      Directory.CreateDirectory(Path.Combine(gamefolder, "data", "Menu", "Gui", "usercharts"));
    }

    public void Dispose()
    {
      Directory.Delete(gamefolder, true);
    }

    private void WriteFile(string namepassed, string textpassed)
    {
      File.WriteAllText(Path.Combine(gamefolder, "data", "UserCharts", namepassed), textpassed);
    }

    /// <summary>
    /// A DDS header of 128 bytes (height at byte 12, width at 16) and no pixels.
    /// </summary>
    private void WriteDds(string namepassed, int widthpassed, int heightpassed)
    {
      byte[] dds = new byte[128];
      BitConverter.GetBytes(0x20534444).CopyTo(dds, 0);
      BitConverter.GetBytes(124).CopyTo(dds, 4);
      BitConverter.GetBytes(heightpassed).CopyTo(dds, 12);
      BitConverter.GetBytes(widthpassed).CopyTo(dds, 16);
      File.WriteAllBytes(Path.Combine(gamefolder, "data", "UserCharts", namepassed), dds);
    }

    private ObdaVio Start()
    {
      Program.LayOutHudPage(out userchartscg, out userchartsforgame);
      return new ObdaVio(mouse, gamefolder, new GameWrapper(), new MenuRootWrapper(), userchartscg, userchartsforgame);
    }

    private MenuItemWrapper[] LoadedSlots()
    {
      return userchartsforgame.Controls.Where(slot => slot.Width > 0).ToArray();
    }

    [Fact]
    public void J1_LoadsEveryChartFileAtStart()
    {
      WriteDds("grid.dds", 64, 32);
      WriteDds("coast.dds", 16, 16);
      WriteFile("UserChart1.TDW", "[Chart]\nName=Grid\nFilename=grid.dds\nSize=-1,-1\nToolTip=Grid tip\n[Chart]\nCategory=Maps\nName=Coast\nFilename=coast.dds\nSize=100,80\nPosition=5,6\nToolTip=Coast tip\n");
      WriteFile("UserChart2.TDW", "[Chart]\nName=Rose\nFilename=coast.dds\nSize=70,90\nToolTip=Rose tip\n");
      Start();

      Assert.Equal(new[] { "Default", "Maps" }, Program.Entries(userchartscg, "Categories").Select(cb => cb.Text));
      Assert.Equal(new[] { true, false }, Program.Entries(userchartscg, "Categories").Select(cb => cb.IsChecked));
      Assert.Equal(new[] { "Grid: Grid tip", "Rose: Rose tip" }, Program.Entries(userchartscg, "Charts").Select(cb => cb.Text + ": " + cb.Tooltip).OrderBy(text => text));
      // The order of the files decides the slots, so each chart is found by its size.
      MenuItemWrapper[] slots = LoadedSlots();
      Assert.Equal(new[] { "100x80", "70x90", "92x60" }, slots.Select(slot => slot.Width + "x" + slot.Height).OrderBy(size => size));
      MenuItemWrapper coast = slots.Single(slot => slot.Width == 100);
      Assert.Equal(5f, coast.SnapFromAnchor.OffsetX);
      Assert.Equal(-6f, coast.SnapFromAnchor.OffsetY);
      Assert.All(slots, slot => Assert.False(slot.Visible));
      MenuItemWrapper grid = slots.Single(slot => slot.Height == 60);
      Assert.Equal(92f, grid.Controls.OfType<StaticBitmapsArrayWrapper>().Single().Width);
      Assert.Equal(File.ReadAllBytes(Path.Combine(gamefolder, "data", "UserCharts", "grid.dds")), File.ReadAllBytes(Path.Combine(gamefolder, "data", "Menu", "Gui", "usercharts", grid.Name + ".dds")));
    }
  }
}

/*
 * Runs the user charts module end to end against a fresh temporary game folder. Each test writes
 * .TDW chart files and DDS images there, lays the HUD page out through Program.LayOutHudPage and
 * creates ObdaVio on it. It then acts as the player would, by ticking entries, raising mouse
 * events, dragging size handles and turning the shared TDWMouse wheel. Results are read back from
 * the menu tree: entry texts and ticks, slot sizes, offsets, visibility, handles and front-to-back
 * order. Start must run before any helper that reads userchartscg or userchartsforgame, since it
 * fills those fields.
 */
using System;
using System.Drawing;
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
    /// <summary>
    /// A new Guid for each test instance keeps tests from sharing a folder; Dispose deletes it with
    /// all its contents.
    /// </summary>
    private string gamefolder = Path.Combine(Path.GetTempPath(), "obdavio-" + Guid.NewGuid().ToString("N"));
    private ControlGroupWrapper userchartscg;
    private ControlGroupWrapper userchartsforgame;
    /// <summary>
    /// One mouse serves every ObdaVio a test starts, and the wheel tests turn it directly to reach
    /// the module's wheel handling.
    /// </summary>
    private TDWMouse mouse = new TDWMouse();

    public ObdaVioTests()
    {
      // Charts are read from data/UserCharts, and LoadsEveryChartFileAtStart expects each slot's
      // texture in data/Menu/Gui/usercharts, named after the slot plus .dds.
      Directory.CreateDirectory(Path.Combine(gamefolder, "data", "UserCharts"));
      Directory.CreateDirectory(Path.Combine(gamefolder, "data", "Menu", "Gui", "usercharts"));
      // Every chart that the Chart helper writes names chart.dds, so this image has to exist
      // before any test starts the module.
      WriteDds("chart.dds", 16, 16);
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
      // Width and height are the only values the tests vary; no pixel data follows the header.
      BitConverter.GetBytes(heightpassed).CopyTo(dds, 12);
      BitConverter.GetBytes(widthpassed).CopyTo(dds, 16);
      File.WriteAllBytes(Path.Combine(gamefolder, "data", "UserCharts", namepassed), dds);
    }

    /// <summary>
    /// Lays the page out, lets changepassed alter it, and creates the module as the game does.
    /// </summary>
    private ObdaVio Start(Action<MenuPageWrapper> changepassed = null)
    {
      // Each call builds a new page and overwrites both group fields, so the helpers below see
      // only the latest page.
      MenuPageWrapper page = Program.LayOutHudPage(out userchartscg, out userchartsforgame);
      // Runs before the module is created, so a test can add or remove controls that the module
      // looks up.
      changepassed?.Invoke(page);
      return new ObdaVio(mouse, gamefolder, new GameWrapper(), new MenuRootWrapper(), userchartscg, userchartsforgame);
    }

    /// <summary>
    /// A [Chart] section of the chart named namepassed, on chart.dds.
    /// </summary>
    private static string Chart(string namepassed, string sizepassed, string otherkeyspassed = "")
    {
      // otherkeyspassed is appended as it is, so each extra key must end with a newline.
      return "[Chart]\nName=" + namepassed + "\nFilename=chart.dds\nSize=" + sizepassed + "\n" + otherkeyspassed;
    }

    private MenuItemWrapper[] LoadedSlots()
    {
      // The layout leaves every slot at width 0, so a positive width marks a slot the module has
      // filled.
      return userchartsforgame.Controls.Where(slot => slot.Width > 0).ToArray();
    }

    private MenuItemWrapper Slot(int numberpassed)
    {
      return userchartsforgame.Controls.Single(slot => slot.Name == "uc" + numberpassed);
    }

    private string[] Listed(string grouppassed)
    {
      return Program.Entries(userchartscg, grouppassed).Select(cb => (cb.IsChecked ? "x " : "  ") + cb.Text).ToArray();
    }

    private void Click(string grouppassed, string textpassed)
    {
      CheckBoxWrapper cb = Program.Entries(userchartscg, grouppassed).Single(entry => entry.Text == textpassed);
      cb.SetCheck(!cb.IsChecked, true);
    }

    private string Front()
    {
      // Children are kept back to front, so the last child is the slot drawn in front.
      return userchartsforgame.Controls.Last().Name;
    }

    [Fact]
    public void LoadsEveryChartFileAtStart()
    {
      WriteDds("grid.dds", 64, 32);
      WriteFile("UserChart1.TDW", "[Chart]\nName=Grid\nFilename=grid.dds\nSize=-1,-1\nToolTip=Grid tip\n[Chart]\nCategory=Maps\nName=Coast\nFilename=chart.dds\nSize=100,80\nPosition=5,6\nToolTip=Coast tip\n");
      WriteFile("UserChart2.TDW", "[Chart]\nName=Rose\nFilename=chart.dds\nSize=70,90\nToolTip=Rose tip\n");
      Start();

      Assert.Equal(new[] { "Default", "Maps" }, Program.Entries(userchartscg, "Categories").Select(cb => cb.Text));
      Assert.Equal(new[] { true, false }, Program.Entries(userchartscg, "Categories").Select(cb => cb.IsChecked));
      Assert.Equal(new[] { "Grid: Grid tip", "Rose: Rose tip" }, Program.Entries(userchartscg, "Charts").Select(cb => cb.Text + ": " + cb.Tooltip).OrderBy(text => text));
      // The order of the files decides the slots, so each chart is found by its size.
      MenuItemWrapper[] slots = LoadedSlots();
      // Grid's Size of -1,-1 yields 92x60, which is its 64x32 image plus 28 in each dimension.
      Assert.Equal(new[] { "100x80", "70x90", "92x60" }, slots.Select(slot => slot.Width + "x" + slot.Height).OrderBy(size => size));
      MenuItemWrapper coast = slots.Single(slot => slot.Width == 100);
      Assert.Equal(5f, coast.SnapFromAnchor.OffsetX);
      // Position 5,6 becomes offset 5,-6: the vertical offset is expected with its sign flipped.
      Assert.Equal(-6f, coast.SnapFromAnchor.OffsetY);
      // No chart is ticked yet, so every loaded slot starts hidden.
      Assert.All(slots, slot => Assert.False(slot.Visible));
      MenuItemWrapper grid = slots.Single(slot => slot.Height == 60);
      Assert.Equal(92f, grid.Controls.OfType<StaticBitmapsArrayWrapper>().Single().Width);
      // The slot's texture file must be a byte-for-byte copy of the chart's image.
      Assert.Equal(File.ReadAllBytes(Path.Combine(gamefolder, "data", "UserCharts", "grid.dds")), File.ReadAllBytes(Path.Combine(gamefolder, "data", "Menu", "Gui", "usercharts", grid.Name + ".dds")));

      // With no UserCharts folder the module still starts, with only the empty Default category.
      Directory.Delete(Path.Combine(gamefolder, "data", "UserCharts"), true);
      Start();
      Assert.Equal(new[] { "x Default" }, Listed("Categories"));
      Assert.Empty(LoadedSlots());
    }

    [Fact]
    public void ChoosingACategoryListsItsCharts()
    {
      WriteFile("UserChart1.TDW", Chart("Grid", "100,100") + Chart("Coast", "100,100", "Category=Maps\n") + Chart("Reef", "100,100", "Category=Maps\n"));
      Start();
      Click("Categories", "Maps");

      // Choosing Maps unticks Default, and the chart list switches to the two Maps charts.
      Assert.Equal(new[] { "  Default", "x Maps" }, Listed("Categories"));
      Assert.Equal(new[] { "  Coast", "  Reef" }, Listed("Charts"));
    }

    [Fact]
    public void TickingAChartShowsItAndTheTickIsKept()
    {
      WriteFile("UserChart1.TDW", Chart("Grid", "100,100") + Chart("Rose", "100,100") + Chart("Coast", "100,100", "Category=Maps\n"));
      Start();
      Click("Charts", "Rose");
      Click("Charts", "Grid");
      // Grid is the first chart in the file, so it sits in uc1; ticking it after Rose brings it to
      // the front.
      Assert.True(Slot(1).Visible);
      Assert.Equal("uc1", Front());

      Click("Charts", "Grid");
      Assert.False(Slot(1).Visible);
      Click("Categories", "Maps");
      Click("Categories", "Default");
      // Rose's tick survives the switch to Maps and back, and its slot uc2 stays shown.
      Assert.Equal(new[] { "  Grid", "x Rose" }, Listed("Charts"));
      Assert.True(Slot(2).Visible);
    }

    [Fact]
    public void PointingAtTheEntryOfAShownChartRaisesIt()
    {
      WriteFile("UserChart1.TDW", Chart("Grid", "100,100") + Chart("Rose", "100,100") + Chart("Reef", "100,100"));
      Start();
      Click("Charts", "Grid");
      Click("Charts", "Rose");

      // Reef is not ticked, so pointing at its entry leaves Rose's uc2 in front; Grid's entry then
      // raises uc1.
      Program.Entries(userchartscg, "Charts").Single(cb => cb.Text == "Reef").RaiseMouseIn();
      Assert.Equal("uc2", Front());
      Program.Entries(userchartscg, "Charts").Single(cb => cb.Text == "Grid").RaiseMouseIn();
      Assert.Equal("uc1", Front());
    }

    [Fact]
    public void ADraggableChartGetsAMoveHandle()
    {
      WriteFile("UserChart1.TDW", Chart("Grid", "200,100", "Draggable=1\n"));
      Start();
      MenuItemHandleWrapper handle = Slot(1).Handles.Single();

      Assert.True(handle.Moves);
      Assert.Same(Slot(1), handle.SnapParent);
      // The handle is the chart's 200x100 less 35 in each dimension, set in by half of that: 17.5
      // and -17.5.
      Assert.Equal(new SizeF(165, 65), handle.Size);
      Assert.Equal(17.5f, handle.SnapFromAnchor.OffsetX);
      Assert.Equal(-17.5f, handle.SnapFromAnchor.OffsetY);
    }

    [Fact]
    public void ASizeableChartResizesByItsHandlesAndByTheWheelOverIt()
    {
      WriteFile("UserChart1.TDW", Chart("Grid", "200,100", "Draggable=1\nSizeable=1\n"));
      Start();
      MenuItemWrapper grid = Slot(1);
      MenuItemHandleWrapper handle = grid.Handles.Single(h => h.Moves);
      // Sizeable adds eight size handles, each 10 wide, beside the single move handle.
      Assert.Equal(8, grid.Handles.Count(h => h.Moves == false && h.Width == 10));

      grid.DragSizeHandle(250, 180);
      // After the drag to 250x180 the move handle is again 35 smaller in each dimension.
      Assert.Equal(new SizeF(215, 145), handle.Size);
      grid.RaiseMouseIn();
      // Each notch with the pointer over the chart changes both sides by 1: 250x180 becomes
      // 251x181, and two notches down give 249x179.
      mouse.MouseWheelTurned(true);
      Assert.Equal(new SizeF(251, 181), grid.Size);
      Assert.Equal(new SizeF(216, 146), handle.Size);
      mouse.MouseWheelTurned(false);
      mouse.MouseWheelTurned(false);
      Assert.Equal(new SizeF(249, 179), grid.Size);
      grid.RaiseMouseOut();
      // Once the pointer has left the chart, a notch leaves its size unchanged.
      mouse.MouseWheelTurned(true);
      Assert.Equal(new SizeF(249, 179), grid.Size);
    }

    [Fact]
    public void ShowChartsShowsOnlyTickedCharts()
    {
      WriteFile("UserChart1.TDW", Chart("Grid", "100,100") + Chart("Rose", "100,100"));
      ObdaVio obdavio = Start();
      Click("Charts", "Grid");

      // Hiding hides both groups and the ticked slot; showing again brings back only ticked slots,
      // so uc2 stays hidden.
      obdavio.ShowCharts(false);
      Assert.False(userchartscg.Visible);
      Assert.False(userchartsforgame.Visible);
      Assert.False(Slot(1).Visible);
      obdavio.ShowCharts(true);
      Assert.True(userchartscg.Visible);
      Assert.True(userchartsforgame.Visible);
      Assert.True(Slot(1).Visible);
      Assert.False(Slot(2).Visible);
    }

    [Fact]
    public void AfterDestroyTheWheelNoLongerResizes()
    {
      WriteFile("UserChart1.TDW", Chart("Grid", "200,100", "Sizeable=1\n"));
      ObdaVio obdavio = Start();
      Slot(1).RaiseMouseIn();

      // The pointer is still over the slot when Destroy runs; neither that nor a fresh MouseIn
      // afterwards lets the wheel resize the chart.
      obdavio.Destroy();
      mouse.MouseWheelTurned(true);
      Slot(1).RaiseMouseIn();
      mouse.MouseWheelTurned(true);
      Assert.Equal(new SizeF(200, 100), Slot(1).Size);
    }

    [Fact]
    public void ReadsOnlyFilesWhoseExtensionIsTDW()
    {
      // The .TDWX extension is not .TDW, so this file is not read.
      WriteFile("UserChart1.TDWX", Chart("Grid", "100,100"));
      Start();

      Assert.Equal(new[] { "x Default" }, Listed("Categories"));
      Assert.Empty(Listed("Charts"));
      Assert.Empty(LoadedSlots());
    }

    [Fact]
    public void DropsCommentsBlankLinesAndEndChartLines()
    {
      // The comment line, blank lines and [ENDCHART] are passed over, so the keys after [ENDCHART]
      // still belong to Grid.
      WriteFile("UserChart1.TDW", "; charts\n\n[Chart]\nName=Grid\n[ENDCHART]\n\nFilename=chart.dds\nSize=100,100\n");
      Start();

      Assert.Equal(new[] { "  Grid" }, Listed("Charts"));
      Assert.Equal(100f, Slot(1).Width);
    }

    [Fact]
    public void ReadsTheKeysOfEachChart()
    {
      // The second Small is dropped and uc3 stays unsized; Small's 40,100 is expected at 60x120.
      // Draggable=yes and Sizeable=true leave Flags without handles, an empty Category puts Blank
      // in Default, and the section after [Other] is not listed.
      WriteFile("UserChart1.TDW", Chart("Small", "40,100") + Chart("Flags", "100,100", "Draggable=yes\nSizeable=true\n") + Chart("Small", "300,300") + Chart("Blank", "100,100", "Category=\n")
        + "[Chart]\n[Other]\nName=Ignored\nFilename=chart.dds\nSize=100,100\n");
      Start();

      Assert.Equal(new[] { "x Default" }, Listed("Categories"));
      Assert.Equal(new[] { "  Small", "  Flags", "  Blank" }, Listed("Charts"));
      Assert.Equal(new SizeF(60, 120), Slot(1).Size);
      Assert.Empty(Slot(2).Handles);
      Assert.Equal(0f, Slot(3).Width);
    }

    [Fact]
    public void ReadsAtMostFiftyCharts()
    {
      WriteFile("UserChart1.TDW", string.Concat(Enumerable.Range(1, 51).Select(number => Chart("Chart" + number, "100,100"))));
      // A 51st slot is added so that the limit of 50 comes from the module, not from the layout's
      // slot count.
      Start(page => new StaticBitmapsArrayWrapper("Chart", new ControlGroupWrapper("uc51", userchartsforgame)));

      Assert.Equal(50, Listed("Charts").Length);
      Assert.Equal(0f, Slot(51).Width);
    }

    [Fact]
    public void StopsAtASizeThatIsNoNumberAndSkipsAChartWithoutImage()
    {
      // Lost's image is missing, so Lost is skipped, yet Grid lands in uc2. Bad's Size is no
      // number, so reading stops and Rose is not listed.
      WriteFile("UserChart1.TDW", "[Chart]\nName=Lost\nFilename=missing.dds\nSize=-1,-1\n" + Chart("Grid", "100,100") + Chart("Bad", "abc,100") + Chart("Rose", "100,100"));
      Start();

      Assert.Equal(new[] { "  Grid" }, Listed("Charts"));
      Assert.Equal(new[] { "uc2" }, LoadedSlots().Select(slot => slot.Name));
    }

    [Fact]
    public void LoadsNothingWhenAControlOfThePageIsMissing()
    {
      WriteFile("UserChart1.TDW", Chart("Grid", "100,100"));
      // Deleting the Clonable group removes the check box template that the module looks up.
      ObdaVio obdavio = Start(page => new MenuRootWrapper().DeleteItemOnEndOfFrame(page.Controls.Single(control => control.Name == "Clonable")));

      Assert.Empty(Listed("Categories"));
      Assert.Empty(LoadedSlots());
      // Both calls must complete without an exception on a module that loaded nothing.
      obdavio.ShowCharts(true);
      obdavio.Destroy();
    }
  }
}

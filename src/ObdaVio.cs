/*
 * Loads user-defined chart images described in UserChart*.TDW text files under the install's
 * data\UserCharts folder and shows them as toggleable overlays in the game menu. The constructor
 * finds the needed controls in the menu tree and, only when all are found, parses the files, binds
 * each chart to a pre-built control group named uc1, uc2 and so on, and lists the categories in
 * one listbox. Checking a category fills a second listbox with checkbox clones for its charts, and
 * checking a chart shows its image. The categories map is the shared state every handler looks
 * charts up in by checkbox text, and Destroy releases it along with the static references shared
 * with the nested UserChart class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;

using ObleZa;
using ScriptManagerWrappers;

namespace ObleZa.SilentHunter5
{
  public class ObdaVio
  {
    /// <summary>
    /// Joined to the install path by plain concatenation, so its leading backslash separates the
    /// two.
    /// </summary>
    private const string userchartspath = "\\data\\UserCharts";
    /// <summary>
    /// Files are matched as UserChart*.TDW, and the extension is compared again in upper case after
    /// the search.
    /// </summary>
    private const string userchartsfilename = "UserChart";
    private const string userchartsextension = ".TDW";
    /// <summary>
    /// Caps the number of [Chart] sections read across all files, so the uc groups used run from
    /// uc1 to uc50.
    /// </summary>
    private const int maxnumberofcharts = 50;
    /// <summary>
    /// Used when a chart has no Category= line or an empty value; it is created first, so it is the
    /// first entry in the categories listbox.
    /// </summary>
    private const string defaultcategory = "Default";
    /// <summary>
    /// Smallest size a chart image is grown to, also set as the minimum size of its control group.
    /// </summary>
    private const float sbma_min_width = 60;
    private const float sbma_min_height = 60;
    /// <summary>
    /// Minimum size of the move handle; 60 minus the 35-pixel margin used by MakeDraggable gives
    /// exactly 25.
    /// </summary>
    private const float sbma_handle_min_width = 25;
    private const float sbma_handle_min_height = 25;
    /// <summary>
    /// Thickness passed for the size handles; the move handle is made smaller than the chart by
    /// handle_size*3 + handle_size/2, which is 35 with integer division.
    /// </summary>
    private const int handle_size = 10;
    private string sh5installpath;
    private GameWrapper game;
    /// <summary>
    /// Static, so every instance shares it and Destroy clears it for all of them.
    /// </summary>
    private static MenuRootWrapper menu;
    /// <summary>
    /// Maps category name to chart name to chart; the keys are the same strings shown as checkbox
    /// text, which the click handlers use for lookup.
    /// </summary>
    private Dictionary<string, Dictionary<string, UserChart>> categories;
    private ControlGroupWrapper userchartscg;
    private ControlGroupWrapper usercharts_chartscg;
    private ControlGroupWrapper usercharts_categoriescg;
    private ListBoxWithItemsWrapper userchartslb;
    private ListBoxWithItemsWrapper usercategorieslb;
    /// <summary>
    /// Parent of the pre-built control groups uc1, uc2 and so on that chart images are loaded into.
    /// </summary>
    private ControlGroupWrapper userchartsforgame;
    /// <summary>
    /// The menu page found by walking up from userchartscg; it holds the template group.
    /// </summary>
    private MenuPageWrapper pdh;
    private ControlGroupWrapper pdh_cloneable;
    /// <summary>
    /// Template checkbox cloned for every category and chart entry in the two listboxes.
    /// </summary>
    private CheckBoxWrapper cloneable_checkbox;
    
    /// <summary>
    /// Each lookup below is guarded by the one before it and logs instead of throwing, so a missing
    /// control just leaves fields null; charts are loaded only when all eight references are found.
    /// The mouse is stored statically for UserChart before any chart is created.
    /// </summary>
    public ObdaVio(TDWMouse mousepassed, string sh5installpathpassed, GameWrapper gamepassed, MenuRootWrapper menupassed, ControlGroupWrapper userchartscgpassed, ControlGroupWrapper userchartsforgamepassed)
    {
      Trace.WriteLine("ObdaVio constructor");
      
      sh5installpath = sh5installpathpassed;
      game = gamepassed;
      menu = menupassed;
      userchartscg = userchartscgpassed;
      userchartsforgame = userchartsforgamepassed;
      categories = null;
      userchartslb = null;
      usercategorieslb = null;
      pdh = null;
      pdh_cloneable = null;
      cloneable_checkbox = null;
      usercharts_chartscg = null;
      usercharts_categoriescg = null;
      // Must be set before ReadInAndCreateUserCharts runs, because a chart is made sizeable only
      // when this is not null.
      UserChart.mouse = mousepassed;
      
      if(userchartscg != null)
      {
        try
        {
          // Walks up from the user charts group until an item's parent is a page; any exception
          // during the walk is caught and leaves pdh null.
          MenuItemWrapper curitem = userchartscg;
          
          while(false == (curitem.Parent is MenuPageWrapper))
          {
            curitem = curitem.Parent;
          }
          
          pdh = (MenuPageWrapper)curitem.Parent;
          
          Trace.WriteLine("ObdaVio: parent found!");
        }
        catch(Exception exception)
        {
          pdh = null;
          Trace.WriteLine("ObdaVio: exception while locating PageDefaultHud. Exception is " + exception.Message);
        }
      }
      
      if(userchartscg != null)
      {
        try
        {
          // Takes the first direct child group named Charts; nested groups are not searched.
          foreach(MenuItemWrapper control in userchartscg.Controls)
          {
            if( (control is ControlGroupWrapper) && (control.Name == "Charts")
            )
            {
              usercharts_chartscg = (ControlGroupWrapper)control;
              Trace.WriteLine("ObdaVio: user charts charts found!");
              break;
            }
          }
        }
        catch(Exception exception)
        {
          userchartslb = null;
          Trace.WriteLine("ObdaVio: exception while locating Charts. Exception is " + exception.Message);
        }

        try
        {
          foreach(MenuItemWrapper control in userchartscg.Controls)
          {
            if( (control is ControlGroupWrapper) && (control.Name == "Categories")
            )
            {
              usercharts_categoriescg = (ControlGroupWrapper)control;
              Trace.WriteLine("ObdaVio: user charts categories found!");
              break;
            }
          }
        }
        catch(Exception exception)
        {
          userchartslb = null;
          Trace.WriteLine("ObdaVio: exception while locating Categories. Exception is " + exception.Message);
        }
      }

      if(usercharts_chartscg != null)
      {
        try
        {
          foreach(MenuItemWrapper control in usercharts_chartscg.Controls)
          {
            // The first listbox of any name inside the Charts group becomes the charts list; the
            // categories list is found the same way below.
            if( (control is ListBoxWithItemsWrapper)
            )
            {
              userchartslb = (ListBoxWithItemsWrapper)control;
              Trace.WriteLine("ObdaVio: user charts listbox found!");
              break;
            }
          }
        }
        catch(Exception exception)
        {
          userchartslb = null;
          Trace.WriteLine("ObdaVio: exception while locating charts ListBox. Exception is " + exception.Message);
        }
      }
      
      if(usercharts_categoriescg != null)
      {
        try
        {
          foreach(MenuItemWrapper control in usercharts_categoriescg.Controls)
          {
            if( (control is ListBoxWithItemsWrapper)
            )
            {
              usercategorieslb = (ListBoxWithItemsWrapper)control;
              Trace.WriteLine("ObdaVio: user categories listbox found!");
              break;
            }
          }
        }
        catch(Exception exception)
        {
          userchartslb = null;
          Trace.WriteLine("ObdaVio: exception while locating categories ListBox. Exception is " + exception.Message);
        }
      }

      if(pdh != null)
      {
        try
        {
          foreach(MenuItemWrapper control in pdh.Controls)
          {
            // The template group is looked up by its exact name "Clonable" among the page's direct
            // children.
            if( (control is ControlGroupWrapper) && (control.Name == "Clonable")
            )
            {
              Trace.WriteLine("ObdaVio: Clonable found!");
              pdh_cloneable = (ControlGroupWrapper)control;
              break;
            }
          }
        }
        catch(Exception exception)
        {
          pdh_cloneable = null;
          Trace.WriteLine("ObdaVio: exception while locating Cloneable. Exception is " + exception.Message);
        }
      }
      
      if(pdh_cloneable != null)
      {
        try
        {
          foreach(MenuItemWrapper control in pdh_cloneable.Controls)
          {
            if( (control is CheckBoxWrapper) && (control.Name == "UserChartCheckBox")
            )
            {
              Trace.WriteLine("ObdaVio: Clonable checkbox found!");
              cloneable_checkbox = (CheckBoxWrapper)control;
              break;
            }
          }
        }
        catch(Exception exception)
        {
          pdh_cloneable = null;
          Trace.WriteLine("ObdaVio: exception while locating cloneable checkbox. Exception is " + exception.Message);
        }
      }

      // Without every one of these, categories stays null, so ShowCharts only toggles the two
      // groups and no listbox entries or click handlers are created.
      if(pdh != null && pdh_cloneable != null && cloneable_checkbox != null && userchartscg != null && usercharts_chartscg != null && usercharts_categoriescg != null && usercategorieslb != null && userchartslb != null
      )
      {
        ReadInAndCreateUserCharts();
        SetCurrentCategory(defaultcategory, true);
      }
    }
    
    /// <summary>
    /// Works in two passes: first every matching file is read and its meaningful lines appended to
    /// one list in the order GetFiles returns, then a single parse over the combined lines builds
    /// the charts. Any previous map is dropped before starting.
    /// </summary>
    private void ReadInAndCreateUserCharts()
    {
      if(categories != null)
      {
        categories.Clear();
        categories = null;
      }
      
      string fullpath = sh5installpath + userchartspath + "\\" + userchartsfilename;
      // A missing folder gives an empty list rather than an exception, so Default is still created
      // below.
      List<string> existing_files = Directory.Exists(sh5installpath + userchartspath) ? Directory.GetFiles(sh5installpath + userchartspath, userchartsfilename + "*" + userchartsextension, SearchOption.TopDirectoryOnly).ToList() : new List<string>();
      int idx;
      
      for(idx = 0; idx < existing_files.Count; ++idx)
      {
        // Removing an entry and stepping idx back keeps the index on the file that moved into its
        // place.
        if(false == existing_files[idx].Contains('.'))
        {
          existing_files.RemoveAt(idx);
          --idx;
          continue;
        }
        
        // The search pattern can match extensions that merely begin with .TDW, so the exact last
        // extension is checked again here, ignoring case as the search does.
        if(existing_files[idx].Substring(existing_files[idx].LastIndexOf('.')).ToUpper() != userchartsextension)
        {
          existing_files.RemoveAt(idx);
          --idx;
          continue;
        }
      }
      
      if(existing_files.Count > 0)
      {
        Trace.WriteLine("ObdaVio: fullpath=" + fullpath);
      }
      else
      {
        Trace.WriteLine("ObdaVio: " + fullpath + " does not exist!");
      }
      
      Trace.WriteLine("ObdaVio: reading in and creating user defined charts...");
      // Default is always created and added to the categories listbox first, even when no files
      // exist.
      categories = new Dictionary<string, Dictionary<string, UserChart>>();
      categories[defaultcategory] = new Dictionary<string, UserChart>();
      AddNewCategoryToGame(defaultcategory);

      FileStream fs = null;
      StreamReader sr = null;
      List<string> filtered_lines = new List<string>();
      List<string> read_file = null;
      
      foreach(string existing_file in existing_files)
      {
        read_file = null;
        
        try
        {
          // A file that cannot be opened is skipped with a log entry; the remaining files are
          // still read.
          fs = File.Open(existing_file, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        catch(Exception exception)
        {
          Trace.WriteLine("ObdaVio: Exception while trying to open " + fullpath + ". Exception is " + exception.Message);
          continue;
        }

        try
        {
          sr = new StreamReader(fs);
          // Splitting on '\n' leaves any '\r' at the end of each line; the Trim below removes it.
          read_file = sr.ReadToEnd().Split('\n').ToList();
          Trace.WriteLine("ObdaVio: read in file contents of " + existing_file);
        }
        finally
        {
          if(fs != null)
          {
            fs.Close();
            fs.Dispose();
            fs = null;
          }
          
          if(sr != null)
          {
            sr.Dispose();
            sr = null;
          }
        }
        
        if(read_file != null)
        {
          if(read_file.Count > 0)
          {
            for(idx = 0; idx < read_file.Count; ++idx)
            {
              read_file[idx] = read_file[idx].Trim();
              
              // Blank lines, ';' comment lines and [ENDCHART] markers from the files are dropped,
              // so sections are delimited only by the next [Chart] header or by the single
              // sentinel added below.
              if(read_file[idx] == "" || read_file[idx] == null
              ||
              read_file[idx].StartsWith(";") || read_file[idx].StartsWith("[ENDCHART]")
              )
              {
                read_file.RemoveAt(idx);
                --idx;
                continue;
              }
              else
              {
                filtered_lines.Add(read_file[idx]);
              }
            }
          }
        }
      }

      // Now, read the file format in and create accordingly
      int line_number = -1, numberofcharts = 0;
      // These hold one chart's keys between headers and are reset on each header that starts a
      // chart.
      string category = null, name = null, filename = null, tooltip = null, line = "", size_or_position_or_other_string = "";
      Size chart_size = new Size(0, 0);
      Point chart_position = new Point(0, 0);
      bool draggable = false, readingfornewcharts = false, sizeable = false;
      string [] splittings = null;
      ControlGroupWrapper newusercharts = null;
      StaticBitmapsArrayWrapper indicator = null;
      
      try
      {
        if(filtered_lines.Count > 0)
        {
          // Sentinel so the final chart in the combined lines is committed like the others.
          filtered_lines.Add("[ENDCHART]");
          
          // When a chart is committed the line number is moved back one line so the same header
          // line is read again and then starts the next chart.
          for(line_number = 0; line_number < filtered_lines.Count; line_number++)
          {
            line = filtered_lines[line_number];

            if(line.StartsWith("["))
            {
              if(line.StartsWith("[Chart]") || line.StartsWith("[ENDCHART]"))
              {
                // Trace for two charts: [Chart] at index 0 starts chart 1; [Chart] at index 5
                // commits chart 1 and sets the index to 4, the loop moves to 5 again, and with
                // readingfornewcharts now false it starts chart 2.
                if(readingfornewcharts == true)
                {
                  readingfornewcharts = false; // Turn off reading for new chart
                  line_number -= 1; // Go back one line so that [Chart] and [ENDCHART] can be re-read
                  
                  // A chart's category is created even if the chart itself is skipped below for a
                  // missing name, file or control group.
                  if(false == categories.ContainsKey(category))
                  {
                    categories[category] = new Dictionary<string, UserChart>();
                    AddNewCategoryToGame(category);
                  }

                  // name and filename start as null, not "", so a chart without a Name= or
                  // Filename= line is skipped here like one with an empty value.
                  if(false == string.IsNullOrEmpty(name) && false == string.IsNullOrEmpty(filename))
                  {
                    if(categories != null)
                    {
                      // A repeated name within a category is ignored after the first; the same
                      // name in another category is kept separately.
                      if(false == categories[category].ContainsKey(name))
                      {
                        if(userchartsforgame != null && userchartsforgame.Controls != null)
                        {
                          foreach(MenuItemWrapper newcg in userchartsforgame.Controls)
                          {
                            // numberofcharts counts headers from 1, so the first chart binds to
                            // uc1, the second to uc2, and a skipped chart still uses up its
                            // number.
                            if( (newcg is ControlGroupWrapper) && (newcg.Name == "uc" + numberofcharts)
                            )
                            {
                              newusercharts = (ControlGroupWrapper)newcg;
                              Trace.WriteLine("ObdaVio: chart " + numberofcharts + " found!");
                              break;
                            }
                          }
                        }
                        
                        if(newusercharts != null)
                        {
                          // Since the picture itself does dictate the default size, we must get the image's size using our own code
                          GetImageSize(ref chart_size, sh5installpath + userchartspath + "\\" + filename); // If dimensions are -1, get actual size from the file. If no picture or something like that, -1 for dimensions retained
                          
                          if(chart_size.Width < 0 || chart_size.Height < 0)
                          {
                            Trace.WriteLine("ObdaVio: failed to get image data from the file " + sh5installpath + "\\" + userchartspath + "\\" + filename);
                            newusercharts = null;
                            // Continuing here just moves on to the re-read header, so this chart
                            // is dropped.
                            continue;
                          }
                          
                          // Both sides are grown by the same amount so the aspect ratio's
                          // difference is kept and the smaller side reaches the minimum. For
                          // example, 40x100 becomes 60x120.
                          if(chart_size.Width < sbma_min_width || chart_size.Height < sbma_min_height)
                          {
                            int small_side = chart_size.Width, sbma_min_small_side = (int)sbma_min_width;
                            
                            if(chart_size.Height < small_side)
                            {
                              small_side = chart_size.Height;
                              sbma_min_small_side = (int)sbma_min_height;
                            }
                            
                            small_side = sbma_min_small_side - small_side;
                            chart_size.Width += small_side;
                            chart_size.Height += small_side;
                          }
                          
                          for(int cgnumber = 0; cgnumber < newusercharts.Controls.Length; ++cgnumber)
                          {
                            if(newusercharts.Controls[cgnumber] is StaticBitmapsArrayWrapper)
                            {
                              indicator = (StaticBitmapsArrayWrapper)newusercharts.Controls[cgnumber];
                              indicator.Resizability = MenuItemWrapper.ResizabilityTypes.NotResizable;
                              indicator.Resize(chart_size.Width, chart_size.Height, false);
                              TDWFileUtils.ChangeMITexture(indicator, sh5installpath + userchartspath + "\\" + filename, sh5installpath + "\\data\\Menu\\Gui\\usercharts\\uc" + numberofcharts + ".dds", true);
                              break;
                            }
                          }
                          
                          newusercharts.Resizability = MenuItemWrapper.ResizabilityTypes.NotResizable;
                          newusercharts.Resize(chart_size.Width, chart_size.Height, false);
                          newusercharts.MinimumSize = new System.Drawing.SizeF(sbma_min_width, sbma_min_height);
                          // All four relative values are zero, so only OffsetX and OffsetY from
                          // Position= place the group.
                          newusercharts.SnapFromAnchor.AnchorRelativeX = 0.0f;
                          newusercharts.SnapFromAnchor.AnchorRelativeY = 0.0f;
                          newusercharts.SnapFromAnchor.DependentRelativeX = 0.0f;
                          newusercharts.SnapFromAnchor.DependentRelativeY = 0.0f;
                          newusercharts.SnapFromAnchor.OffsetX = chart_position.X;
                          newusercharts.SnapFromAnchor.OffsetY = -chart_position.Y; // The Y offset that directX uses is opposite of what you think it should be, and that is why the -chart_Position.Y is required
                          newusercharts.SnapFromAnchor.SetDependentPosition();
                          newusercharts.SnapChildZones();
                          // Sizeable is granted only when a mouse was passed in, because UserChart
                          // registers a wheel handler on it.
                          UserChart newuserchart = new UserChart(category, name, filename, sh5installpath + userchartspath + "\\" + filename, chart_size, chart_position, draggable, tooltip, sizeable && UserChart.mouse != null, ref newusercharts);
                          categories[category][name] = newuserchart;
                          // Charts start hidden and appear only when their checkbox is checked.
                          newusercharts.Visible = false;
                          Trace.WriteLine("ObdaVio: user chart " + newuserchart.Name + " (" + numberofcharts + ") added!");
                        }
                        else if(userchartsforgame != null && userchartsforgame.Controls != null)
                        {
                          Trace.WriteLine("ObdaVio: failed to add user chart " + numberofcharts);
                        }
                      }
                    }
                  }
                  
                  continue;
                }
                
                // Reached on a header when no chart is being read: defaults are reset and a new
                // chart begins.
                category = defaultcategory;
                name = null;
                filename = null;
                tooltip = null;
                chart_size = new Size(0, 0);
                chart_position = new Point(0, 0);
                draggable = false;
                readingfornewcharts = true;
                sizeable = false;
                newusercharts = null;
                indicator = null;
                ++numberofcharts;
                // Example: the 51st header first commits chart 50, then on the re-read increments
                // the count to 51 and breaks, so at most 50 charts are read and later lines are
                // ignored.
                if(numberofcharts <= maxnumberofcharts)
                {
                  continue; // Read in another if there still are
                }
                else
                {
                  break; // Done reading in, otherwise we go back up and read in again
                }
              }
              else
              {
                // Any other bracketed header ends the current section, so keys after it are
                // ignored until the next [Chart].
                category = defaultcategory;
                name = null;
                filename = null;
                tooltip = null;
                chart_size = new Size(0, 0);
                chart_position = new Point(0, 0);
                draggable = false;
                readingfornewcharts = false;
                sizeable = false;
                newusercharts = null;
                indicator = null;
              }
            }
            else
            {
              // Keys are only taken inside a chart section; a repeated key overwrites the earlier
              // value.
              if(readingfornewcharts == true)
              {
                if(line.StartsWith("Category="))
                {
                   // Splitting on '=' keeps only the text between the first and second '=', so a
                   // value containing '=' is cut there; the same holds for every key below.
                   splittings = line.Split('=');
                   if(splittings[1].Trim() != "" && splittings[1].Trim() != null)
                   {
                     category = splittings[1].Trim();
                   }
                   else
                   {
                     category = defaultcategory;
                   }
                }
                else if(line.StartsWith("Name="))
                {
                  splittings = line.Split('=');
                  name = splittings[1].Trim();

                  if(name != "")
                  {
                    continue;
                  }
                }
                else if(line.StartsWith("Filename="))
                {
                  splittings = line.Split('=');
                  filename = splittings[1].Trim();
                  
                  if(filename != "")
                  {
                    if(filename.Contains("."))
                    {
                      if(File.Exists(sh5installpath + "\\" + userchartspath + "\\" + filename) == true)
                      {
                        continue;
                      }
                    }
                  }
                }
                else if(line.StartsWith("Size="))
                {
                  splittings = line.Split('=');
                  size_or_position_or_other_string = splittings[1].Trim();
                  
                  if(size_or_position_or_other_string != "")
                  {
                    splittings = size_or_position_or_other_string.Split(',');

                    if(splittings.Length >= 2)
                    {
                      // Only the first two comma-separated values are used; non-numeric text makes
                      // Convert.ToInt32 throw into the outer catch, which stops all further
                      // parsing while charts committed earlier stay.
                      chart_size = new Size(Convert.ToInt32(splittings[0]), Convert.ToInt32(splittings[1]));
                    }
                  }
                }
                else if(line.StartsWith("Position="))
                {
                  splittings = line.Split('=');
                  size_or_position_or_other_string = splittings[1].Trim();
                  
                  if(size_or_position_or_other_string != "")
                  {
                    splittings = size_or_position_or_other_string.Split(',');

                    if(splittings.Length >= 2)
                    {
                      // Parsed like Size=; X is used as is and Y is negated when the group is
                      // placed.
                      chart_position = new Point(Convert.ToInt32(splittings[0]), Convert.ToInt32(splittings[1]));
                    }
                  }
                }
                else if(line.StartsWith("Draggable="))
                {
                  splittings = line.Split('=');
                  size_or_position_or_other_string = splittings[1].Trim();
                  
                  if(size_or_position_or_other_string != "")
                  {
                    // Only the exact value 1 enables dragging; any other value, such as true,
                    // disables it.
                    draggable = (size_or_position_or_other_string == "1");
                  }
                }                
                else if(line.StartsWith("ToolTip="))
                {
                  splittings = line.Split('=');
                  tooltip = splittings[1].Trim();
                  
                  if(tooltip != "")
                  {
                    continue;
                  }
                }

                else if(line.StartsWith("Sizeable="))
                {
                  splittings = line.Split('=');
                  size_or_position_or_other_string = splittings[1].Trim();
                  
                  if(size_or_position_or_other_string != "")
                  {
                    sizeable = (size_or_position_or_other_string == "1");
                  }
                }                
              }
            }
          }
        }
      }
      catch(Exception exception)
      {
        Trace.WriteLine("Exception while creating user charts. Exception is " + exception.Message);
      }
      
      // Runs even when parsing failed, so Default is selected and whatever charts it has are
      // listed.
      SetCurrentCategory(defaultcategory, true);
    }
    
    /// <summary>
    /// Fills only the negative dimensions of the size from a DDS file's header, leaving it
    /// unchanged when the path is empty or missing, the file is not .dds or cannot be read; the
    /// caller treats a dimension still negative afterwards as failure. Since each chart's size
    /// starts at 0x0, the file is read only when Size= gave a negative value, e.g. Size=-1,200 with
    /// a 512x256 image gives 512x200.
    /// </summary>
    private void GetImageSize(ref Size chartsizepassed, string imagepath)
    {
      const int image_height_offset = 12; // 12th Byte in a DDS image file gives the height
      FileStream fs = null;
      BinaryReader br = null;

      if(imagepath != "" && File.Exists(imagepath) == true)
      {
        if(chartsizepassed.Width < 0 || chartsizepassed.Height < 0)
        {
          try
          {
            FileInfo imageinfo = new FileInfo(imagepath);
            
            if(imageinfo.Extension.ToLower() != ".dds")
            {
              Trace.WriteLine("ObdaVio: cannot retrieve image data from " + imagepath + " as image is not a DDS type image!");
              return;
            }
            
            imageinfo = null;

            try
            {
              fs = File.Open(imagepath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch
            {
              Trace.WriteLine("ObdaVio: failed to open " + imagepath + " for reading image data");
              return;
            }
            
            br = new BinaryReader(fs);
            br.ReadBytes(image_height_offset);
            // The DDS header stores height before width as little-endian 32-bit integers, which is
            // the order BinaryReader reads them here.
            int imageheight = br.ReadInt32();
            int imagewidth = br.ReadInt32();
            fs.Close();
            fs.Dispose();
            fs = null;
            br = null;

            if(chartsizepassed.Width < 0)
            {
              chartsizepassed.Width = imagewidth;
            }
            
            if(chartsizepassed.Height < 0)
            {
              chartsizepassed.Height = imageheight;
            }

            Trace.WriteLine("ObdaVio: chart size's width and/or height set to image size. Chart size is " + chartsizepassed.Width + "x" + chartsizepassed.Height);
          }
          catch(Exception exception)
          {
            // On an exception the stream is closed here so the file is not left open.
            if(fs != null)
            {
              fs.Close();
            }
            
            Trace.WriteLine("Exception while reading image data from " + imagepath + ". Exception is " + exception.Message);
          }
        }
      }
    }
    
    /// <summary>
    /// Clones the template checkbox into the categories listbox as an unchecked entry labelled with
    /// the category, whose text is the key cb_CategoryClicked looks up. Returns false only when the
    /// charts listbox is missing.
    /// </summary>
    private bool AddNewCategoryToGame(string category)
    {
      if(userchartslb == null)
      {
        return false;
      }

      CheckBoxWrapper newcb = (CheckBoxWrapper)cloneable_checkbox.CreateACloneAsAChildOfAndBringToFront(usercategorieslb);
      newcb.DrawBorder = false;
      newcb.Enabled = true;
      newcb.Focusable_Type = FocusMenuItemWrapper.Focusable_Types.Focusable;
      newcb.SetCheck(false, false);
      newcb.LimitRenderToBoundingRectangle = true;
      // Lets the entry grow to twice its cloned width but not taller; it is then resized to its
      // current size with resizing off.
      newcb.MaximumSize = new System.Drawing.SizeF(newcb.Size.Width*2, newcb.Size.Height);
      newcb.MinimumSize = new System.Drawing.SizeF(newcb.Size.Width, newcb.Size.Height);
      newcb.MouseCursorToDisplayWhenFocused = CheckBoxWrapper.MouseCursors.Link;
      newcb.Resizability = CheckBoxWrapper.ResizabilityTypes.NotResizable;
      newcb.Resize(newcb.Size.Width, newcb.Size.Height, false);
      newcb.TooltipOnMouseOver = CheckBoxWrapper.TooltipOnMouseOverTypes.IndependantTooltip;
      newcb.Visible = true;
      newcb.Text = category;
      newcb.Tooltip = null;
      newcb.Clicked += new INativeClassWrapper.ParametrizedEventDelegate(cb_CategoryClicked);
      usercategorieslb.AddAndWrapMenuItem(newcb);
      // Scrolls the list back to the first entry after each addition.
      usercategorieslb.EnsureVisibleItem(0);
      Trace.WriteLine("ObdaVio: category " + category + " added to categories listbox");
      return true;
    }
    
    /// <summary>
    /// Same cloning as AddNewCategoryToGame but into the charts listbox, with the chart's tooltip
    /// and a hover handler; cb_CategoryClicked calls it for each non-null chart whenever a category
    /// is checked. The ref parameter is only read.
    /// </summary>
    private bool AddNewChartToGame(ref UserChart userchartpassed, bool updatechecked)
    {
      if(userchartslb == null)
      {
        return false;
      }

      CheckBoxWrapper newcb = (CheckBoxWrapper)cloneable_checkbox.CreateACloneAsAChildOfAndBringToFront(userchartslb);
      newcb.DrawBorder = false;
      newcb.Enabled = true;
      newcb.Focusable_Type = FocusMenuItemWrapper.Focusable_Types.Focusable;
      newcb.SetCheck(false, false);
      newcb.LimitRenderToBoundingRectangle = true;
      newcb.MaximumSize = new System.Drawing.SizeF(newcb.Size.Width*2, newcb.Size.Height);
      newcb.MinimumSize = new System.Drawing.SizeF(newcb.Size.Width, newcb.Size.Height);
      newcb.MouseCursorToDisplayWhenFocused = CheckBoxWrapper.MouseCursors.Link;
      newcb.Resizability = CheckBoxWrapper.ResizabilityTypes.NotResizable;
      newcb.Resize(newcb.Size.Width, newcb.Size.Height, false);
      newcb.TooltipOnMouseOver = CheckBoxWrapper.TooltipOnMouseOverTypes.IndependantTooltip;
      newcb.Visible = true;
      newcb.Text = userchartpassed.Name;
      newcb.Tooltip = userchartpassed.Tooltip;
      newcb.Clicked += new INativeClassWrapper.ParametrizedEventDelegate(cb_Clicked);
      userchartslb.AddAndWrapMenuItem(newcb);
      newcb.MouseIn += new INativeClassWrapper.ParametrizedEventDelegate(cb_MouseIn);
      userchartslb.EnsureVisibleItem(0);
      Trace.WriteLine("ObdaVio: chart " + userchartpassed.Name + " added to charts listbox");
      
      // Restores the checkbox from the state stored on the chart, so a chart shown earlier appears
      // checked again after its category is reselected; true is the same fire flag
      // SetCurrentCategory passes.
      if(updatechecked)
      {
        newcb.SetCheck(userchartpassed.IsChecked, true);
      }
      
      return true;
    }
    
    /// <summary>
    /// Returns the text of the first checked category entry, or null when none is checked or the
    /// listbox is empty.
    /// </summary>
    private string GetCurrentCategory()
    {
      if(usercategorieslb == null || usercategorieslb.NumberOfItems == 0)
      {
        return null;
      }
      
      CheckBoxWrapper cb = null;
      
      foreach(MenuItemWrapper control in usercategorieslb.Controls)
      {
        if(control is CheckBoxWrapper)
        {
          cb = (CheckBoxWrapper)control;

          if(cb.IsChecked == true)
          {
            return cb.Text;
          }
        }
      }
      
      return null;
    }
    
    /// <summary>
    /// Gives radio-button behaviour: each checked entry other than category is unchecked with its
    /// event fired, and the entry named category is checked with fireevent deciding whether its
    /// event fires. A null or unknown name leaves all entries unchecked.
    /// </summary>
    private void SetCurrentCategory(string category, bool fireevent)
    {
      if(usercategorieslb == null || usercategorieslb.NumberOfItems == 0)
      {
        return;
      }

      CheckBoxWrapper cb = null;
      
      foreach(MenuItemWrapper control in usercategorieslb.Controls)
      {
        if(control is CheckBoxWrapper)
        {
          cb = (CheckBoxWrapper)control;

          if(cb.IsChecked == true)
          {
            if(cb.Text == category)
            {
              cb.SetCheck(true, fireevent); // Only if it is already chosen, then fire event to display items for it
            }
            else
            {
              cb.SetCheck(false, true); // Always fire event, as the category is now changed so the items need to go away
            }
          }
          else
          {
            if(cb.Text == category)
            {
              cb.SetCheck(true, fireevent); // The one that is wanted, fire event
            }
          }
        }
      }
    }

    /// <summary>
    /// When the clicked category is now checked, the other categories are unchecked and the charts
    /// listbox is rebuilt from this category's charts with their stored checked state; when it is
    /// now unchecked, the chart entries are unhooked and queued for deletion. Chart images already
    /// showing are not hidden here.
    /// </summary>
    private void cb_CategoryClicked(INativeClassWrapper parameter)
    {
      if(categories == null || categories.Count == 0)
      {
        return;
      }
      
      CheckBoxWrapper cb = (CheckBoxWrapper)parameter;
      string name = cb.Text;
      bool ischecked = cb.IsChecked;

      Trace.WriteLine("ObdaVio: category clicked: Name=" + name);
      
      if(ischecked == true)
      {
        SetCurrentCategory(name, false); // So that the clicked item indicator moves to this item
      }
      else
      {
        // After an uncheck no entry is normally still checked, so this passes null and just
        // unchecks any stray checked entry.
        SetCurrentCategory(GetCurrentCategory(), false);
      }
      
      if(false == categories.ContainsKey(name))
      {
        Trace.WriteLine("ObdaVio: category " + name + " not found for Clicked!");
        return;
      }
      
      if(ischecked == true)
      {
        // Cleared first so entries from the previously selected category do not remain.
        userchartslb.ClearAllContents();
        UserChart userchart = null;
        
        foreach(string chartname in categories[name].Keys)
        {
          userchart = categories[name][chartname];
          
          if(userchart != null)
          {
            AddNewChartToGame(ref userchart, true);
          }
        }
      }
      else
      {
        CheckBoxWrapper storedcb = null;
        
        foreach(MenuItemWrapper control in userchartslb.Controls)
        {
          if(control is CheckBoxWrapper)
          {
            storedcb = (CheckBoxWrapper)control;
      
            // Removing a newly made delegate works because delegates compare by target and method,
            // so this unhooks the handlers added in AddNewChartToGame.
            storedcb.Clicked -= new INativeClassWrapper.ParametrizedEventDelegate(cb_Clicked);
            storedcb.MouseIn -= new INativeClassWrapper.ParametrizedEventDelegate(cb_MouseIn);
            // Deletion is deferred to the end of the frame, so the entries can still be enumerated
            // in Controls while this loop runs.
            menu.DeleteItemOnEndOfFrame(control);
          }
        }
      }
      
      // Catches the case where no category ended up selected after the steps above.
      if(GetCurrentCategory() == null)
      {
        userchartslb.ClearAllContents(); // Just to be safe
      }
    }

    /// <summary>
    /// Sets one chart's image to match its checkbox and records the state on the chart so it
    /// survives a rebuild of the list. The chart is found by the current category and the checkbox
    /// text, so names must be unique within a category.
    /// </summary>
    private void cb_Clicked(INativeClassWrapper parameter)
    {
      CheckBoxWrapper cb = (CheckBoxWrapper)parameter;
      string name = cb.Text;
      string currentcategory = GetCurrentCategory();
      
      if(currentcategory == null || currentcategory == "" || categories == null || categories[currentcategory] == null || categories[currentcategory].Count == 0)
      {
        return;
      }

      Trace.WriteLine("ObdaVio: chart clicked: Name=" + name);

      if(false == categories[currentcategory].ContainsKey(name))
      {
        Trace.WriteLine("ObdaVio: category " + currentcategory + " chart " + name + " not found for user charts for Clicked!");
        return;
      }
      
      UserChart userchart = categories[currentcategory][name];
      
      if(userchart == null)
      {
        Trace.WriteLine("ObdaVio: category " + currentcategory + " chart " + name + "'s not found for Clicked!");
        return;
      }
      
      userchart.IsChecked = cb.IsChecked;
      userchart.SetSBMAVisibility(cb.IsChecked);
      Trace.WriteLine("ObdaVio: category " + currentcategory + " chart " + name + "'s visibility changed");
    }
    
    /// <summary>
    /// On hover over a checked entry whose image is showing, raises the image and its move handle
    /// above other charts.
    /// </summary>
    private void cb_MouseIn(INativeClassWrapper parameter)
    {
      CheckBoxWrapper cb = (CheckBoxWrapper)parameter;
      string name = cb.Text;
      string currentcategory = GetCurrentCategory();

      if(currentcategory == null || currentcategory == "" || categories == null || categories[currentcategory] == null || categories[currentcategory].Count == 0)
      {
        return;
      }
      
      Trace.WriteLine("ObdaVio: chart mousein: Name=" + name);

      if(false == categories[currentcategory].ContainsKey(name))
      {
        Trace.WriteLine("ObdaVio: category " + currentcategory + " chart " + name + " not found in user charts for MouseIn!");
        return;
      }
      
      UserChart userchart = categories[currentcategory][name];
      
      if(userchart == null)
      {
        Trace.WriteLine("ObdaVio: category " + currentcategory + " chart " + name + "'s not found for MouseIn!");
        return;
      }
      
      if(userchart.SBMA.Visible == true && cb.IsChecked == true)
      {
        userchart.BringToFront();
      }
    }    
    
    /// <summary>
    /// Shows or hides the whole feature; each image is shown only if it is also checked, so hiding
    /// and then showing again restores the user's choices.
    /// </summary>
    public void ShowCharts(bool visible)
    {
      userchartscg.Visible = visible;
      userchartsforgame.Visible = visible;
      
      if(categories == null || categories.Count == 0)
      {
        return;
      }
      
      foreach(string key in categories.Keys)
      {
        if(categories[key] != null)
        {
          foreach(string innerkey in categories[key].Keys)
          {
            if(categories[key][innerkey] != null)
            {
              categories[key][innerkey].SBMA.Visible = (visible && categories[key][innerkey].IsChecked);
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Destroys each chart, then drops all references; because menu and UserChart.mouse are static,
    /// this clears them for any other instance too.
    /// </summary>
    public void Destroy()
    {
      sh5installpath = "";

      if(categories != null)
      {
        foreach(string key in categories.Keys)
        {
          if(categories[key] != null)
          {
            foreach(string innerkey in categories[key].Keys)
            {
              // Each chart removes its own event handlers and wheel registration before its map is
              // cleared.
              categories[key][innerkey].Destroy();
            }
            
            categories[key].Clear();
          }
        }
        
        categories.Clear();
        categories = null;
      }
      
      userchartscg = null;
      usercharts_chartscg = null;
      userchartslb = null;
      userchartsforgame = null;
      usercategorieslb = null;
      usercharts_categoriescg = null;
      pdh = null;
      pdh_cloneable = null;
      cloneable_checkbox = null;
      UserChart.mouse = null;
      game = null;
      menu = null;
    }
    
    /// <summary>
    /// Holds one chart's parsed settings and the control group that displays it, and adds the move
    /// handle, size handles and mouse-wheel resizing it was declared with. ObdaVio owns the
    /// instances through its categories map.
    /// </summary>
    private class UserChart
    {
      /// <summary>
      /// Set by ObdaVio's constructor and cleared by its Destroy; shared by all charts.
      /// </summary>
      internal static TDWMouse mouse;
      private string category;
      private string name;
      private string filename;
      private string filepath;
      private System.Drawing.Size size;
      private System.Drawing.Point position;
      private bool draggable;
      private string tooltip;
      private bool sizeable;
      /// <summary>
      /// Kept apart from sizeable so Destroy knows whether the handlers and wheel registration were
      /// added.
      /// </summary>
      private bool declaredsizeable;
      private ControlGroupWrapper sbma;
      private MenuItemHandleWrapper sbma_handle;
      private bool ischecked;
      
      /// <summary>
      /// Holds the delegate registered with the mouse, so one instance is used for the chart's
      /// whole lifetime.
      /// </summary>
      private TDWMouse.MouseWheelEvent mousewheelscroll;
      /// <summary>
      /// True while the pointer is inside the chart; wheel events are ignored otherwise.
      /// </summary>
      private bool hasfocus;
      
      internal string Category
      {
        get
        {
          return category;
        }
      }
      
      internal string Name
      {
        get
        {
          return name;
        }
      }
      
      internal string Filename
      {
        get
        {
          return filename;
        }
      }
      
      internal string Filepath
      {
        get
        {
          return filepath;
        }
      }
      
      internal Size ChartSize
      {
        get
        {
          return size;
        }
      }
      
      internal Point Position
      {
        get
        {
          return position;
        }
      }
      
      internal bool Draggable
      {
        get
        {
          return draggable;
        }
      }
      
      internal string Tooltip
      {
        get
        {
          return tooltip;
        }
      }
      
      internal bool Sizeable
      {
        get
        {
          return sizeable;
        }
      }
      
      internal ControlGroupWrapper SBMA
      {
        get
        {
          return sbma;
        }
      }
      
      /// <summary>
      /// cb_Clicked writes the checkbox state here so it can be restored when the chart list is
      /// rebuilt.
      /// </summary>
      internal bool IsChecked
      {
        get
        {
          return ischecked;
        }
        
        set
        {
          ischecked = value;
        }
      }
      
      /// <summary>
      /// Dragging is set up before sizing because MakeSizeable also turns off resizing of the move
      /// handle when one exists.
      /// </summary>
      internal UserChart(string categorypassed, string namepassed, string filenamepassed, string filepathpassed, System.Drawing.Size sizepassed, System.Drawing.Point positionpassed, bool draggablepassed, string tooltippassed, bool sizeablepassed, ref ControlGroupWrapper sbmapassed)
      {
        category = categorypassed;
        name = namepassed;
        filename = filenamepassed;
        filepath = filepathpassed;
        size = sizepassed;
        position = positionpassed;
        draggable = draggablepassed;
        tooltip = tooltippassed;
        sizeable = sizeablepassed;
        declaredsizeable = sizeablepassed;
        sbma = sbmapassed;
        sbma_handle = null;
        // Must be assigned before MakeSizeable registers it with the mouse.
        mousewheelscroll = MouseWheelEvent;
        
        if(draggable == true)
        {
          MakeDraggable();
        }
        
        if(sizeable == true)
        {
          MakeSizeable();
        }
      }
      
      /// <summary>
      /// Adds a move handle inset so the corner and side size handles stay free: it is 35 pixels
      /// smaller than the chart on each axis and offset 17.5 right and down, so a 60x60 chart gets
      /// a 25x25 handle. Nothing is added when the group already has handles.
      /// </summary>
      private void MakeDraggable()
      {
        if(sbma != null && sbma.Handles.Length == 0)
        {
          sbma_handle = sbma.AddMoveFixedSizeHandle();
          sbma_handle.SetSnapParent(sbma, MenuItemWrapper.LocationPresets.TopLeft);

          SizeF new_size = new SizeF(sbma.Size.Width-(handle_size*3+handle_size/2), sbma.Size.Height-(handle_size*3+handle_size/2)); // To make room for the corner and size handles sbma handles
          sbma_handle.Resizability = MenuItemWrapper.ResizabilityTypes.NotResizable;
          sbma_handle.MinimumSize = new SizeF(sbma_handle_min_width, sbma_handle_min_height);
          sbma_handle.Resize(new_size.Width, new_size.Height, false);
          sbma_handle.SnapFromAnchor.OffsetX = (handle_size*3+handle_size/2)/2f;
          sbma_handle.SnapFromAnchor.OffsetY = -(handle_size*3+handle_size/2)/2f;
          sbma_handle.SnapFromAnchor.SetDependentPosition();
          sbma_handle.SnapChildZones();
        }
      }
      
      /// <summary>
      /// Registers resize, hover and wheel handlers and adds corner and side size handles of
      /// handle_size thickness. The mouse is not checked here; ObdaVio passes sizeable as true only
      /// when it has one.
      /// </summary>
      private void MakeSizeable()
      {
        if(sbma != null)
        {
          sbma.Resizability = MenuItemWrapper.ResizabilityTypes.NotResizable;
          
          if(sbma_handle != null)
          {
            sbma_handle.Resizability = MenuItemWrapper.ResizabilityTypes.NotResizable;
          }
          
          sbma.Resized += new INativeClassWrapper.ParametrizedEventDelegate(sbma_Resized);
          sbma.MouseIn += new INativeClassWrapper.ParametrizedEventDelegate(sbma_MouseIn);
          sbma.MouseOut += new INativeClassWrapper.ParametrizedEventDelegate(sbma_MouseOut);
          // The registration key is built from the chart name, and Destroy clears it by the same
          // key.
          mouse.SetMouseWheelEvent(mousewheelscroll, false, name + "_mousewheelscroll");
          sbma.AddCornerSizeHandles(true, true, true, true, handle_size);
          sbma.AddSizeHandles(true, true, true, true, handle_size);
          Trace.WriteLine("User chart " + name + " is now sizeable");
        }
      }
      
      internal void sbma_MouseOut(INativeClassWrapper parameter)
      {
        hasfocus = false;
      }
      
      internal void sbma_MouseIn(INativeClassWrapper parameter)
      {
        // Focus is taken only while a group exists, so a chart without one does not react to the
        // wheel.
        hasfocus = (sbma != null);
      }
      
      /// <summary>
      /// Keeps the move handle 35 pixels smaller than the chart after a resize, except while the
      /// move handle itself is being dragged. Example: a 100x80 chart gives a 65x45 handle; a
      /// non-positive result falls back to the handle's minimum size.
      /// </summary>
      internal void sbma_Resized(INativeClassWrapper parameter)
      {
        if(draggable == true && sbma != null && sbma_handle != null && sbma.HandleBeingDragged != sbma_handle)
        {
          SizeF new_size = new SizeF(sbma.Width-(handle_size*3+handle_size/2), sbma.Height-(handle_size*3+handle_size/2));

          if(new_size.Width <= 0)
          {
            new_size.Width = sbma_handle.MinimumSize.Width;
          }
          
          if(new_size.Height <= 0)
          {
            new_size.Height = sbma_handle.MinimumSize.Height;
          }
          
          sbma_handle.Resizability = MenuItemWrapper.ResizabilityTypes.NotResizable;
          sbma_handle.Resize(new_size.Width, new_size.Height, false);
        }
      }

      /// <summary>
      /// Each wheel step grows or shrinks the chart by one pixel on both axes, e.g. 100x80 to 99x79
      /// on a decrease, and the move handle follows by the same step. A non-positive result is
      /// replaced by the minimum size.
      /// </summary>
      internal void MouseWheelEvent(bool increase)
      {
        if(hasfocus == false)
        {
          return;
        }
        
        float delta = -1f;
        
        if(increase == true)
        {
          delta = 1f;
        }

        SizeF new_size = new SizeF(sbma.Width+delta, sbma.Height+delta);

        if(new_size.Width <= 0)
        {
          new_size.Width = sbma.MinimumSize.Width;
        }
        
        if(new_size.Height <= 0)
        {
          new_size.Height = sbma.MinimumSize.Height;
        }

        // The group is only resized for a sizeable chart, and only when both new dimensions stay
        // positive.
        if(sizeable == true && sbma != null && sbma.Width+delta > 0 && sbma.Height+delta > 0)
        {
          sbma.Resize(new_size.Width, new_size.Height, true);
        }
        
        if(draggable == true && sbma_handle != null)
        {
          new_size = new SizeF(sbma_handle.Width+delta, sbma_handle.Height+delta);

          if(new_size.Width <= 0)
          {
            new_size.Width = sbma_handle.MinimumSize.Width;
          }
          
          if(new_size.Height <= 0)
          {
            new_size.Height = sbma_handle.MinimumSize.Height;
          }
          
          sbma_handle.Resizability = MenuItemWrapper.ResizabilityTypes.NotResizable;
          sbma_handle.Resize(new_size.Width, new_size.Height, false);
        }
      }
      
      /// <summary>
      /// Showing raises the chart above others; hiding also unloads its textures.
      /// </summary>
      internal void SetSBMAVisibility(bool visible)
      {
        if(sbma != null)
        {
          sbma.Visible = visible;
          
          if(sbma.Visible == true)
          {
            BringToFront();
          }
          else
          {
            sbma.UnloadTextures();
          }
        }
      }
      
      /// <summary>
      /// The handle is raised after the group so it stays above the chart and can still be grabbed.
      /// </summary>
      internal void BringToFront()
      {
        if(sbma != null)
        {
          sbma.BringToFrontZOrder();
        }
        
        if(sbma_handle != null)
        {
          sbma_handle.BringToFrontZOrder();
        }
      }
      
      /// <summary>
      /// Unhooks the handlers and wheel registration only when the chart was declared sizeable,
      /// then releases the group reference without destroying the control itself.
      /// </summary>
      internal void Destroy()
      {
        hasfocus = false;
        sbma_handle = null;

        if(sbma != null)
        {
          if(declaredsizeable == true)
          {
            sbma.MouseIn -= new INativeClassWrapper.ParametrizedEventDelegate(sbma_MouseIn);
            sbma.MouseOut -= new INativeClassWrapper.ParametrizedEventDelegate(sbma_MouseOut);
            sbma.Resized -= new INativeClassWrapper.ParametrizedEventDelegate(sbma_Resized);
            
            if(mouse != null)
            {
              mouse.ClearMouseWheelEvent(name + "_mousewheelscroll");
              Trace.WriteLine("User chart " + name + " is no longer sizeable");
            }
            
            mousewheelscroll = null;
          }
          
          sbma = null;
        }
      }
    }
  }
}

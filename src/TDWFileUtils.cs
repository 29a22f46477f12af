using System;
using System.Diagnostics;
using System.IO;

using ScriptManagerWrappers;

namespace ObleZa
{
  public static class TDWFileUtils
  {
    /// <summary>
    /// Copies sourcefile over the texture file that the menu item shows and makes the item drop
    /// its loaded texture, so the game loads the new one. Returns false when the copy fails.
    /// </summary>
    public static bool ChangeMITexture(MenuItemWrapper itempassed, string sourcefilepassed, string texturefilepassed, bool overwritepassed)
    {
      try
      {
        File.Copy(sourcefilepassed, texturefilepassed, overwritepassed);
      }
      catch(Exception exception)
      {
        Trace.WriteLine("TDWFileUtils: failed to copy " + sourcefilepassed + " to " + texturefilepassed + ". Exception is " + exception.Message);
        return false;
      }
      
      itempassed.UnloadTextures();
      return true;
    }
  }
}

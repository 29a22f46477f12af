using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

namespace ObleZa
{
  /// <summary>
  /// Hands the game's mouse wheel on to handlers registered under a key.
  /// </summary>
  public class TDWMouse
  {
    public delegate void MouseWheelEvent(bool increase);
    
    private Dictionary<string, MouseWheelEvent> mousewheelevents = new Dictionary<string, MouseWheelEvent>();
    
    /// <summary>
    /// Registers the handler under the key, replacing one already there. With clearothers true every
    /// other handler is removed first.
    /// </summary>
    public void SetMouseWheelEvent(MouseWheelEvent mousewheeleventpassed, bool clearotherspassed, string keypassed)
    {
      if(clearotherspassed)
      {
        mousewheelevents.Clear();
      }
      
      mousewheelevents[keypassed] = mousewheeleventpassed;
      Trace.WriteLine("TDWMouse: mouse wheel event " + keypassed + " set");
    }
    
    public void ClearMouseWheelEvent(string keypassed)
    {
      if(mousewheelevents.Remove(keypassed))
      {
        Trace.WriteLine("TDWMouse: mouse wheel event " + keypassed + " cleared");
      }
    }
    
    /// <summary>
    /// The game calls this once for each wheel notch; increase is true when the wheel turns up.
    /// </summary>
    public void MouseWheelTurned(bool increase)
    {
      // A copy, so that a handler may set or clear events while they are called.
      foreach(MouseWheelEvent mousewheelevent in mousewheelevents.Values.ToList())
      {
        mousewheelevent(increase);
      }
    }
  }
}

// Stand-in for the licence server's interop library QuavaNex.VisualStudio.CATWSInterop, which
// cannot be had here. It holds only the members the package calls; nothing here raises the
// command events.
using System;

namespace QuavaNex.VisualStudio.CATWSInterop
{
  /// <summary>
  /// The one source of the workshop's command events.
  /// </summary>
  public class CatEventManager
  {
    private static CatEventManager _instance = new CatEventManager();

    public static CatEventManager Instance()
    {
      return _instance;
    }

    public event EventHandler<CatEventArgs> CmdRequested;
    public event EventHandler<CatAfterEventArgs> CmdExecuted;
  }

  /// <summary>
  /// A command is requested.
  /// </summary>
  public class CatEventArgs : EventArgs
  {
  }

  /// <summary>
  /// A command has run.
  /// </summary>
  public class CatAfterEventArgs : CatEventArgs
  {
  }
}

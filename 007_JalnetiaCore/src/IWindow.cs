using System;

namespace Jalnetia.Core
{
  /// <summary>
  /// A window that the native renderer draws into.
  /// </summary>
  public interface IWindow
  {
    /// <summary>
    /// Creates the native render window.
    /// </summary>
    void InitializeWindows();

    /// <summary>
    /// The native renderer's id of the window; 0 until InitializeWindows has run.
    /// </summary>
    [CLSCompliant(false)]
    uint WindowID { get; }

    int Width { get; }

    int Height { get; }
  }
}

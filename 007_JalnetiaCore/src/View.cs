using System;
using System.Diagnostics.CodeAnalysis;
using Jalnetia;
using Jalnetia.Core;
using Jalnetia.Core.Rendering;

namespace Jalnetia.Core
{
  /// <summary>
  /// Platform layer for windows in Jalnetia.
  /// 
  /// Allows setting the width/height to a new resolution.
  /// Allows setting window in fullscreen.
  /// In Window mode, set the width and height, that's it!
  /// In Fullscreen mode, the width and height are taken
  /// from the fullsize rectangle of the render service.
  /// </summary>
  public class View : MarshalByRefObject, ISurface, IWindow
  {
    #region constructors

    #endregion constructors

    #region event_handling

    /// <summary>
    /// SizeChanged event executes when window size has changed;
    /// in window/fullscreen-mode or on add/remove to stage.
    /// Don't use SizeChanged for updating a changing aspect ratio.
    /// FullsizeChanged is more sufficient for such.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification="Method name describes action better.")]
    public event System.EventHandler<WindowSizeChangedEventArgs> WindowSizeChanged
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        OnSizeChanged += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        OnSizeChanged -= value;
      }
    }

    /// <summary>
    /// FullsizeChanged event executes when the window goes into/outof full screen mode
    /// <deprecated version="2009-08-31">Use Window.SizeChanged event instead.</deprecated>      
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification="Method name describes action better.")]
    public event System.EventHandler<WindowFullsizeChangedEventArgs> WindowFullsizeChanged
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        OnFullsizeChanged += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        OnFullsizeChanged -= value;
      }
    }

    #region event_invocation

    public void OnResized(int aWidth, int aHeight)
    {
      if (OnSizeChanged != null)
      {
        OnSizeChanged(this, new WindowSizeChangedEventArgs(aWidth, aHeight));
      }
    }

    internal void OnFullsize(bool fullsize)
    {
      if (OnFullsizeChanged != null)
      {
        OnFullsizeChanged(this, new WindowFullsizeChangedEventArgs(fullsize));
      }
    }
    #endregion event_invocation

    #endregion event_handling

    #region public_properties

    public int Height
    {
      get
      {
        // Reads m_fullsize without taking m_lock, so a concurrent switch can return either mode's
        // height.
        if (m_fullsize)
        {
          return m_fullsizeModeWindowHeight;
        }
        else
        {
          return m_windowModeWindowHeight;
        }
      }
      set
      {
        if (value < 0)
        {
          throw new ArgumentOutOfRangeException("value");
        }

        if (m_fullsize)
        {
          throw new InvalidOperationException("Can't set size when in fullsize mode.");
        }

        int oldWidth;
        int newHeight;

        lock (m_lock)
        {
          oldWidth = m_windowModeWindowWidth;
          // Only the windowed height changes; the event carries the current windowed width so
          // listeners receive a complete size.
          newHeight = m_windowModeWindowHeight = value;
        }

        // Raised after the lock is released, so handlers can read or set the size without
        // deadlocking on m_lock.
        OnResized(oldWidth, newHeight);
      }
    }

    public int Width
    {
      get
      {
        if (m_fullsize)
        {
          return m_fullsizeModeWindowWidth;
        }
        else
        {
          return m_windowModeWindowWidth;
        }
      }
      set
      {
        if (value < 0)
        {
          throw new ArgumentOutOfRangeException("value");
        }

        if (m_fullsize)
        {
          throw new InvalidOperationException("Can't set size when in fullsize mode.");
        }

        int newWidth;
        int oldHeight;

        lock (m_lock)
        {
          newWidth = m_windowModeWindowWidth = value;
          oldHeight = m_windowModeWindowHeight;
        }

        OnResized(newWidth, oldHeight);
      }
    }

    [CLSCompliant(false)]
    public uint WindowID
    {
      get { return renderWindowID; }
    }
    #endregion public_properties

    #region public_functions

    /// <summary>
    /// Sets width and height of the window in a single function.
    /// Note. Throws exception if called while in fullsize mode.
    /// </summary>
    /// <param name="width">Width of window in pixels</param>
    /// <param name="height">Height of window in pixels</param>
    public void SetSize(int width, int height)
    {
      if (width < 0)
      {
        throw new ArgumentOutOfRangeException("width");
      }

      if (height < 0)
      {
        throw new ArgumentOutOfRangeException("height");
      }

      // Both arguments are checked before the mode, so a negative size in fullsize mode reports
      // ArgumentOutOfRangeException.
      if (m_fullsize)
      {
        throw new InvalidOperationException("Can't set size when in fullsize mode.");
      }

      lock (m_lock)
      {
        m_windowModeWindowWidth = width;
        m_windowModeWindowHeight = height;
      }

      OnResized(width, height);
    }

    /// <summary>
    /// Sets saved window width and height without triggering
    /// resize callbacks if in fullscreen mode.
    /// </summary>
    /// <param name="width">Width of window in pixels</param>
    /// <param name="height">Height of window in pixels</param>
    public void SetWindowModeSize(int width, int height)
    {
      // Unlike SetSize this does not check for negative sizes and is allowed in fullsize mode,
      // where it only stores the size for later.
      bool fullSize;

      lock (m_lock)
      {
        m_windowModeWindowWidth = width;
        m_windowModeWindowHeight = height;
        // The mode is read inside the lock so the stored size and the decision to raise the event
        // come from one consistent moment.
        fullSize = m_fullsize;
      }

      if (fullSize == false)
      {
        // Width and Height are read again after the lock, so a concurrent change could be reported
        // instead of the values just stored.
        OnResized(Width, Height);
      }
    }

    /// <summary>
    /// Toggles window between fullscreen and windowed-mode.
    /// </summary>
    public bool Fullsize
    {
      get
      {
        return m_fullsize;
      }
      set
      {
        // Setting the current mode again is a no-op and raises no event.
        if (value == m_fullsize)
        {
          return;
        }

        if (value)
        {
          // If Rendering Service is available, use that.
          RenderService rs = RenderService.Instance;

          int width = m_fullsizeModeWindowWidth;
          int height = m_fullsizeModeWindowHeight;
          // Without a render service the last fullsize size is reused, which is 0 by 0 on the
          // first switch.
          if (rs != null)
          {
            int left;
            int right;
            int top;
            int bottom;
            rs.GetFullsizeRect(out left, out right, out top, out bottom);
            // Derived from the native rectangle: left 0, right 1920, top 0, bottom 1080 gives a
            // fullsize of 1920 by 1080.
            width = right - left;
            height = bottom - top;
          }

          lock (m_lock)
          {
            m_fullsize = true;
            m_fullsizeModeWindowWidth = width;
            m_fullsizeModeWindowHeight = height;
          }

          // Only WindowSizeChanged is raised; neither branch calls OnFullsize.
          OnResized(width, height);
        }
        else
        {
          int width;
          int height;
          lock (m_lock)
          {
            m_fullsize = false;
            // Windowed size survives fullsize mode unchanged, so leaving fullsize restores it.
            width = m_windowModeWindowWidth;
            height = m_windowModeWindowHeight;
          }

          OnResized(width, height);
        }
      }
    }
    #endregion public_functions

    #region non_public_properties
    #endregion non_public_properties
    #region non_public_functions
    #endregion non_public_functions

    #region non_public_data
    /// <summary>
    /// Guards the size fields and m_fullsize; the event handlers are invoked outside the lock.
    /// </summary>
    object m_lock = new object();
    bool m_fullsize = false;
    /// <summary>
    /// Windowed size used until it is set; the fullsize size is 0 by 0 until Fullsize is first
    /// turned on.
    /// </summary>
    int m_windowModeWindowWidth = 320;
    int m_windowModeWindowHeight = 200;
    int m_fullsizeModeWindowWidth = 0;
    int m_fullsizeModeWindowHeight = 0;

    private System.EventHandler<WindowSizeChangedEventArgs> OnSizeChanged;
    private System.EventHandler<WindowFullsizeChangedEventArgs> OnFullsizeChanged;

    #endregion non_public_data

    public View(WindowManagerService windowManagerService)
    {
      this.windowManagerService = windowManagerService;
    }

    public void InitializeWindows()
    {
      WindowManagerService m = WindowManagerService.Instance;
      // A zero host handle is passed to CreateWindow anyway; only a console warning is written.
      if (m.HostWindowHandle == IntPtr.Zero)
      {
        System.Console.WriteLine("Warning: Initializing with zero hostwindow");
      }
      // Until this runs WindowID is 0, and Update passes that id to the native renderer.
      this.renderWindowID = RenderService.Instance.NativeRenderer.CreateWindow(m.HostWindowHandle);
    }

    private WindowManagerService windowManagerService = null;
    private uint renderWindowID;

  } //class View
} //namespace Jalnetia.Core

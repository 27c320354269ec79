using System;
using Jalnetia;
using Jalnetia.Core;

namespace Jalnetia.Core
{
  /// <summary>
  /// Middle layer for View.
  /// 
  /// Basically this is a place-holder for properties still to
  /// be moved to the native layer.
  /// 
  /// SDK users should use this class.
  /// </summary>
  public class Window : IWindow
  {
    #region constructors

    #endregion constructors

    #region event_handling

    /// <summary>
    /// SizeChanged event executes when window size has changed;
    /// it's fired on any change, fullscreen / windowed etc.
    /// Don't use SizeChanged for updating the changing aspect ratio.
    /// FullsizeChanged is more sufficient for such.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification="Method name describes action better.")]
    public event System.EventHandler<WindowSizeChangedEventArgs> WindowSizeChanged
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        // The handlers are stored, but no member of this class ever invokes them.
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
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification="Method name describes action better.")]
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
    #endregion event_handling

    #region public_functions

    /// <summary>
    /// SetSize and every property getter and setter below throw NotImplementedException; only
    /// subscribing to the events works.
    /// </summary>
    public void InitializeWindows()
    {
      throw new NotImplementedException("The method or operation is not implemented.");
    }

    public void SetSize(int width, int height)
    {
      throw new NotImplementedException("The method or operation is not implemented.");
    }
    #endregion public_functions

    #region public_properties

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1061:DoNotHideBaseClassMethods")]
    [CLSCompliant(false)]
    public uint WindowID
    {
      get
      {
        throw new NotImplementedException("The method or operation is not implemented.");
      }
    }

    public int Height
    {
      get
      {
        throw new NotImplementedException("The method or operation is not implemented.");
      }
      set
      {
        throw new NotImplementedException("The method or operation is not implemented.");
      }
    }

    public int Width
    {
      get
      {
        throw new NotImplementedException("The method or operation is not implemented.");
      }
      set
      {
        throw new NotImplementedException("The method or operation is not implemented.");
      }
    }

    #endregion public_properties

    /// <summary>
    /// These fields are only added to and removed from here, and nothing in this class raises them.
    /// </summary>
    private System.EventHandler<WindowSizeChangedEventArgs> OnSizeChanged;
    private System.EventHandler<WindowFullsizeChangedEventArgs> OnFullsizeChanged;
  }
}

/*
 * Owns the main rendering view and turns the native renderer's queued mouse and keyboard input
 * into prioritized events for the rest of the engine. The service is a singleton that only
 * ServiceManager may create and dispose. Create builds the main View and one PriorityEvent for
 * each input kind, each wrapping a private PriorityEventHandler. While started, the service is
 * subscribed to the simulation tick, and each tick's Update polls the renderer for the main
 * window's pending mouse move, button, double-click and keyboard data and invokes the matching
 * handlers. It also keeps the host and top window handles and a stack of cursor shapes that is
 * mirrored into the native renderer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalnetia.Timing;
using Jalnetia;
using Jalnetia.Core.Rendering;

namespace Jalnetia.Core
{
  /// <summary>
  /// Service w/o a public interface.
  /// Used internally within Jalnetia.Core.Runtime and Jalnetia.
  /// </summary>
  public class WindowManagerService : Service, IDisposable, ITimeDependent
  {
    /// <summary>
    /// Serializes Create so that two threads cannot both construct a service while ServiceManager
    /// is creating one.
    /// </summary>
    private static readonly object s_singletonLock = new object();

    private WindowManagerService()
    {
    }

    /// <summary>
    /// Static function to return the singleton.
    /// </summary>
    public static WindowManagerService Instance
    {
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Status of Instance property getter is only known at runtime and can not be checked in a static constructor.")]
      get
      {
        // Checked before the lookup so that a missing Runtime gives a clear message instead of
        // failing inside ServiceManager.
        if (Runtime.Instance == null)
        {
          throw new InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
        }

        return ((WindowManagerService)ServiceManager.Instance.GetService(typeof(WindowManagerService)));
      }
    }

    /// <summary>
    /// Looks the service up in the given runtime rather than through the global Runtime.Instance
    /// and ServiceManager.Instance.
    /// </summary>
    public static WindowManagerService GetInstance(Runtime runtime)
    {
      if (runtime == null)
      {
        throw new ArgumentNullException("runtime");
      }

      return ((WindowManagerService)runtime.GetService(typeof(WindowManagerService)));
    }

    public static bool IsInstanced
    {
      // Asks ServiceManager whether the service exists, without requiring a Runtime the way
      // Instance does.
      get { return ServiceManager.Instance.IsCreated(typeof(WindowManagerService)); }
    }

    /// <summary>
    /// Meant to be called by ServiceManager while it creates this service type; any other call
    /// throws because IsCreating is false.
    /// </summary>
    public static WindowManagerService Create()
    {
      lock (s_singletonLock)
      {
        if (Runtime.Instance == null)
        {
          throw new InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
        }

        if (!ServiceManager.Instance.IsCreating(typeof(WindowManagerService)))
        {
          throw new InvalidOperationException("Services can only be created by ServiceManager.");
        }

        WindowManagerService service = new WindowManagerService();
        // Initialize must run before the service is handed out, because the event properties and
        // MainWindow are null until it has.
        service.Initialize();
        return service;
      }
    }

    /// <summary>
    /// Only a managed dispose (disposing true) checks ServiceManager and clears the window list,
    /// and the disposed flag makes that work happen once.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          // clean managed data

          if (!ServiceManager.Instance.IsDisposing(typeof(WindowManagerService)))
          {
            // Throws before disposed is set, so a rejected call still leaves the service able to
            // be disposed properly later.
            throw new InvalidOperationException("Services can only be disposed by ServiceManager.");
          }
          Uninitialize();
        }

        // clean unmanaged data

        disposed = true;
      }

      // Reached on every call, including repeated calls after the service is already disposed.
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the main View, which becomes the only entry in the windows list, and wraps each input
    /// handler in its public PriorityEvent. The handlers are field initializers, so they already
    /// exist when this runs.
    /// </summary>
    private void Initialize()
    {
      windows = new ArrayList();
      mainWindow = new View(this);
      windows.Add(mainWindow);

      myCursorMoveEvent = new PriorityEvent(myCursorMoveHandler);
      myLeftButtonClickedEvent = new PriorityEvent(myLeftButtonClickedHandler);
      myLeftButtonDownEvent = new PriorityEvent(myLeftButtonDownHandler);
      myRightButtonClickedEvent = new PriorityEvent(myRightButtonClickedHandler);
      myRightButtonDownEvent = new PriorityEvent(myRightButtonDownHandler);
      myMiddleButtonClickedEvent = new PriorityEvent(myMiddleButtonClickedHandler);
      myMiddleButtonDownEvent = new PriorityEvent(myMiddleButtonDownHandler);

      myLeftButtonDoubleClickedEvent = new PriorityEvent(myLeftButtonDoubleClickedHandler);
      myMiddleButtonDoubleClickedEvent = new PriorityEvent(myMiddleButtonDoubleClickedHandler);
      myRightButtonDoubleClickedEvent = new PriorityEvent(myRightButtonDoubleClickedHandler);

      myKeyboardEvent = new PriorityEvent(myKeyboardHandler);
    }

    private void Uninitialize()
    {
      // Only empties the list; mainWindow, the events and the handlers keep their references.
      windows.Clear();
    }

    private void Tick(object sender, TickEventArgs e)
    {
      // Runs one input poll per simulation tick while subscribed through OnStart.
      Update();
    }

    /// <summary>
    /// There might be different reasons for why theres a need for two handles,
    /// so I've left hostwindow for now.
    /// HostWindow belongs to the container that creates the Jalnetia rendersurface.
    /// TopWindow is most likely to be the current frontmost window.
    /// </summary>
    public IntPtr TopWindowHandle
    {
      get
      {
        return topWindowHandle;
      }
      set
      {
        // Raises TopWindowHandleChanged on every assignment, even when the new value equals the
        // old one.
        topWindowHandle = value;
        OnTopWindowHandleChanged();
      }
    }

    protected virtual void OnTopWindowHandleChanged()
    {
      if (EventTopWindowHandleChanged != null)
      {
        EventTopWindowHandleChanged(this, new System.EventArgs());
      }
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Method name describes action better.")]
    public event System.EventHandler<System.EventArgs> TopWindowHandleChanged
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        EventTopWindowHandleChanged += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        EventTopWindowHandleChanged -= value;
      }
    }

    public IntPtr HostWindowHandle
    {
      get
      {
        return hostWindowHandle;
      }
      set
      {
        hostWindowHandle = value;
        // A zero handle only produces a console warning; it is still stored and the change event
        // still fires.
        if (value == System.IntPtr.Zero)
        {
          System.Console.WriteLine("Warn: hostwindow is zero.");
        }


        OnHostWindowHandleChanged();
      }
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "Called by GUIContainer, property returns an IntPtrso a type would look odd.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Called by GUIContainer")]
    public void SetHostWindowFromInt64(Int64 windowPtrValue)
    {
      // Stores the handle without the zero warning and without raising HostWindowHandleChanged,
      // unlike the HostWindowHandle setter.
      hostWindowHandle = new IntPtr(windowPtrValue);
    }

    protected virtual void OnHostWindowHandleChanged()
    {
      if (EventHostWindowHandleChanged != null)
      {
        EventHostWindowHandleChanged(this, new System.EventArgs());
      }
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Method name describes action better.")]
    public event System.EventHandler<System.EventArgs> HostWindowHandleChanged
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        EventHostWindowHandleChanged += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        EventHostWindowHandleChanged -= value;
      }
    }

    /// <summary>
    /// A way to get access to the views in jalnetia.
    /// Used internally by test code.
    /// Access is on middleware layer to avoid making the dll too chatty.
    /// </summary>
    /// <returns>The main window</returns>
    [CLSCompliant(false)]
    public View MainWindow
    {
      get
      {
        return mainWindow;
      }
    }

    /// <summary>
    /// A way to get access to the views in jalnetia.
    /// Used internally by test code.
    /// Access is on middleware layer to avoid making the dll too chatty.
    /// </summary>
    /// <returns>The array of windows</returns>
    [System.Xml.Serialization.XmlIgnore] // serialization of arraylist is not allowed
    public IList Windows
    {
      get
      {
        // Returns the live ArrayList, so callers can add or remove windows directly; after Dispose
        // it is empty.
        return windows;
      }
    }
    public PriorityEvent CursorMoveEvent
    {
      get
      {
        return myCursorMoveEvent;
      }
      // Assignment is accepted and ignored, so each event property keeps returning the instance
      // created in Initialize.
      set { }
    }

    public PriorityEvent LeftButtonClickedEvent
    {
      get
      {
        return myLeftButtonClickedEvent;
      }
      set { }
    }

    public PriorityEvent LeftButtonDownEvent
    {
      get
      {
        return myLeftButtonDownEvent;
      }
      set { }
    }

    public PriorityEvent RightButtonClickedEvent
    {
      get
      {
        return myRightButtonClickedEvent;
      }
      set { }
    }

    public PriorityEvent RightButtonDownEvent
    {
      get
      {
        return myRightButtonDownEvent;
      }
      set { }
    }

    public PriorityEvent MiddleButtonClickedEvent
    {
      get
      {
        return myMiddleButtonClickedEvent;
      }
      set { }
    }

    public PriorityEvent MiddleButtonDownEvent
    {
      get
      {
        return myMiddleButtonDownEvent;
      }
      set { }
    }

    public PriorityEvent LeftButtonDoubleClickedEvent
    {
      get
      {
        return myLeftButtonDoubleClickedEvent;
      }
      set { }
    }

    public PriorityEvent MiddleButtonDoubleClickedEvent
    {
      get
      {
        return myMiddleButtonDoubleClickedEvent;
      }
      set { }
    }

    public PriorityEvent RightButtonDoubleClickedEvent
    {
      get
      {
        return myRightButtonDoubleClickedEvent;
      }
      set { }
    }

    public PriorityEvent KeyboardEvent
    {
      get
      {
        return myKeyboardEvent;
      }
      set { }
    }

    public int CursorXPosition
    {
      // Updated only when Update sees a pending mouse move; button and double-click data do not
      // change it.
      get { return myCursorXPos; }
    }

    public int CursorYPosition
    {
      get { return myCursorYPos; }
    }

    // Service life-cycle

    protected override bool OnStart()
    {
      // This Tick subscription is what drives Update, so input is polled only between OnStart and
      // OnStop or OnPause.
      SimulationService.Instance.Tick += Tick;
      return base.OnStart();
    }

    protected override bool OnStop()
    {
      SimulationService.Instance.Tick -= Tick;
      return base.OnStop();
    }

    protected override bool OnPause()
    {
      // Pausing unsubscribes just as stopping does, so no input is dispatched while paused.
      SimulationService.Instance.Tick -= Tick;
      return base.OnPause();
    }

    // event handling
    public void Update()
    {
      RenderService renderService = RenderService.Instance;

      // dont send onwards events if renderservice is not running
      if (renderService.CurrentRunState != RunStateSystem.RunState.Started)
      {
        // Returns before reading or clearing anything, so input queued in the renderer stays there
        // until the render service is started again.
        return;
      }

      NativeRenderer.MouseData mouseData;
      NativeRenderer.KeyboardData keyboardData;

      MouseEventArgs mouseEventArgs = null;
      KeyboardEventArgs keyboardEventArgs = null;

      // WindowID is the value set by View.InitializeWindows. Both the mouse-move and keyboard data
      // are read before any handler runs.
      mouseData = renderService.NativeRenderer.GetMouseMoveEvent(this.MainWindow.WindowID);
      keyboardData = renderService.NativeRenderer.GetKeyboardEvent(this.MainWindow.WindowID);

      // A nonzero myClickEventFlag means the renderer has an event of this kind pending; each
      // nonzero button, shift or ctrl state becomes true in the event arguments.
      if (mouseData.myClickEventFlag != 0)
      {
        myCursorXPos = mouseData.myCursorPositionX;
        myCursorYPos = mouseData.myCursorPositionY;
        mouseEventArgs = new MouseEventArgs(mouseData.myCursorPositionX,
                                            mouseData.myCursorPositionY,
                                            !(mouseData.myLButtonState == 0),
                                            !(mouseData.myMButtonState == 0),
                                            !(mouseData.myRButtonState == 0),
                                            !(mouseData.myShiftState == 0),
                                            !(mouseData.myCtrlState == 0),
                                            MouseButton.None);
        // Invokes the handler directly; CursorMoveEvent wraps this same handler object, so its
        // subscribers receive the call.
        myCursorMoveHandler.Invoke(this, mouseEventArgs);
      }

      mouseData = renderService.NativeRenderer.GetLButtonClickEvent(this.MainWindow.WindowID);
      if (mouseData.myClickEventFlag != 0)
      {
        mouseEventArgs = new MouseEventArgs(mouseData.myCursorPositionX,
                                            mouseData.myCursorPositionY,
                                            !(mouseData.myLButtonState == 0),
                                            !(mouseData.myMButtonState == 0),
                                            !(mouseData.myRButtonState == 0),
                                            !(mouseData.myShiftState == 0),
                                            !(mouseData.myCtrlState == 0),
                                            MouseButton.Left);
        // A nonzero positive flank flag marks the button going down and goes to the Down handler;
        // otherwise the event is treated as a click and goes to the Clicked handler.
        if (mouseData.myPositiveFlankEventFlag != 0)
        {
          myLeftButtonDownHandler.Invoke(this, mouseEventArgs);
        }
        else
        {
          myLeftButtonClickedHandler.Invoke(this, mouseEventArgs);
        }
      }
      mouseData = renderService.NativeRenderer.GetMButtonClickEvent(this.MainWindow.WindowID);
      if (mouseData.myClickEventFlag != 0)
      {
        mouseEventArgs = new MouseEventArgs(mouseData.myCursorPositionX,
                                            mouseData.myCursorPositionY,
                                            !(mouseData.myLButtonState == 0),
                                            !(mouseData.myMButtonState == 0),
                                            !(mouseData.myRButtonState == 0),
                                            !(mouseData.myShiftState == 0),
                                            !(mouseData.myCtrlState == 0),
                                            MouseButton.Middle);
        if (mouseData.myPositiveFlankEventFlag != 0)
        {
          myMiddleButtonDownHandler.Invoke(this, mouseEventArgs);
        }
        else
        {
          myMiddleButtonClickedHandler.Invoke(this, mouseEventArgs);
        }
      }
      mouseData = renderService.NativeRenderer.GetRButtonClickEvent(this.MainWindow.WindowID);
      if (mouseData.myClickEventFlag != 0)
      {
        mouseEventArgs = new MouseEventArgs(mouseData.myCursorPositionX,
                                            mouseData.myCursorPositionY,
                                            !(mouseData.myLButtonState == 0),
                                            !(mouseData.myMButtonState == 0),
                                            !(mouseData.myRButtonState == 0),
                                            !(mouseData.myShiftState == 0),
                                            !(mouseData.myCtrlState == 0),
                                            MouseButton.Right);
        if (mouseData.myPositiveFlankEventFlag != 0)
        {
          myRightButtonDownHandler.Invoke(this, mouseEventArgs);
        }
        else
        {
          myRightButtonClickedHandler.Invoke(this, mouseEventArgs);
        }
      }

      // Double clicks are polled separately from single clicks, so one tick can invoke both a
      // click handler and a double-click handler for the same button.
      mouseData = renderService.NativeRenderer.GetLButtonDoubleClickEvent(this.MainWindow.WindowID);
      if (mouseData.myClickEventFlag != 0)
      {
        mouseEventArgs = new MouseEventArgs(mouseData.myCursorPositionX,
                                            mouseData.myCursorPositionY,
                                            !(mouseData.myLButtonState == 0),
                                            !(mouseData.myMButtonState == 0),
                                            !(mouseData.myRButtonState == 0),
                                            !(mouseData.myShiftState == 0),
                                            !(mouseData.myCtrlState == 0),
                                            MouseButton.Left);
        myLeftButtonDoubleClickedHandler.Invoke(this, mouseEventArgs);
      }

      mouseData = renderService.NativeRenderer.GetMButtonDoubleClickEvent(this.MainWindow.WindowID);
      if (mouseData.myClickEventFlag != 0)
      {
        mouseEventArgs = new MouseEventArgs(mouseData.myCursorPositionX,
                                            mouseData.myCursorPositionY,
                                            !(mouseData.myLButtonState == 0),
                                            !(mouseData.myMButtonState == 0),
                                            !(mouseData.myRButtonState == 0),
                                            !(mouseData.myShiftState == 0),
                                            !(mouseData.myCtrlState == 0),
                                            MouseButton.Middle);
        myMiddleButtonDoubleClickedHandler.Invoke(this, mouseEventArgs);
      }

      mouseData = renderService.NativeRenderer.GetRButtonDoubleClickEvent(this.MainWindow.WindowID);
      if (mouseData.myClickEventFlag != 0)
      {
        mouseEventArgs = new MouseEventArgs(mouseData.myCursorPositionX,
                                            mouseData.myCursorPositionY,
                                            !(mouseData.myLButtonState == 0),
                                            !(mouseData.myMButtonState == 0),
                                            !(mouseData.myRButtonState == 0),
                                            !(mouseData.myShiftState == 0),
                                            !(mouseData.myCtrlState == 0),
                                            MouseButton.Right);
        myRightButtonDoubleClickedHandler.Invoke(this, mouseEventArgs);
      }
      // Uses the keyboard data read at the start of Update, before any mouse handler ran.
      if (keyboardData.myKeyboardEventFlag != 0)
      {
        keyboardEventArgs = new KeyboardEventArgs(keyboardData.myCharacterCode,
                                                  keyboardData.myRepeatCount);
        myKeyboardHandler.Invoke(this, keyboardEventArgs);
      }

      // Called once after all handlers, and only when the render service is started.
      renderService.NativeRenderer.ClearMouseEvents(this.MainWindow.WindowID);
    }

    public void SetFocus(bool aFocusFlag)
    {
      RenderService renderSvc = RenderService.Instance;
      // Passes the flag to the native renderer for the main window only.
      renderSvc.NativeRenderer.SetFocus(MainWindow.WindowID, aFocusFlag);
    }

    public void CursorShapeReset()
    {
      // Discards every pushed shape and leaves Arrow as the single entry, which is also applied to
      // the native cursor.
      cursorShapes.Clear();
      CursorShapePush(CursorShapes.Arrow);
    }

    public void CursorShapePush(CursorShapes newShape)
    {
      // Pushes first and then applies the shape, so after a push the native cursor shows the top
      // of the stack.
      cursorShapes.Push(newShape);
      RenderService renderService = RenderService.Instance;
      renderService.NativeRenderer.SetCursorShape(newShape);
      System.Diagnostics.Trace.WriteLine("CursorsShape push: " + newShape.ToString());
    }

    /// <summary>
    /// For example, after Reset and a push of Wait, Pop removes Wait and shows Arrow. A second Pop
    /// removes Arrow, finds the stack empty, pushes Arrow again and returns Arrow.
    /// </summary>
    public CursorShapes CursorShapePop()
    {
      // Only an empty stack is caught here; popping the last entry falls back to Arrow as the base
      // entry.
      if (cursorShapes.Count == 0)
      {
        // A newly created service has an empty stack, so calling Pop before any Reset or Push
        // lands here.
        throw new InvalidOperationException("Stack of cursor shape is empty. Mismatch levels of push/pop?");
      }
      cursorShapes.Pop();
      if (cursorShapes.Count == 0)
      {
        cursorShapes.Push(CursorShapes.Arrow);
      }
      CursorShapes newTop = cursorShapes.Peek();
      System.Diagnostics.Trace.WriteLine("CursorsShape pop: " + newTop.ToString());

      RenderService renderService = RenderService.Instance;
      renderService.NativeRenderer.SetCursorShape(newTop);
      return newTop;
    }

    /// <summary>
    /// Values count up from AppStarting at 0, so Arrow is 1 and Wait is 13. They are passed
    /// unchanged to SetCursorShape.
    /// </summary>
    public enum CursorShapes : int
    {
      AppStarting = 0,
      Arrow,
      Cross,
      Hand,
      Help,
      IBeam,
      No,
      SizeAll,
      SizeNESW,
      SizeNS,
      SizeNWSE,
      SizeWE,
      UpArrow,
      Wait
    }

    private IntPtr topWindowHandle = System.IntPtr.Zero;

    private bool disposed;
    private IntPtr hostWindowHandle;

    private PriorityEventHandler myCursorMoveHandler = new PriorityEventHandler();
    private PriorityEventHandler myLeftButtonClickedHandler = new PriorityEventHandler();
    private PriorityEventHandler myLeftButtonDownHandler = new PriorityEventHandler();
    private PriorityEventHandler myRightButtonClickedHandler = new PriorityEventHandler();
    private PriorityEventHandler myRightButtonDownHandler = new PriorityEventHandler();
    private PriorityEventHandler myMiddleButtonClickedHandler = new PriorityEventHandler();
    private PriorityEventHandler myMiddleButtonDownHandler = new PriorityEventHandler();

    private PriorityEventHandler myLeftButtonDoubleClickedHandler = new PriorityEventHandler();
    private PriorityEventHandler myMiddleButtonDoubleClickedHandler = new PriorityEventHandler();
    private PriorityEventHandler myRightButtonDoubleClickedHandler = new PriorityEventHandler();

    private PriorityEventHandler myKeyboardHandler = new PriorityEventHandler();

    private System.EventHandler<System.EventArgs> EventTopWindowHandleChanged;
    private System.EventHandler<System.EventArgs> EventHostWindowHandleChanged;

    private View mainWindow;
    private ArrayList windows;

    private PriorityEvent myCursorMoveEvent;
    private PriorityEvent myLeftButtonClickedEvent;
    private PriorityEvent myLeftButtonDownEvent;
    private PriorityEvent myRightButtonClickedEvent;
    private PriorityEvent myRightButtonDownEvent;
    private PriorityEvent myMiddleButtonClickedEvent;
    private PriorityEvent myMiddleButtonDownEvent;
    private PriorityEvent myLeftButtonDoubleClickedEvent;
    private PriorityEvent myMiddleButtonDoubleClickedEvent;
    private PriorityEvent myRightButtonDoubleClickedEvent;
    private PriorityEvent myKeyboardEvent;

    private int myCursorXPos;
    private int myCursorYPos;

    /// <summary>
    /// Starts empty; Arrow is placed on it only by CursorShapeReset, by CursorShapePush(Arrow), or
    /// when Pop removes the last entry.
    /// </summary>
    private Stack<CursorShapes>  cursorShapes = new Stack<CursorShapes> ();
  }
}

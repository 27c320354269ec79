using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Jalnetia;
using Jalnetia.Graphics;
using Jalnetia.Math;
using Jalnetia.Timing;
using Jalnetia.Core.Overlay;
using Jalnetia.Core.Rendering;
using Jalnetia.Input;
using Jalnetia.Core.Visuals;

namespace Jalnetia.Core.Navigation {
[Node()]
public class NavigationNode : GroupNode, ITransform, INavigationNode, IRemotable {

  #region ID Constants.
  /// <summary>
  /// These ids name the helper nodes this class adds to the scene.
  /// </summary>
  public const string OrbitPointCursorId = @"__OrbitPointCursorTransform__";
  public const string OrbitPointCursorVisibilityId = @"__OrbitPointCursorVisibility__";
  public const string TrigBarId = @"__TriggerBar__";
  public const string TrigBarContainerId = @"__TriggerBarContainer__";
  /// <summary>
  /// This value scales raw space mouse axis values before sensitivity is applied.
  /// </summary>
  public const double SpaceMouseGranularity = 32768.0;
  #endregion
  
  #region Simple Properties
  private SimpleProperty<bool> myLockOrbitPoint;
  private SimpleProperty<bool> myEnableRadiusLimit;
  private SimpleProperty<bool> myEnableAngleLimit;
  private SimpleProperty<double> myMinRadiusLimit;
  private SimpleProperty<double> myMaxRadiusLimit;
  private SimpleProperty<double> myMinAngleLimit;
  private SimpleProperty<double> myMaxAngleLimit;
  private SimpleProperty<bool> myWorldNavigationAvailableFlag;
  private SimpleProperty<MouseCombination> mySetOrbitPointButton;
  private SimpleProperty<MouseCombination> myWalkButton;
  private SimpleProperty<MouseCombination> myElevateButton;
  private SimpleProperty<MouseCombination> myMouselookButton;
  private SimpleProperty<MouseCombination> myOrbitButton;
  private SimpleProperty<MouseCombination> myPanButton;
  private SimpleProperty<MouseCombination> myZoomButton;
  private SimpleProperty<double> myMaxElevationSpeed;
  private SimpleProperty<double> myMaxMouselookSpeed;
  private SimpleProperty<double> myMaxOrbitSpeed;
  private SimpleProperty<double> myMaxTurnSpeed;
  private SimpleProperty<double> myMaxMoveSpeed;
  private SimpleProperty<double> myMaxSpinSpeed;
  private SimpleProperty<double> myElevationSensitivity;
  private SimpleProperty<double> myMouselookSensitivity;
  private SimpleProperty<double> myOrbitSensitivity;
  private SimpleProperty<double> myPanSensitivity;
  private SimpleProperty<double> myZoomSensitivity;
  private SimpleProperty<double> myTurnSensitivity;
  private SimpleProperty<double> myMoveSensitivity;
  private SimpleProperty<Vector3> myUpVector;
  private SimpleProperty<Vector3> myDirectionVector;
  private SimpleProperty<Mode> myMode;
  private SimpleProperty<double> myMovementSmoothTime;
  private SimpleProperty<bool> myUseSpaceMouseFlag;
  private SimpleProperty<bool> myMapToNumpadButtonsFlag;
  private SimpleProperty<double> mySpaceMouseSensitivity;
  private SimpleProperty<bool> mySavedViewsOverlayFlag;
  private SimpleProperty<KeyCombination> myMomentanSwitchKeyCombination;
  private SimpleProperty<KeyCombination> myCycleKeyCombination;
  private SimpleProperty<KeyCombination> myShow3DMarkerKey;
  private SimpleProperty<KeyCombination> mySpinKey;
  private SimpleProperty<KeyCombination> myStatsLabelKey;
  private SimpleProperty<double> myTextFadeTime;
  private SimpleProperty<Vector3> myTargetPosition;
  private SimpleProperty<Quaternion> myTargetOrientation;
  private SimpleProperty<double> myAutoTransitionTime;
  private SimpleProperty<bool> mySmoothAutoTransitionFlag;
  private SimpleProperty<bool> myShow3DMarkerFlag;
  private SimpleProperty<bool> myShowAxisWidgetFlag;
  private SimpleProperty<bool> myShowNavigationLabelsFlag;
  private SimpleProperty<bool> myShowStatsLabelFlag;
  private SimpleProperty<bool> myUseKeyboardFlag;
  private SimpleProperty<Vector3> myRuntimeOnlyOrbitPoint;
  #endregion

  #region Fields
  private double myOrbitPointChangeX;
  private double myOrbitPointChangeY;
  private Vector3 myOrbitPoint;
  private Vector3 myLookAtPoint;
  private double myRho;
  private double myTheta;
  private double myRadius;
  /// <summary>
  /// This flag asks the next orbit update to rebuild theta, rho and the radius from the camera's
  /// actual position.
  /// </summary>
  private bool myCalcThetaRhoFlag;
  private Vector3 myTranslationVector;
  private double myPitch;
  private double myYaw;
  private ITransform myCachedTransform;
  private Timer myNavigationTimer;
  private NavState myNavState;
  private NavState myOldNavState;
  private int myStartingCursorXPos;
  private int myStartingCursorYPos;
  private int myCursorDiffX;
  private int myCursorDiffY;
  private int myFrameCursorDiffX;
  private int myFrameCursorDiffY;
  private int myLastCursorXPos;
  private int myLastCursorYPos;
  private bool myMomentanSwitchEnabledFlag;
  private MouseEventArgs myLastMouseEvent;
  private LinearInterpolator myMovementSmootherX;
  private LinearInterpolator myMovementSmootherY;
  /// <summary>
  /// This flag places the orbit point in front of the camera, at myLastRadius, on the next orbit
  /// update.
  /// </summary>
  private bool myUpdateOrbitPointFlag;
  private double myLastRadius;
  /// <summary>
  /// This flag makes the next orbit update animate to a new orbit point instead of jumping to it.
  /// </summary>
  private bool myNewOrbitPointSetFlag;
  private NlerpInterpolator myOrientationInterpolator;
  private EaseInEaseOutVector3Interpolator myPositionInterpolator;
  private double myHorizontalFov;
  private double myVerticalFov;
  private Vector3 myXAxis;
  private Matrix4 myLocalTransform;
  private Vector3 myDerivedUp;
  private double myCurrentRadius;
  private double mySpaceMouseXDiff;
  private double mySpaceMouseXRotDiff;
  private double mySpaceMouseYDiff;
  private double mySpaceMouseYRotDiff;
  private double mySpaceMouseZDiff;
  private double mySpaceMouseZRotDiff;
  private TransformNode myOrbitPointCursorTransform;
  private MaterialNode myOrbitPointCursorMaterial;
  private ShapeNode myOrbitPointCursorShape;
  private MeshNode myOrbitPointCursorMesh;
  private VisibilityNode myOrbitPointCursorVisibility;
  private ScreenNode myScreenNode;
  private TextlabelNode myTextNode;
  private double myTextEndTime;
  private StatisticsLabelNode myStatsLabel;
  private AxisWidgetNode myAxisWidgetNode;
  private TriggerBarContainerNode myContainer;
  private TriggerBarNode myTrigBar;
  private MaterialNode myTbMaterial;
  private TextureNode myTbTexture;
  private MaterialNode myBnMaterial;
  private TextureNode myBnTexture;
  private MaterialNode myBnMdMaterial;
  private TextureNode myBnMdTexture;
  private MaterialNode myIbnMaterial;
  private TextureNode myIbnTexture;
  private MaterialNode myIbnpMaterial;
  private TextureNode myIbnpTexture;
  private Reference myTrigBarRef;
  private bool disposed;
  /// <summary>
  /// This logger is shared by every instance of the class.
  /// </summary>
  private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
  #endregion
  
  #region Remote Objects
  private RemoteObject myRemoteObject;
  #endregion

  #region Events
  /// <summary>
  /// This event occurs when the camera has changed location.
  /// </summary>
  public event System.EventHandler<NavigationEventArgs> NavigatedEvent;

  /// <summary>
  /// This event occurs when the camera has received a new navigation state, for instance by clicking or dragging the mouse.
  /// </summary>
  public event System.EventHandler<NavigationEventArgs> NavigatingEvent;

  /// <summary>
  /// This event occurs when the camera has switched between walk/fly and orbiting.
  /// </summary>
  public event System.EventHandler<CycleNavModeEventArgs> ModeCycledEvent;

  /// <summary>
  /// This event occurs when the trigbar container appears as a result of the CameraViewsOverlay being turned on.
  /// You may add custom trigbar content (such as user interface widgets) by using this event 
  /// and this navigation node's TriggerBarContainer property.
  /// This event is also useful to make sure that a new trigger bar becomes correctly added to a new scene element
  /// that is started on an already running scene controller.
  /// </summary>
  public event System.EventHandler<EventArgs> TriggerBarContainerRecreatedEvent;

  /// <summary>
  /// This event occurs when the trigbar container disappears as a result of the CameraViewsOverlay being turned off.
  /// You may use this event to clean up your custom trigbar content.
  /// This event is also useful to make sure that a new trigger bar becomes correctly removed as a scene element
  /// is stopped on an already running scene controller.
  /// </summary>
  public event System.EventHandler<EventArgs> TriggerBarContainerInvalidatedEvent;
  #endregion
  
  #region Enums
  /// <summary>
  /// State indicating the camera's current navigation actions.
  /// </summary>
  private enum NavState {
    /// <summary>
    /// Smoothing, Auto and AutoWithEvents are not started by input directly. Every drag state ends
    /// in Smoothing when the button is released.
    /// </summary>
    None = 0,
    Smoothing = 1,
    Auto = 2,
    AutoWithEvents = 3,
    Spinning = 4,
    Moving = 5,
    Elevating = 6,
    Mouselooking = 7,
    Orbiting = 8,
    Panning = 9,
    Zooming = 10,
    WheelZooming = 11,
    SpaceMousingWalk = 12,
    SpaceMousingOrbit = 13
  };
  #endregion

  /// <summary>
  /// This constructor sets the class up to be compatible with NodeFactory.
  /// </summary>
  public NavigationNode() { 
    Init();
  }

  /// <summary>
  /// This constructor sets the class up to be compatible with NodeFactory.
  /// </summary>
  /// <param name="aName">
  /// The string name by which this class can be referenced.
  /// </param>
  public NavigationNode(string aName)
      : base(aName) {     
    Init();
  }

  #region Properties

  /// <summary>
  /// Set to false if you only want object navigation to be available regardless of whether World is set as current mode.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> WorldNavigationAvailable { get { return myWorldNavigationAvailableFlag; } }

  /// <summary>
  /// The mouse and keyboard combination that sets a new trackball point when using orbit (object/trackball) mode.
  /// </summary>
  [Property()]
  public SimpleProperty<MouseCombination> SetOrbitPointButton { get { return mySetOrbitPointButton; } }
  
  /// <summary>
  /// The mouse and keyboard combination that sets walking behavior.
  /// </summary>
  [Property()]
  public SimpleProperty<MouseCombination> WalkButton { get { return myWalkButton; } }
  
  /// <summary>
  /// The mouse and keyboard combination that sets elevating behavior.
  /// </summary>
  [Property()]
  public SimpleProperty<MouseCombination> ElevateButton { get { return myElevateButton; } }

  /// <summary>
  /// The mouse and keyboard combination that sets mouselooking/free look behavior.
  /// </summary>
  [Property()]
  public SimpleProperty<MouseCombination> MouselookButton { get { return myMouselookButton; } }

  /// <summary>
  /// The mouse and keyboard combination that sets orbiting/trackball behavior.
  /// </summary>
  [Property()]
  public SimpleProperty<MouseCombination> OrbitButton { get { return myOrbitButton; } }

  /// <summary>
  /// The mouse and keyboard combination that sets panning behavior.
  /// </summary>
  [Property()]
  public SimpleProperty<MouseCombination> PanButton { get { return myPanButton; } }

  /// <summary>
  /// The mouse and keyboard combination that sets zooming behavior.
  /// </summary>
  [Property()]
  public SimpleProperty<MouseCombination> ZoomButton { get { return myZoomButton; } }

  /// <summary>
  /// If the camera is moving along its local y-axis, this is the maximum speed for such elevation.
  /// </summary>
  [Property()]
  public SimpleProperty<double> MaxElevationSpeed { get { return myMaxElevationSpeed; } }
  
  /// <summary>
  /// The camera's turn and pitch settings are confined so that they are never higher than this setting.
  /// </summary>
  [Property()]
  public SimpleProperty<double> MaxMouselookSpeed { get { return myMaxMouselookSpeed; } }
  
  /// <summary>
  /// Maximum orbit slerp speed in radians per second.
  /// </summary>
  [Property()]
  public SimpleProperty<double> MaxOrbitSpeed { get { return myMaxOrbitSpeed; } }
  
  /// <summary>
  /// Maximum turn speed in radians per second.
  /// </summary>
  [Property()]
  public SimpleProperty<double> MaxTurnSpeed { get { return myMaxTurnSpeed; } }
  
  /// <summary>
  /// Maximum moving speed in meters per second.
  /// </summary>
  [Property()]
  public SimpleProperty<double> MaxMoveSpeed { get { return myMaxMoveSpeed; } }
  
  /// <summary>
  /// Maximum spin speed in radians per second.
  /// </summary>
  [Property()]
  public SimpleProperty<double> MaxSpinSpeed { get { return myMaxSpinSpeed; } }
  
  /// <summary>
  /// A scalar value for upwards elevation speed sensitivity.
  /// </summary>
  [Property()]
  public SimpleProperty<double> ElevationSesitivity { get { return myElevationSensitivity; } }
  
  /// <summary>
  /// A scalar value for mouselooking speed sensitivity.
  /// </summary>
  [Property()]
  public SimpleProperty<double> MouselookSensitivity { get { return myMouselookSensitivity; } }
  
  /// <summary>
  /// A scalar value for orbit speed sensitivity.
  /// </summary>
  [Property()]
  public SimpleProperty<double> OrbitSensitivity { get { return myOrbitSensitivity; } }
  
  /// <summary>
  /// A scalar value for out panning speed sensitivity.
  /// </summary>
  [Property()]
  public SimpleProperty<double> PanSensitivity { get { return myPanSensitivity; } }
  
  /// <summary>
  /// A scalar value for zoom out speed sensitivity.
  /// </summary>
  [Property()]
  public SimpleProperty<double> ZoomSensitivity { get { return myZoomSensitivity; } }
  
  /// <summary>
  /// A scalar value for turn speed sensitivity.
  /// </summary>
  [Property()]
  public SimpleProperty<double> TurnSensitivity { get { return myTurnSensitivity; } }

  /// <summary>
  /// A scalar value for walk speed sensitivity.
  /// </summary>
  [Property()]
  public SimpleProperty<double> MoveSensitivity { get { return myMoveSensitivity; } }

  /// <summary>
  /// The up vector used for resolving ambiguities in the camera's rendering axes.
  /// </summary>
  [Property()]
  public SimpleProperty<Vector3> Up { get { return myUpVector; } }

  /// <summary>
  /// The direction vector used for resolving ambiguities in the camera's rendering axes.
  /// </summary>
  [Property()]
  public SimpleProperty<Vector3> Direction { get { return myDirectionVector; } }

  /// <summary>
  /// The current navigation mode. One of Mode.ObjectNavigation and Mode.WorldNavigation.
  /// </summary>
  [Property()]
  public SimpleProperty<Mode> Mode { get { return myMode; } }
  
  /// <summary>
  /// Time in seconds to smooth in and out mousing movements. Effectively, this value determines how 
  /// responsive the navigation should feel to initiating and releasing mouse-driven navigation actions.
  /// </summary>
  [Property()]
  public SimpleProperty<double> MovementSmoothTime { get { return myMovementSmoothTime; } }
  
  /// <summary>
  /// Set to true if Jalnetia should listen to the SpaceMouse 3DConnexion device. To work, Jalnetia Input must be configured
  /// with the 3DX plugin and the 3DConnexion drivers.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> UseSpaceMouse { get { return myUseSpaceMouseFlag; } }
  
  /// <summary>
  /// A scalar value for SpaceMouse 3DConnexion device's speed sensitivity.
  /// </summary>
  [Property()]
  public SimpleProperty<double> SpaceMouseSensitivity { get { return mySpaceMouseSensitivity; } }

  /// <summary>
  /// The main timer driving this navigation node's animation.
  /// </summary>
  [Property()]
  protected Timer NavigationTimer { get { return myNavigationTimer; } }
  
  /// <summary>
  /// Set to true if numeric keypad buttons should be used instead of the buttons that show in the trigger bar.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> MapToNumpadButtons { get { return myMapToNumpadButtonsFlag; } }

  /// <summary>
  /// Set to true to show previously saved camera positions in the trigger bar.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> CameraViewsOverlay { get { return mySavedViewsOverlayFlag; } }

  /// <summary>
  /// The key combination that causes the camera to change between orbit mouselooking and free mouselooking.
  /// </summary>
  [Property()]
  public SimpleProperty<KeyCombination> MomentanSwitchKeyCombination { get { return myMomentanSwitchKeyCombination; } }

  /// <summary>
  /// The key combination that toggles between orbit mode and world navigation mode.
  /// </summary>
  [Property()]
  public SimpleProperty<KeyCombination> CycleKeyCombination { get { return myCycleKeyCombination; } }

  /// <summary>
  /// The key combination that toggles the on-screen statistics overlay.
  /// </summary>
  [Property()]
  public SimpleProperty<KeyCombination> StatisticsLabelKeyCombination { get { return myStatsLabelKey; } }

  /// <summary>
  /// The key combination that toggles visibility for the orbit point marker.
  /// </summary>
  [Property()]
  public SimpleProperty<KeyCombination> Show3DMarkerKey { get { return myShow3DMarkerKey; } }

  /// <summary>
  /// The key combination that causes the camera to start spinning when in orbit mode.
  /// </summary>
  [Property()]
  public SimpleProperty<KeyCombination> SpinKeyCombination { get { return mySpinKey; } }

  /// <summary>
  /// Returns the first of this node's scene parents that implements ITransform.
  /// </summary>
  [Property()]
  public Transform Transform {
    // The first ITransform scene parent is cached on the first read, and later reads and writes go
    // only to that parent. Before the cache is filled, a write goes to every ITransform parent.
    get {
      if (myCachedTransform != null) {
        return myCachedTransform.Transform;
      }
      else {
        foreach (Node n in SceneParents) {
          if (n is ITransform) {
            myCachedTransform = (ITransform)n;
            return ((ITransform)n).Transform;
          }
        }
        return null;
      }
    }
    set {
      if (myCachedTransform != null) {
        myCachedTransform.Transform = value;
      }
      else {
        foreach (Node n in SceneParents) {
          if (n is ITransform) {
            ((ITransform)n).Transform = value;
          }
        }
      }
    }
  }

  /// <summary>
  /// All text shown within the screen node will fade away after a fixed duration.
  /// This sets the duration in seconds.
  /// </summary>
  [Property()]
  public SimpleProperty<double> TextFadeTime { get { return myTextFadeTime; } }

  /// <summary>
  /// Set this to true to display navigation labels like "Orbit" and "Walk".
  /// Set ShowNavigationLabels to false to avoid seeing those messages.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> ShowNavigationLabels { get { return myShowNavigationLabelsFlag; } }

  /// <summary>
  /// Set this to true to display useful performance and spatial information about the viewport used by this instance.
  /// This property is false by default.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> ShowStatisticsLabel { get { return myShowStatsLabelFlag; } }

  /// <summary>
  /// The target position that this navigation node is meant to animate towards. 
  /// Set this to a different position in order for this navigation node to start auto transitioning.
  /// </summary>
  [Property()]
  public SimpleProperty<Vector3> TargetPosition { get { return myTargetPosition; } }

  /// <summary>
  /// The target orientation that this navigation node is meant to animate towards. 
  /// Set this to a different orientation in order for this navigation node to start auto transitioning.
  /// </summary>
  [Property()]
  public SimpleProperty<Quaternion> TargetOrientation { get { return myTargetOrientation; } }

  /// <summary>
  /// If the camera is auto transitioning, this is the duration in seconds of this auto transition.
  /// </summary>
  [Property()]
  public SimpleProperty<double> AutoTransitionTime { get { return myAutoTransitionTime; } }

  /// <summary>
  /// Set this to false if you want to instantly snap - rather than smoothly animate - the camera to an Auto Transition event.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> SmoothAutoTransition { get { return mySmoothAutoTransitionFlag; } }

  /// <summary>
  /// Set this to true to show the orbit point marker.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> Show3DMarker { get { return myShow3DMarkerFlag; } }

  /// <summary>
  /// An axis widget is a small 3D icon that shows the current orientation of the camera.
  /// Set this to true to show the axis widget, which can be useful for positioning yourself in 3D space.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> ShowAxisWidget { get { return myShowAxisWidgetFlag; } }

  /// <summary>
  /// Set this to false to turn off navigation by keyboard shortcuts.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> UseKeyboard { get { return myUseKeyboardFlag; } }

  /// <summary>
  /// A container whose contents are displayed in the trigger bar.
  /// To run custom code on trigbar reset events, see the related events TriggerBarContainerRecreatedEvent 
  /// and TriggerBarContainerInvalidatedEvent.
  /// </summary>
  public TriggerBarContainerNode TriggerBarContainer { get { return myContainer; } }

  /// <summary>
  /// As opposed to orbiting around a scene node, this navigation node may be bound to orbit around an arbitrary point in 3D.
  /// This property sets that arbitrary point.
  /// </summary>
  [Property()]
  public SimpleProperty<Vector3> RuntimeOnlyOrbitPoint { get { return myRuntimeOnlyOrbitPoint; } }

  /// <summary>
  /// Set to true if this navigation node should use its MinRadiusLimit and MaxRadiusLimit constraints.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> EnableRadiusLimit { get { return myEnableRadiusLimit; } }

  /// <summary>
  /// Set to true if this navigation node should use its MinAngleLimit and MaxAngleLimit constraints.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> EnableAngleLimit { get { return myEnableAngleLimit; } }

  /// <summary>
  /// When the camera zooms out away from the orbit point, it never goes beyond the specified maximum radius.
  /// </summary>
  [Property()]
  public SimpleProperty<double> MaxRadiusLimit { get { return myMaxRadiusLimit; } }

  /// <summary>
  /// When the camera zooms in towards the orbit point, it never goes beyond the specified minimum radius.
  /// </summary>
  [Property()]
  public SimpleProperty<double> MinRadiusLimit { get { return myMinRadiusLimit; } }

  /// <summary>
  /// When the camera orbits the orbit point, its latitude is restricted by the maximum specified.
  /// For an overview of camera latitude see: http://en.wikipedia.org/wiki/File:Sphere_latitude_cross.svg
  /// </summary>
  [Property()]
  public SimpleProperty<double> MaxAngleLimit { get { return myMaxAngleLimit; } }

  /// <summary>
  /// When the camera orbits the orbit point, its latitude is restricted by the minimum specified.
  /// For an overview of camera latitude see: http://en.wikipedia.org/wiki/File:Sphere_latitude_cross.svg
  /// </summary>
  [Property()]
  public SimpleProperty<double> MinAngleLimit { get { return myMinAngleLimit; } }

  /// <summary>
  /// Set this to true if you want to lock the orbit point to ensure that it doesn't get accidentally changed as the user navigates.
  /// </summary>
  [Property()]
  public SimpleProperty<bool> LockOrbitPoint { get { return myLockOrbitPoint; } }
  #endregion
  
  #region Methods

  /// <summary>
  /// This method is called for every navigation node prior to any movement action.
  /// </summary>
  private void Update() {
    // Ticks can still arrive while the node is paused or stopping. When it is not active, the node
    // does nothing, not even the label fade.
    if (CurrentRunState != RunStateSystem.RunState.Started) {
      return;
    }
    if (myTextNode != null) {
      // The navigation label is hidden once TextFadeTime has passed since it was last shown.
      if (myTextNode.Visible.Value &&
          NavigationTimer.Time >= myTextEndTime) {
        myTextNode.Visible.Value = false;
      }
    }
    // Each state turns the input it collected into accumulated deltas, and SubUpdate then applies
    // them in a single step. Walk-like states use the drag distance from the start point, so
    // holding the mouse away from that point keeps the camera moving. Look, orbit, pan and zoom
    // use only the movement made since the last frame.
    switch (myNavState) {
      case NavState.SpaceMousingOrbit:
        DoOrbit(mySpaceMouseYRotDiff, mySpaceMouseXRotDiff);
        DoZooming(mySpaceMouseYDiff);
        DoPanning(mySpaceMouseXDiff, mySpaceMouseZDiff);
        // Space mouse input is applied once per tick and then cleared, so each device event is
        // used only once.
        ResetSpaceMouseValues();
        break;
      case NavState.SpaceMousingWalk:
        DoMoveForwardOrBackward(mySpaceMouseZDiff);
        DoStrafeLeftOrRight(mySpaceMouseXDiff);
        DoMoveUpOrDown(mySpaceMouseYDiff);
        DoMouselooking(mySpaceMouseYRotDiff, mySpaceMouseXRotDiff);
        ResetSpaceMouseValues();
        break;
      case NavState.Moving:
        DoMoveForwardOrBackward(myCursorDiffY);
        DoTurnLeftOrRight(myCursorDiffX);
        break;
      case NavState.Elevating:
        DoMoveUpOrDown(myCursorDiffY);
        break;
      case NavState.Mouselooking:
        DoMouselooking(myFrameCursorDiffX, myFrameCursorDiffY);
        break;
      case NavState.Orbiting:
        DoOrbit(myFrameCursorDiffX, myFrameCursorDiffY);
        break;
      case NavState.Spinning:
        DoSpinning();
        break;
      case NavState.Panning:
        DoPanning(myFrameCursorDiffX, myFrameCursorDiffY);
        break;
      case NavState.Zooming:
        DoZooming(myFrameCursorDiffY);
        break;
      case NavState.Smoothing:
        DoSmoothing();
        break;
    }        
    // SubUpdate receives this node as the transform target. Its Transform property writes through
    // to the first ITransform scene parent.
    SubUpdate(this);
    Update3DMarker();
    // The per-frame deltas and accumulators are cleared after every tick. The Do* methods add to
    // them, and they must describe only one frame. Without this reset, movement would keep going
    // after the mouse stops. myCursorDiffX and myCursorDiffY are not cleared here: they are
    // measured from where the drag started and stay in use while the button is held.
    myFrameCursorDiffX = 0;
    myFrameCursorDiffY = 0;
    myTranslationVector = new Vector3(0.0, 0.0, 0.0);
    myYaw = myPitch = 0.0;
    myRadius = 0.0;
  }

  /// <summary>
  /// This method contains the shared navigation code for all naviation nodes.
  /// </summary>
  /// <param name="aNodeToUpdate">
  /// The navigation node on which to navigate.
  /// </param>
  private void SubUpdate(ITransform aNodeToUpdate) {
    if (myNavState == NavState.Moving ||
        myNavState == NavState.Elevating ||
        myNavState == NavState.Mouselooking ||
        myNavState == NavState.Smoothing ||
        myNavState == NavState.SpaceMousingWalk) {
      Vector3 aTransformedTranslationVector = Vector3.Multiply(myTranslationVector, aNodeToUpdate.Transform.Rotation.GetQuaternion());
      Vector3 aTranslationVector;
      // Walking stays in a horizontal plane, and elevating stays on the vertical axis. When there
      // is no vertical input, the rotated movement vector keeps only its X and Z parts, so looking
      // down does not drive the camera into the ground. When there is vertical input, only the
      // world Y part is kept.
      if (myTranslationVector.Y == 0.0) {
        aTranslationVector = new Vector3(aTransformedTranslationVector.X, 0.0, aTransformedTranslationVector.Z);
      }
      else {
        aTranslationVector = new Vector3(0.0, aTransformedTranslationVector.Y, 0.0);
      }
      // After one axis is dropped, the vector is rescaled to the length of the input vector, so
      // the speed does not slow as the camera pitches. A zero vector is not normalized because it
      // has no direction.
      if (aTranslationVector.X != 0.0 || aTranslationVector.Y != 0.0 || aTranslationVector.Z != 0.0) {
        aTranslationVector = Vector3.Multiply(myTranslationVector.Length(), aTranslationVector.Normalize());
      }
      Vector3 aPosition = aNodeToUpdate.Transform.Translation + aTranslationVector;
      Quaternion aOrientation = aNodeToUpdate.Transform.Rotation.GetQuaternion();
      if (myPitch != 0.0) {
        // Pitch turns the camera about its own right axis, which is rotated into the current
        // orientation. Yaw below turns it about the fixed derived up axis. This keeps the horizon
        // level, because the camera never rolls. Each quaternion is the axis-angle form (cos(a/2),
        // sin(a/2)*axis).
        Vector3 aAdjustedXAxis = Vector3.Multiply(myXAxis, aOrientation);
        double halfAngle = myPitch * 0.5;
        double s = System.Math.Sin(halfAngle);
        Quaternion aPitchOrientation = new Quaternion(System.Math.Cos(halfAngle), s * aAdjustedXAxis.X, s * aAdjustedXAxis.Y, s * aAdjustedXAxis.Z);
        // Multiplying on the left applies the rotation in world space after the current
        // orientation.
        aOrientation = aPitchOrientation * aOrientation;
      }
      if (myYaw != 0.0) {
        double halfAngle = myYaw * 0.5;
        double s = System.Math.Sin(halfAngle);
        Quaternion aYawOrientation = new Quaternion(System.Math.Cos(halfAngle), s * myDerivedUp.X, s * myDerivedUp.Y, s * myDerivedUp.Z);
        aOrientation = aYawOrientation * aOrientation;
      }
      aNodeToUpdate.Transform = new Transform(aPosition, new Rotation(aOrientation));
    }
    else if (myNavState == NavState.WheelZooming ||
             myNavState == NavState.Spinning ||
             myNavState == NavState.Orbiting ||
             myNavState == NavState.Panning ||
             myNavState == NavState.Zooming ||
             myNewOrbitPointSetFlag ||
             myCalcThetaRhoFlag ||
             myNavState == NavState.SpaceMousingOrbit) {
      CalcOrbitAndLookAtPoints(aNodeToUpdate);
      Vector3 aDistToOrbitPointVec = myOrbitPoint - aNodeToUpdate.Transform.Translation;
      double aDistToOrbitPointLen = aDistToOrbitPointVec.Length();

      aDistToOrbitPointLen += myRadius;

      // This flag is set on a mode switch or when a new orbit point is picked. The angles are then
      // rebuilt from where the camera actually stands, so the first orbit frame does not jump to
      // stale theta and rho values. The radius is also replaced by the true distance, which
      // discards any zoom amount added on this frame.
      if (myCalcThetaRhoFlag) {
        Vector3 aSpherical = aNodeToUpdate.Transform.Translation - myOrbitPoint;
        // When the camera sits exactly on the orbit point, the offset is zero and Acos would
        // divide by zero. In that case the previous angles are kept.
        if (aSpherical != Vector3.Zero) {
          double aSphericalRadius = System.Math.Sqrt(System.Math.Pow(aSpherical.X, 2) + System.Math.Pow(aSpherical.Y, 2) + System.Math.Pow(aSpherical.Z, 2));
          // Rho comes from the Y share of the offset and lies in [0, PI]. Theta lies in (-PI, PI]
          // here and is wrapped into (0, 2*PI] the next time DoOrbit or DoSpinning runs. Example:
          // an offset of (0,0,5) gives rho = PI/2 and theta = 0.
          myRho = System.Math.Acos(aSpherical.Y / aSphericalRadius);
          myTheta = System.Math.Atan2(aSpherical.X, aSpherical.Z);
          aDistToOrbitPointLen = aSphericalRadius;
        }
        myCalcThetaRhoFlag = false;
      }
      // This 0.1 floor keeps the camera from reaching or passing through the orbit point. At a
      // distance of zero the look direction used below would normalize a zero vector. The floor is
      // applied before the optional radius limits, so a MinRadiusLimit below 0.1 has no effect.
      if (aDistToOrbitPointLen < 0.1) {
        aDistToOrbitPointLen = 0.1;
      }
      if (EnableRadiusLimit.Value) {
        if (aDistToOrbitPointLen < MinRadiusLimit.Value) {
          aDistToOrbitPointLen = MinRadiusLimit.Value;
        }
        else if (aDistToOrbitPointLen > MaxRadiusLimit.Value) {
          aDistToOrbitPointLen = MaxRadiusLimit.Value;
        }
      }

      // myLastRadius feeds the zoom and pan speed multipliers, so both scale with the distance
      // from the orbit point. myCurrentRadius is the value that GetCurrentRadius exposes.
      myCurrentRadius = myLastRadius = aDistToOrbitPointLen;

      // Converts the spherical coordinates back to an offset from the orbit point. Rho is the
      // polar angle measured from +Y and theta is the angle around Y measured from +Z. Example:
      // radius 5, rho = PI/2 and theta = 0 give the offset (0, 0, 5). This is the exact inverse of
      // the Acos/Atan2 step above.
      Vector3 aPos = new Vector3(aDistToOrbitPointLen * System.Math.Sin(myTheta) * System.Math.Sin(myRho), aDistToOrbitPointLen * System.Math.Cos(myRho), aDistToOrbitPointLen * System.Math.Cos(myTheta) * System.Math.Sin(myRho));
      Vector3 aNewPos = aPos + myOrbitPoint;
  
      // The camera's Z axis points away from the look-at point, so the camera looks down its -Z
      // axis toward that point. The X and Y axes are rebuilt from the derived up vector so the
      // camera never rolls. This becomes degenerate when the camera is straight above or below the
      // orbit point, which is why DoOrbit keeps rho 0.05 rad away from the poles.
      Vector3 aZ = aNewPos - myLookAtPoint;
      aZ = aZ.Normalize();
      Vector3 aXAxis = Vector3.CrossProduct(myDerivedUp, aZ);
      aXAxis = aXAxis.Normalize();
      Vector3 aYAxis = Vector3.CrossProduct(aZ, aXAxis);
      aYAxis = aYAxis.Normalize();

      Matrix3 m = Matrix3.CreateFromColumns(aXAxis, aYAxis, aZ);
      Quaternion aNewOrientation = new Quaternion(m);

      // Picking a new orbit point does not snap the camera. Instead, this frame's computed pose
      // becomes the target of an eased transition, and events are enabled for it. The flag is
      // cleared before StartAutoTransition is called so the next frame does not start the
      // transition again.
      if (myNewOrbitPointSetFlag) {
        myNewOrbitPointSetFlag = false;
        TargetPosition.Value = aNewPos;
        TargetOrientation.Value = aNewOrientation;
        if (!StartAutoTransition(true)) {
          return;
        }
      }
      else {
        aNodeToUpdate.Transform = new Transform(aNewPos, new Rotation(aNewOrientation));
      }
    }
    // The Auto states are handled after the orbit branch and outside it, because
    // StartAutoTransition above can switch into them partway through a frame. Position and
    // orientation each advance by the frame duration. The state ends only when both interpolators
    // report that they are done.
    if (myNavState == NavState.Auto ||
        myNavState == NavState.AutoWithEvents) {
      double aDuration = myNavigationTimer.FrameDuration;
      bool aPositionInterpolationDone = myPositionInterpolator.Interpolate(aDuration);
      bool aOrientationInterpolationDone = myOrientationInterpolator.Interpolate(aDuration);
      aNodeToUpdate.Transform = new Transform(myPositionInterpolator.Value, new Rotation(myOrientationInterpolator.Value));
      if (aPositionInterpolationDone) {
        if (aOrientationInterpolationDone) {
          // NavigatedEvent is raised only for transitions started with events. Plain Auto
          // transitions finish without notice.
          if (NavigatedEvent != null && myNavState == NavState.AutoWithEvents) {
            NavigatedEvent(this, new NavigationEventArgs(Transform));
          }
          myNavState = NavState.None;
        }
      }
    }
    // Wheel zoom lasts one tick. The wheel handler sets this state so that this frame takes the
    // orbit branch, and the state is cleared here so that the next frame does nothing.
    if (myNavState == NavState.WheelZooming) {
      myNavState = NavState.None;
    }
  }

  /// <summary>
  /// Space mouse values should only be read once per SpaceMouseMove event and then reset after every tick.
  /// This method performs the reset.
  /// </summary>
  private void ResetSpaceMouseValues() {
    mySpaceMouseXDiff = 0.0;
    mySpaceMouseXRotDiff = 0.0;
    mySpaceMouseYDiff = 0.0;
    mySpaceMouseYRotDiff = 0.0;
    mySpaceMouseZDiff = 0.0;
    mySpaceMouseZRotDiff = 0.0;
  }

  /// <summary>
  /// After a user performs a motion that could have interrupted the camera, the camera briefly continues performing that motion, as if by momentum.
  /// </summary>
  private void DoSmoothing() {
    double aDuration = myNavigationTimer.FrameDuration;
    // Only walking and elevating coast to a stop. Every other state ends at once, and
    // NavigatedEvent is raised in both cases.
    if (myOldNavState == NavState.Moving ||
        myOldNavState == NavState.Elevating) {
      bool aDoneAD = myMovementSmootherX.Interpolate(aDuration);
      bool aDoneWS = myMovementSmootherY.Interpolate(aDuration);
      // Motion continues while either axis is still easing. The state returns to None only after
      // both axes are done.
      if (aDoneAD == false || aDoneWS == false) {
        if (myOldNavState == NavState.Moving) {
          DoMoveForwardOrBackward(myMovementSmootherY.Value);
          DoTurnLeftOrRight(myMovementSmootherX.Value);
        }
        else {
          DoMoveUpOrDown(myMovementSmootherY.Value);
        }
      }
      if (aDoneAD == true) {
        if (aDoneWS == true) {
          myFrameCursorDiffX = 0;
          myFrameCursorDiffY = 0;
          myCursorDiffX = 0;
          myCursorDiffY = 0;
          myNavState = NavState.None;
          if (NavigatedEvent != null) {
            NavigatedEvent(this, new NavigationEventArgs(Transform));
          }
        }
      }  
    }
    else {
      myFrameCursorDiffX = 0;
      myFrameCursorDiffY = 0;
      myCursorDiffX = 0;
      myCursorDiffY = 0;
      myNavState = NavState.None;
      if (NavigatedEvent != null) {
        NavigatedEvent(this, new NavigationEventArgs(Transform));
      }      
    }
  }

  /// <summary>
  /// A helper method to update the orbit and look at points of a runtime only orbit point.
  /// </summary>
  /// <param name="aNodeToUpdate">
  /// The navigation node whose translation is used to calculate the orbit point.
  /// </param>
  private void CalcOrbitAndLookAtPoints(ITransform aNodeToUpdate) {
    // A newly picked orbit point is kept exactly as picked until the transition toward it has
    // started.
    if (myNewOrbitPointSetFlag) {
      return;
    }
    if (myUpdateOrbitPointFlag) {
      if (myLastRadius == 0.0) {
        myLastRadius = (aNodeToUpdate.Transform.Translation - myOrbitPoint).Length();
      }
      // When no hit was found at screen centre, the orbit point is placed along the camera's -Z
      // axis at the last known radius. If no radius has been recorded yet, the current distance to
      // the old orbit point is used instead.
      myOrbitPoint = myLookAtPoint = aNodeToUpdate.Transform.Translation + Vector3.Multiply(new Vector3(0.0, 0.0, -myLastRadius), aNodeToUpdate.Transform.Rotation.GetQuaternion());
      myUpdateOrbitPointFlag = false;
    }
    Vector3 aAdjustedX = Vector3.Multiply(new Vector3(1.0, 0.0, 0.0), aNodeToUpdate.Transform.Rotation.GetQuaternion());
    aAdjustedX = aAdjustedX.Normalize();
    // Pan amounts build up in myOrbitPointChangeX and myOrbitPointChangeY from DoPanning. They are
    // turned into world offsets along the camera's current right and down axes, then cleared so
    // that each pan is applied once.
    aAdjustedX = Vector3.Multiply(myOrbitPointChangeX, aAdjustedX);
    // The Y axis is negated because screen Y grows downward. Dragging the mouse up therefore moves
    // the orbit point along the camera's -Y axis.
    Vector3 aAdjustedY = Vector3.Multiply(new Vector3(0.0, -1.0, 0.0), aNodeToUpdate.Transform.Rotation.GetQuaternion());
    aAdjustedY = aAdjustedY.Normalize();
    aAdjustedY = Vector3.Multiply(myOrbitPointChangeY, aAdjustedY);
    Vector3 aTemp = myOrbitPoint + aAdjustedX + aAdjustedY;
    myOrbitPoint = aTemp;
    myLookAtPoint = aTemp;
    myOrbitPointChangeX = 0.0;
    myOrbitPointChangeY = 0.0;
  }

  /// <summary>
  /// When the 3D orbit point marker is being shown during orbit navigation, this method updates the marker's scale and orientation.
  /// </summary>
  private void Update3DMarker() {
    // The marker nodes exist only between OnStart and OnStop.
    if (myOrbitPointCursorTransform == null) {
      return;
    }
    if (myOrbitPointCursorVisibility == null) {
      return;
    }
    if (myMode.Value == Jalnetia.Core.Navigation.Mode.ObjectNavigation &&
        Show3DMarker.Value) {
      Vector3 aTranslation = myOrbitPoint;
      Vector3 aZAxis = Transform.Translation - aTranslation;
      // The marker's size grows with its distance from the camera, so it keeps a roughly constant
      // size on screen. Example: at 10 units the scale is 0.165.
      double aScaleAmount = aZAxis.Length() * 0.0165;
      aZAxis = aZAxis.Normalize();
      Vector3 aXAxis = Vector3.CrossProduct(myDerivedUp, aZAxis);
      aXAxis = aXAxis.Normalize();
      Vector3 aYAxis = Vector3.CrossProduct(aZAxis, aXAxis);
      aYAxis = aYAxis.Normalize();

      Matrix3 m = Matrix3.CreateFromColumns(aXAxis, aYAxis, aZAxis);
      Quaternion aOrientation = new Quaternion(m);

      myOrbitPointCursorVisibility.Visible.Value = true;
      myOrbitPointCursorTransform.Transform = new Transform(aTranslation, new Rotation(aOrientation), new Vector3(aScaleAmount, aScaleAmount, aScaleAmount), new Rotation(), false);
    }
    else {
      myOrbitPointCursorVisibility.Visible.Value = false;
    }
  }

  /// <summary>
  /// Shows the 3D orbit point marker if the conditions are met for marker to show.
  /// </summary>
  private void Update3DMarkerVisibility() {
    if (myMode.Value == Jalnetia.Core.Navigation.Mode.ObjectNavigation &&
        Show3DMarker.Value) {
      myOrbitPointCursorVisibility.Visible.Value = true;
    }
    else {
      myOrbitPointCursorVisibility.Visible.Value = false;
    }
  }

  private void DoOrbit(double aPerFrameXAxisUserInput, double aPerFrameYAxisUserInput) {
    double aLat = aPerFrameYAxisUserInput * OrbitSensitivity.Value;
    double aLon = aPerFrameXAxisUserInput * OrbitSensitivity.Value;
    aLat *= myNavigationTimer.FrameDuration;
    aLon *= myNavigationTimer.FrameDuration;
    // The clamp is applied per frame after scaling by the frame duration, so MaxOrbitSpeed caps
    // the angle in radians per tick.
    if (aLat > MaxOrbitSpeed.Value) {
      aLat = MaxOrbitSpeed.Value;
    }
    else if (aLat < -MaxOrbitSpeed.Value) {
      aLat = -MaxOrbitSpeed.Value;
    }
    if (aLon > MaxOrbitSpeed.Value) {
      aLon = MaxOrbitSpeed.Value;
    }
    else if (aLon < -MaxOrbitSpeed.Value) {
      aLon = -MaxOrbitSpeed.Value;
    }
    myRho += aLat;
    myTheta += aLon;
    // Rho is kept 0.05 rad away from 0 and PI. Exactly at a pole, the up vector and view direction
    // become parallel and the orientation cross product collapses. The optional angle limits are
    // applied after this clamp, so they can override it.
    if (myRho < 0.05) {
      myRho = 0.05;
    }
    else if (myRho > System.Math.PI - 0.05) {
      myRho = System.Math.PI - 0.05;
    }
    if (EnableAngleLimit.Value) {
      if (myRho < MinAngleLimit.Value) {
        myRho = MinAngleLimit.Value;
      }
      else if (myRho > MaxAngleLimit.Value) {
        myRho = MaxAngleLimit.Value;
      }
    }
    // Theta is kept in the range (0, 2*PI]. One correction is enough because each step is capped
    // at MaxOrbitSpeed. If MaxOrbitSpeed is set above 2*PI, theta can end up outside this range.
    if (myTheta <= 0.0) {
      myTheta += 2*System.Math.PI;
    }
    else if (myTheta > 2*System.Math.PI) {
      myTheta -= 2*System.Math.PI;
    }
  }

  private void DoSpinning() {
    // Spinning ignores input and turns at MaxSpinSpeed multiplied by the frame time. Example: 1
    // rad/s at 60 fps adds about 0.0167 rad per tick.
    double aLon = MaxSpinSpeed.Value * myNavigationTimer.FrameDuration;
    myTheta += aLon;
    if (myTheta <= 0.0) {
      myTheta += 2*System.Math.PI;
    }
    else if (myTheta > 2*System.Math.PI) {
      myTheta -= 2*System.Math.PI;
    }
  }

  private void DoPanning(double aPerFrameXAxisUserInput, double aPerFrameYAxisUserInput) {
    // Panning moves the orbit point, so a locked orbit point disables panning entirely.
    if (LockOrbitPoint.Value) {
      return;
    }
    double aXAxis = aPerFrameXAxisUserInput * PanSensitivity.Value;
    double aYAxis = aPerFrameYAxisUserInput * PanSensitivity.Value;
    // Pan is not multiplied by the frame time, so it follows the cursor distance directly. The
    // multiplier makes one pixel of drag move the point by an amount that grows with distance.
    myOrbitPointChangeX += GetPanSpeedMultiplier()*aXAxis;
    myOrbitPointChangeY += GetPanSpeedMultiplier()*aYAxis;
  }

  private void DoZooming(double aPerFrameYAxisUserInput) {
    // Zoom is signed: positive input adds to the radius, which moves the camera away from the
    // orbit point. The amount is scaled by frame time and by distance, so zooming feels the same
    // at any range.
    double aRadius = aPerFrameYAxisUserInput * ZoomSensitivity.Value * myNavigationTimer.FrameDuration;
    aRadius *= GetZoomSpeedMultiplier();
    myRadius += aRadius;
  }

  /// <summary>
  /// The speed is proportional to the last radius and inversely proportional to half the larger
  /// window side multiplied by tan(FOV). Example: a 1920x1080 window gives 960, and tan(0.5) is
  /// about 0.546, so the denominator is about 524. At a radius of 10 this gives 40*10/524, about
  /// 0.76. If no camera was found the FOV is zero, and the denominator is then zero.
  /// </summary>
  private double GetZoomSpeedMultiplier() {
    double aTanFOV = System.Math.Max(myHorizontalFov, myVerticalFov);
    double aWH = System.Math.Max(WindowManagerService.Instance.MainWindow.Width, WindowManagerService.Instance.MainWindow.Height) / 2.0;
    double aDenom = aWH*System.Math.Tan(aTanFOV);
    return 40.0 * myLastRadius/aDenom;
  }

  /// <summary>
  /// This uses the same distance and screen scaling as zoom, with a factor of 0.25. Example: a
  /// 1920x1080 window, an FOV of 0.5 rad and a radius of 10 give about 0.0048 world units per pixel
  /// of drag.
  /// </summary>
  private double GetPanSpeedMultiplier() {
    double aTanFOV = System.Math.Max(myHorizontalFov, myVerticalFov);
    double aWH = System.Math.Max(WindowManagerService.Instance.MainWindow.Width, WindowManagerService.Instance.MainWindow.Height) / 2.0;
    double aDenom = aWH * System.Math.Tan(aTanFOV);
    return 0.25 * myLastRadius/aDenom;
  }

  /// <summary>
  /// Helps to find a camera node.
  /// </summary>
  /// <returns>
  /// Returns the first camera node in scene order, if any, else null.
  /// </returns>
  private CameraNode FindCameraNode() {
    foreach (Node n in Scene.Nodes) {
      if (n is CameraNode) {
        return (CameraNode)n;
      }
    }
    return null;
  }

  /// <summary>
  /// This method calculates the field of view of the camera that is associated with this scene element.
  /// </summary>
  /// <param name="aHorizontalFov">An output parameter that designates the horizontal field of view of the appropriate camera, or zero, if there is no appropriate camera.</param>
  /// <param name="aVerticalFov">An output parameter that designates the vertical field of view of the appropriate camera, or zero, if there is no appropriate camera.</param>
  private void GetCameraFov(out double aHorizontalFov, out double aVerticalFov) {
    double l = WindowManagerService.Instance.MainWindow.Height;
    double w = WindowManagerService.Instance.MainWindow.Width;
    CameraNode c = FindCameraNode();
    if (c == null) {
      aHorizontalFov = 0;
      aVerticalFov = 0;
      return;
    }
    float n = c.Near;
    // The frustum plane extents are divided by the near distance, so Atan gives the half-angle of
    // each side. The aspect ratio is taken from the main window at the time of the call. OnStart
    // calls this only once, so later resizes do not update the FOV values.
    Vector4 pl = c.ComputeAdjustedPlanes(w/l);
    double left = System.Math.Atan(pl.X/n);
    double top = System.Math.Atan(pl.Y/n);
    double right = System.Math.Atan(pl.Z/n);
    double bottom = System.Math.Atan(pl.W/n);
    double horizontal = System.Math.Max(System.Math.Abs(left), System.Math.Abs(top));
    double vertical = System.Math.Max(System.Math.Abs(bottom), System.Math.Abs(right));
    aHorizontalFov = horizontal;
    aVerticalFov = vertical;
  }

  private void DoMouselooking(double aPerFrameXAxisUserInput, double aPerFrameYAxisUserInput) {
    double aYaw = aPerFrameXAxisUserInput * MouselookSensitivity.Value;
    double aPitch = aPerFrameYAxisUserInput * MouselookSensitivity.Value;
    myYaw += myNavigationTimer.FrameDuration * aYaw;
    myPitch += myNavigationTimer.FrameDuration * aPitch;
    // These clamps are applied after the yaw and pitch accumulated this frame, so
    // MaxMouselookSpeed caps the radians of turn per tick.
    if (myYaw > MaxMouselookSpeed.Value) {
      myYaw = MaxMouselookSpeed.Value;
    }
    else if (myYaw < -MaxMouselookSpeed.Value) {
      myYaw = -MaxMouselookSpeed.Value;
    }
    if (myPitch > MaxMouselookSpeed.Value) {
      myPitch = MaxMouselookSpeed.Value;
    }
    else if (myPitch < -MaxMouselookSpeed.Value) {
      myPitch = -MaxMouselookSpeed.Value;
    }
  }

  private void DoMoveUpOrDown(double aYAxisUserInput) {
    double aTox = myTranslationVector.X;
    double aToy = myTranslationVector.Y;
    double aToz = myTranslationVector.Z;
    double f = aYAxisUserInput * ElevationSesitivity.Value;
    aToy += myNavigationTimer.FrameDuration * f;
    // The clamp applies to the accumulated per-frame translation, so MaxElevationSpeed caps the
    // distance per tick, not per second.
    if (aToy > MaxElevationSpeed.Value) {
      aToy = MaxElevationSpeed.Value;
    }
    else if (aToy < -MaxElevationSpeed.Value) {
      aToy = -MaxElevationSpeed.Value;
    }
    myTranslationVector = new Vector3(aTox, aToy, aToz);
  }

  private void DoMoveForwardOrBackward(double aYAxisUserInput) {
    double aTox = myTranslationVector.X;
    double aToy = myTranslationVector.Y;
    double aToz = myTranslationVector.Z;
    double f = aYAxisUserInput * MoveSensitivity.Value;
    aToz += myNavigationTimer.FrameDuration * f;
    if (aToz > MaxMoveSpeed.Value) {
      aToz = MaxMoveSpeed.Value;
    }
    else if (aToz < -MaxMoveSpeed.Value) {
      aToz = -MaxMoveSpeed.Value;
    }
    // The forward amount is stored negated because the camera looks down its -Z axis. Positive
    // input, which is upward mouse travel, therefore moves the camera forward.
    myTranslationVector = new Vector3(aTox, aToy, -aToz);
  }

  private void DoTurnLeftOrRight(double anXAxisUserInput) {
    double aYaw = anXAxisUserInput * TurnSensitivity.Value;
    myYaw += myNavigationTimer.FrameDuration * aYaw;
    // The default TurnSpeed of 0.0174 rad is about one degree per tick.
    if (myYaw > MaxTurnSpeed.Value) {
      myYaw = MaxTurnSpeed.Value;
    }
    else if (myYaw < -MaxTurnSpeed.Value) {
      myYaw = -MaxTurnSpeed.Value;
    }
  }

  private void DoStrafeLeftOrRight(double anXAxisUserInput) {
    double aTox = myTranslationVector.X;
    double aToy = myTranslationVector.Y;
    double aToz = myTranslationVector.Z;
    double f = anXAxisUserInput * MoveSensitivity.Value;
    aTox += myNavigationTimer.FrameDuration * f;
    if (aTox > MaxMoveSpeed.Value) {
      aTox = MaxMoveSpeed.Value;
    }
    else if (aTox < -MaxMoveSpeed.Value) {
      aTox = -MaxMoveSpeed.Value;
    }
    myTranslationVector = new Vector3(aTox, aToy, aToz);
  }

  /// <summary>
  /// A helper init method for initializing this navigation node on startup.
  /// </summary>
  private void Init() {
    if (Runtime.Instance != null) {
      // Input systems can be rebuilt at runtime, so keyboard and mouse handlers are attached again
      // to the new devices.
      PeripheralService.Instance.InputSystemsRecreated += Instance_InputSystemsRecreated;
    }
    this.myRemoteObject = new NavigationNodeRemoteObject(this);
    myWorldNavigationAvailableFlag = new SimpleProperty<bool>(this, @"WorldNavigationAvailable");
    myWorldNavigationAvailableFlag.Value = true;
    myLockOrbitPoint = new SimpleProperty<bool>(this, @"LockOrbitPoint");
    myLockOrbitPoint.Value = false;
    myEnableRadiusLimit = new SimpleProperty<bool>(this, @"EnableRadiusLimit");
    myEnableRadiusLimit.Value = false;
    myEnableAngleLimit = new SimpleProperty<bool>(this, @"EnableAngleLimit");
    myEnableAngleLimit.Value = false;
    myMinRadiusLimit = new SimpleProperty<double>(this, @"MinRadiusLimit");
    myMinRadiusLimit.Value = 0.1;
    myMaxRadiusLimit = new SimpleProperty<double>(this, @"MaxRadiusLimit");
    myMaxRadiusLimit.Value = 20.0;
    myMinAngleLimit = new SimpleProperty<double>(this, @"MinAngleLimit");
    myMinAngleLimit.Value = 0.0;
    myMaxAngleLimit = new SimpleProperty<double>(this, @"MaxAngleLimit");
    myMaxAngleLimit.Value = 1.6;
    mySetOrbitPointButton = new SimpleProperty<MouseCombination>(this, @"SetOrbitPointButton");
    mySetOrbitPointButton.Value = new MouseCombination(MouseButton.Middle, false, true);
    myWalkButton = new SimpleProperty<MouseCombination>(this, @"WalkButton");
    myWalkButton.Value = new MouseCombination(MouseButton.Left, false, false);
    myElevateButton = new SimpleProperty<MouseCombination>(this, @"ElevateButton");
    myElevateButton.Value = new MouseCombination(MouseButton.Right, false, false);
    myMouselookButton = new SimpleProperty<MouseCombination>(this, @"MouselookButton");
    myMouselookButton.Value = new MouseCombination(MouseButton.Middle, false, false);
    myOrbitButton = new SimpleProperty<MouseCombination>(this, @"OrbitButton");
    myOrbitButton.Value = new MouseCombination(MouseButton.Left, false, false);
    myPanButton = new SimpleProperty<MouseCombination>(this, @"PanButton");
    myPanButton.Value = new MouseCombination(MouseButton.Middle, false, false);
    myZoomButton = new SimpleProperty<MouseCombination>(this, @"ZoomButton");
    myZoomButton.Value = new MouseCombination(MouseButton.Right, false, false);
    myMaxElevationSpeed = new SimpleProperty<double>(this, @"MaxElevationSpeed");
    myMaxElevationSpeed.Value = 0.5;
    myMaxMouselookSpeed = new SimpleProperty<double>(this, @"MaxMouselookSpeed");
    myMaxMouselookSpeed.Value = 1.0;
    myMaxOrbitSpeed = new SimpleProperty<double>(this, @"MaxOrbitSpeed");
    myMaxOrbitSpeed.Value = 1;
    myMaxTurnSpeed = new SimpleProperty<double>(this, @"MaxTurnSpeed");
    myMaxTurnSpeed.Value = 0.0174;
    myMaxMoveSpeed = new SimpleProperty<double>(this, @"MaxMoveSpeed");
    myMaxMoveSpeed.Value = 0.5;
    myMaxSpinSpeed = new SimpleProperty<double>(this, @"MaxSpinSpeed");
    myMaxSpinSpeed.Value = 1;
    myElevationSensitivity = new SimpleProperty<double>(this, @"ElevationSesitivity");
    myElevationSensitivity.Value = 0.1;
    myMouselookSensitivity = new SimpleProperty<double>(this, @"MouselookSensitivity");
    myMouselookSensitivity.Value = 0.1;
    myOrbitSensitivity = new SimpleProperty<double>(this, @"OrbitSensitivity");
    myOrbitSensitivity.Value = 1;
    myPanSensitivity = new SimpleProperty<double>(this, @"PanSensitivity");
    myPanSensitivity.Value = 1;
    myZoomSensitivity = new SimpleProperty<double>(this, @"ZoomSensitivity");
    myZoomSensitivity.Value = 1;
    myTurnSensitivity = new SimpleProperty<double>(this, @"TurnSensitivity");
    myTurnSensitivity.Value = 0.002;
    myMoveSensitivity = new SimpleProperty<double>(this, @"MoveSensitivity");
    myMoveSensitivity.Value = 0.1;
    myUpVector = new SimpleProperty<Vector3>(this, @"Up");
    myUpVector.Value = new Vector3(0.0, 1.0, 0.0);
    myDerivedUp = new Vector3(0.0, 1.0, 0.0);
    myDirectionVector = new SimpleProperty<Vector3>(this, @"Direction");
    myDirectionVector.Value = new Vector3(0.0, 0.0, -1.0);
    myMode = new SimpleProperty<Mode>(this, @"Mode");
    myMode.Value = Jalnetia.Core.Navigation.Mode.ObjectNavigation;
    myMovementSmoothTime = new SimpleProperty<double>(this, @"MovementSmoothTime");
    myMovementSmoothTime.Value = 0.2;
    myUseSpaceMouseFlag = new SimpleProperty<bool>(this, @"UseSpaceMouse");
    myUseSpaceMouseFlag.Value = true;
    mySpaceMouseSensitivity = new SimpleProperty<double>(this, @"SpaceMouseSensitivity");
    mySpaceMouseSensitivity.Value = 1.0;
    myMapToNumpadButtonsFlag = new SimpleProperty<bool>(this, @"MapToNumpadButtons");
    myMapToNumpadButtonsFlag.Value = false;
    mySavedViewsOverlayFlag = new SimpleProperty<bool>(this, @"CameraViewsOverlay");
    mySavedViewsOverlayFlag.Value = false;
    myMomentanSwitchKeyCombination = new SimpleProperty<KeyCombination>(this, @"MomentanSwitchKeyCombination");
    myMomentanSwitchKeyCombination.Value = new KeyCombination(AcceleratorKeys.None, KeyConstant.Space);
    myCycleKeyCombination = new SimpleProperty<KeyCombination>(this, @"CycleKeyCombination");
    myCycleKeyCombination.Value = new KeyCombination(AcceleratorKeys.Ctrl, KeyConstant.t);
    myShow3DMarkerKey = new SimpleProperty<KeyCombination>(this, @"Show3DMarkerKey");
    myShow3DMarkerKey.Value = new KeyCombination(AcceleratorKeys.None, KeyConstant.F2);
    mySpinKey = new SimpleProperty<KeyCombination>(this, @"SpinKeyCombination");
    mySpinKey.Value = new KeyCombination(AcceleratorKeys.None, KeyConstant.d);
    myStatsLabelKey = new SimpleProperty<KeyCombination>(this, @"StatisticsLabelKeyCombination");
    myStatsLabelKey.Value = new KeyCombination(AcceleratorKeys.None, KeyConstant.F12);
    myUseKeyboardFlag = new SimpleProperty<bool>(this, @"UseKeyboard");
    myUseKeyboardFlag.Value = true;
    myTextFadeTime = new SimpleProperty<double>(this, @"TextFadeTime");
    myTextFadeTime.Value = 1.0;
    myTargetPosition = new SimpleProperty<Vector3>(this, @"TargetPosition");
    myTargetPosition.Value = Vector3.Zero;
    myTargetOrientation = new SimpleProperty<Quaternion>(this, @"TargetOrientation");
    // The target orientation starts as the zero quaternion, not the identity quaternion.
    myTargetOrientation.Value = Quaternion.Zero;
    myAutoTransitionTime = new SimpleProperty<double>(this, @"AutoTransitionTime");
    myAutoTransitionTime.Value = 1.0;  
    mySmoothAutoTransitionFlag = new SimpleProperty<bool>(this, @"SmoothAutoTransition");
    mySmoothAutoTransitionFlag.Value = true;
    myShow3DMarkerFlag = new SimpleProperty<bool>(this, @"Show3DMarker");
    myShow3DMarkerFlag.Value = false;
    myShowAxisWidgetFlag = new SimpleProperty<bool>(this, @"ShowAxisWidget");
    myShowAxisWidgetFlag.Value = false;
    myShowNavigationLabelsFlag = new SimpleProperty<bool>(this, @"ShowNavigationLabels");
    myShowNavigationLabelsFlag.Value = true;
    myShowStatsLabelFlag = new SimpleProperty<bool>(this, @"ShowStatisticsLabel");
    myShowStatsLabelFlag.Value = false;

    myRuntimeOnlyOrbitPoint = new SimpleProperty<Vector3>(this, @"RuntimeOnlyOrbitPoint");
    myRuntimeOnlyOrbitPoint.Value = Vector3.Zero;
  
    myMovementSmootherX = new LinearInterpolator();
    myMovementSmootherY = new LinearInterpolator();
    myTranslationVector = new Vector3();
    myOrbitPoint = Vector3.Zero;
    myLookAtPoint = Vector3.Zero;
    myPositionInterpolator = new EaseInEaseOutVector3Interpolator();
    myOrientationInterpolator = new NlerpInterpolator();
    myCalcThetaRhoFlag = false;
    
    myTheta = 0.0;
    // The camera starts on the equator of the orbit sphere, since rho = PI/2.
    myRho = System.Math.PI / 2.0;
    myRadius = 0.0;
    myOrbitPointChangeX = 0.0;
    myOrbitPointChangeY = 0.0;
    myUpdateOrbitPointFlag = false;
    myLastRadius = 0.0;
    
    CalcLocalRotation();
  }

  /// <summary>
  /// Creates the orbit point cursor, which is a 3D marker meant to show the current orbit point.
  /// </summary>
  /// <param name="aMainScene">
  /// The scene to add the orbit point cursor, it should be the same as the scene containing this navigation node.
  /// </param>
  /// <param name="aRootGroup">
  /// A group node on which the new orbit cursor is attached, typically done in order for the orbit point cursor to be visible.
  /// </param>
  private void CreateOrbitPointCursor(Scene aMainScene, GroupNode aRootGroup) {
    myOrbitPointCursorTransform = new TransformNode();
    myOrbitPointCursorTransform.Id = OrbitPointCursorId;
    myOrbitPointCursorVisibility = new VisibilityNode();
    myOrbitPointCursorVisibility.Id = OrbitPointCursorVisibilityId;
    myOrbitPointCursorVisibility.Visible.Value = Show3DMarker.Value;
    myOrbitPointCursorShape = new ShapeNode();
    myOrbitPointCursorMaterial = new MaterialNode();
    myOrbitPointCursorMaterial.DiffuseColor = myOrbitPointCursorMaterial.AmbientColor = myOrbitPointCursorMaterial.EmissiveColor = ColorRGB.WhiteColor;
    myOrbitPointCursorMesh = new MeshNode();
    myOrbitPointCursorMesh.Mesh = new TypeReference(@"Jalnetia.Core.OrbitCrossGeometryResource");
    aMainScene.AttachNode(myOrbitPointCursorTransform);
    aMainScene.AttachNode(myOrbitPointCursorVisibility);
    aMainScene.AttachNode(myOrbitPointCursorMaterial);
    aMainScene.AttachNode(myOrbitPointCursorMesh);
    aMainScene.AttachNode(myOrbitPointCursorShape);
    myOrbitPointCursorShape.Geometry.Value = new NodeReferenceValue(myOrbitPointCursorMesh, ReferenceType.Scene, ReferenceType.Visual);
    myOrbitPointCursorShape.Material.Value = new NodeReferenceValue(myOrbitPointCursorMaterial, ReferenceType.Scene, ReferenceType.Visual);
    aRootGroup.Children.Add(new NodeReferenceValue(myOrbitPointCursorTransform, ReferenceType.Scene, ReferenceType.Visual));
    myOrbitPointCursorTransform.Properties.Add(new NodeReferenceValue(myOrbitPointCursorVisibility, ReferenceType.Scene, ReferenceType.Property, ReferenceType.Visual));
    myOrbitPointCursorTransform.Children.Add(new NodeReferenceValue(myOrbitPointCursorShape, ReferenceType.Scene, ReferenceType.Visual));
  }

  /// <summary>
  /// Helps to find the first viewport in scene order to this navigation node's scene.
  /// </summary>
  /// <returns>
  /// Returns the first viewport in scene order, else null.
  /// </returns>
  private ViewportNode FindViewport() {
    if (Scene == null) {
      return null;
    }
    foreach (Node n in this.Scene.Nodes) {
      if (n is ViewportNode) {
        return (ViewportNode)n;
      }
    }
    return null;
  }

  private void ShowText(string aText) {
    if (myNavigationTimer == null) {
      return;
    }
    if (TextFadeTime == null) {
      return;
    }
    if (myTextNode == null) {
      return;
    }
    if (!ShowNavigationLabels.Value) {
      return;
    }
    if (myTextNode.Text.Value != aText) {
      myTextNode.Text.Value = aText;
    }
    if (!myTextNode.Visible.Value) {
      myTextNode.Visible.Value = true;
    }
    myTextEndTime = myNavigationTimer.Time + TextFadeTime.Value;
  }

  protected override void OnPropertyChanged(NodePropertyChangedEventArgs e) {
    if (e.PropertyName == @"CameraViewsOverlay") {
      if (myTrigBar != null) {
        if (CameraViewsOverlay.Value) {
          // The trigger bar is added to or removed from the container by reference, so toggling
          // the overlay keeps a single bar instance.
          if (!myContainer.Children.Contains(myTrigBarRef)) {
            myContainer.Children.Add(myTrigBarRef);
          }
        }
        else {
          if (myContainer.Children.Contains(myTrigBarRef)) {
            myContainer.Children.Remove(myTrigBarRef);
          }
        }
        IncrementVisualAge();
      }
    }
    else if (e.PropertyName == @"ShowAxisWidget") {
      if (myAxisWidgetNode != null) {
        myAxisWidgetNode.Visible.Value = ShowAxisWidget.Value;
        IncrementVisualAge();
      }
    }
    else if (e.PropertyName == @"ShowStatisticsLabel") {
      if (myStatsLabel != null) {
        myStatsLabel.Visible.Value = ShowStatisticsLabel.Value;
      }
    }
    else if (e.PropertyName == @"Show3DMarker") {
      Update3DMarker();
      IncrementVisualAge();
    }
    else if (e.PropertyName == @"Mode") {
      // Switching to World is undone here when world navigation is not available. Setting Mode
      // again raises this handler a second time, and that nested call takes the object-mode path.
      if (!myWorldNavigationAvailableFlag.Value) {
        // This reverts the mode only; the label and ModeCycledEvent are skipped.
        if (this.myMode.Value == Jalnetia.Core.Navigation.Mode.WorldNavigation) {
          this.myMode.Value = Jalnetia.Core.Navigation.Mode.ObjectNavigation;
        }
        return;
      }
      if (this.myMode.Value == Jalnetia.Core.Navigation.Mode.ObjectNavigation) {
        ShowText("Orbit");
      }
      else {
        ShowText("Walk");
      }
      // Setting Mode directly does the same orbit-point setup as Swap(true).
      if (myMode.Value == Jalnetia.Core.Navigation.Mode.ObjectNavigation) {
        SetNewOrbitPoint();
        myCalcThetaRhoFlag = true;
      }
      if (this.ModeCycledEvent != null) {
        this.ModeCycledEvent(this, new CycleNavModeEventArgs(this.myMode.Value));
      }
    }
    else if (e.PropertyName == @"WorldNavigationAvailable") {
      if (!myWorldNavigationAvailableFlag.Value) {
        if (this.myMode.Value == Jalnetia.Core.Navigation.Mode.WorldNavigation) {
          this.myMode.Value = Jalnetia.Core.Navigation.Mode.ObjectNavigation;
        }
      }
    }
    else if (e.PropertyName == @"Direction" || e.PropertyName == @"Up") {
      // The Up and Direction properties are still null while Init is creating them, and change
      // events can arrive before both exist.
      if (this.Up != null && this.Direction != null) {
        CalcLocalRotation();
      }
    }
    base.OnPropertyChanged(e);
  }  

  /// <summary>
  /// Helper code for calculating the local rotation of this navigation node.
  /// </summary>
  private void CalcLocalRotation() {
    // The configured up vector is made perpendicular to the direction vector by removing its
    // component along that direction, so the up, right and direction axes form an orthonormal
    // frame even when the two properties are set at an angle. Example: up (0,1,0) and direction
    // (0,0,-1) give a dot product of 0, so the up vector stays (0,1,0), and the cross product at
    // the next step gives a right axis of (1,0,0). If up is parallel to direction, the projection
    // becomes the zero vector and the frame cannot be formed.
    myDerivedUp = myUpVector.Value - Vector3.DotProduct((myUpVector.Value), (myDirectionVector.Value))/(myDirectionVector.Value).LengthSqr()*(myDirectionVector.Value);
    myDerivedUp = myDerivedUp.Normalize();
    Vector3 aZ = myDirectionVector.Value.Normalize();
    myXAxis = Vector3.CrossProduct(aZ, myDerivedUp);

    Matrix3 m = Matrix3.CreateFromColumns(myXAxis, myDerivedUp, aZ);
    myLocalTransform = new Matrix4(m);
  }

  /// <summary>
  /// Swaps a navigation node between World and Object modes.
  /// </summary>
  /// <param name="aSetNewOrbitPointFlag">
  /// Set to true if you wish to recalculate the orbit point upon swap.
  /// </param>
  /// <returns>
  /// True if succesfully swapped.
  /// </returns>
  public bool Swap(bool aSetNewOrbitPointFlag) {
    // When world navigation is disabled, any swap request forces object mode and reports failure.
    if (!myWorldNavigationAvailableFlag.Value) {
      myMode.Value = Jalnetia.Core.Navigation.Mode.ObjectNavigation;
      return false;
    }
    
    if (this.myMode.Value == Jalnetia.Core.Navigation.Mode.ObjectNavigation) {
      this.myMode.Value = Jalnetia.Core.Navigation.Mode.WorldNavigation;
      ShowText("Walk");
    }
    else {
      this.myMode.Value = Jalnetia.Core.Navigation.Mode.ObjectNavigation;
      ShowText("Orbit");
    }

    // The new orbit point is picked at screen centre, and theta and rho are rebuilt, so orbiting
    // starts from the camera's present pose.
    if (myMode.Value == Jalnetia.Core.Navigation.Mode.ObjectNavigation) {
      if (aSetNewOrbitPointFlag) {
        SetNewOrbitPoint();
        myCalcThetaRhoFlag = true;
      }
    }
  
    // Replaying the held button lets a drag started in one mode continue as the matching action in
    // the other.
    if (myLastMouseEvent != null) {
      if (aSetNewOrbitPointFlag) {
        WindowManagerService_ButtonDownEvent(null, myLastMouseEvent);
      }
    }
    
    return true;
  }

  /// <summary>
  /// Sets a new orbit point under the specified cursor position.
  /// </summary>
  /// <param name="aCursorXPos">
  /// The cursor x-position over which to place the new orbit point.
  /// </param>
  /// <param name="aCursorYPos">
  /// The cursor y-position over which to place the new orbit point.
  /// </param>
  public void SetNewOrbitPoint(int aCursorXPos, int aCursorYPos) {
    if (LockOrbitPoint.Value) {
      return;
    }
    ViewportNode aViewport = FindViewport();
    if (aViewport != null) {
      HitCollection aHitCollection = IntersectService.Instance.Pick(aCursorXPos, aCursorYPos, aViewport);
      // Only the first hit is used, which is assumed to be the nearest. Picking a point while in
      // walk mode switches to orbit mode first.
      if (aHitCollection.Count > 0) {
        foreach (Hit hit in aHitCollection) {
          if (myMode.Value != Jalnetia.Core.Navigation.Mode.ObjectNavigation) {
            Swap(false);
          }
          myOrbitPoint = myLookAtPoint = hit.WorldIntersectPoint;
          // This flag makes the next tick animate to the new orbit point instead of jumping there.
          myNewOrbitPointSetFlag = true;
          myCalcThetaRhoFlag = true;
          break;
        }
      }
    }
  }

  public void SetNewOrbitPoint() {
    if (LockOrbitPoint.Value) {
      return;
    }
    if (this.Mode.Value != Jalnetia.Core.Navigation.Mode.ObjectNavigation) {
      return;
    }
    // The pick is made at screen centre. If it throws, the render graphs are synchronized and the
    // pick is tried again until it succeeds.
    HitCollection aHitCollection = null;
    ViewportNode aViewport = FindViewport();
    if (aViewport != null) {
      bool working = true;
      while(working) {
        try {
          aHitCollection = IntersectService.Instance.Pick (
            WindowManagerService.Instance.MainWindow.Width / 2,
            WindowManagerService.Instance.MainWindow.Height / 2,
            aViewport);
          working = false;
        }
        catch (Exception) {
          RenderService.Instance.SynchronizeGraphs ();
        }
      }
      if (aHitCollection.Count > 0) {
        foreach (Hit hit in aHitCollection) {
          myOrbitPoint = myLookAtPoint = hit.WorldIntersectPoint;
          break;
        }
      }
      else {
        myUpdateOrbitPointFlag = true;
      }
    }
  }

  /// <summary>
  /// Sets the new orbit point to the value set by RuntimeOnlyOrbitPoint.
  /// </summary>
  public void PreviewRuntimeOrbitPoint() {
    if (myMode.Value != Jalnetia.Core.Navigation.Mode.ObjectNavigation) {
      Swap(false);
    }
    // Unlike picking, this does not set myCalcThetaRhoFlag, so the old angles are used when the
    // transition target is computed.
    myOrbitPoint = myLookAtPoint = RuntimeOnlyOrbitPoint.Value;
    myNewOrbitPointSetFlag = true;
  }

  /// <summary>
  /// Use this method to show or hide the on-screen overlays of this navigation node.
  /// </summary>
  /// <param name="aFlag">
  /// Set to true to hide or false to show.
  /// </param>
  public void HideOverlays(bool aFlag) {
    myScreenNode.Visible.Value = !aFlag;
  }

  /// <summary>
  /// Starts an animation to move the camera.
  /// When finished this navigation node's Navigated event (if any) fires if SendEvents is true.
  /// </summary>
  /// <param name="aSendEventsFlag">Set SendEvents to true if you wish for this navigation node to send NavigationEvents during automatic animation.</param>
  /// <returns>Returns false if the animation could not be started.</returns>
  public bool StartAutoTransition(bool aSendEventsFlag) {
    // Both interpolators must accept the setup. If either refuses, the state is left unchanged and
    // false is returned. When SmoothAutoTransition is false, the camera snaps to the target and
    // both events are raised at once.
    if (mySmoothAutoTransitionFlag.Value) {
      if (!myPositionInterpolator.Setup(this.Transform.Translation, myTargetPosition.Value, myAutoTransitionTime.Value)) {
        return false;
      }
      if (!myOrientationInterpolator.Setup(this.Transform.Rotation.GetQuaternion(), myTargetOrientation.Value, myAutoTransitionTime.Value)) {
        return false;
      }
      if (aSendEventsFlag) {
        myNavState = NavState.AutoWithEvents;
      }
      else {
        myNavState = NavState.Auto;
      }
      if (NavigatingEvent != null) {
        if  (aSendEventsFlag) {
          NavigatingEvent(this, new NavigationEventArgs(Transform));
        }
      }
    }
    else {
      if (NavigatingEvent != null) {
        if  (aSendEventsFlag) {
          NavigatingEvent(this, new NavigationEventArgs(Transform));
        }
      }
      Transform = new Transform(myTargetPosition.Value, new Rotation(myTargetOrientation.Value));
      if (NavigatedEvent != null) {
        if (aSendEventsFlag) {
          NavigatedEvent(this, new NavigationEventArgs(Transform));
        }
      }      
    }
    return true;
  }

  /// <summary>
  /// Certain plugins may need to access the orbit point and camera. 
  /// For instance, to achieve camera constraints or sudo-constraints.
  /// This method exposes the current rho value.
  /// </summary>
  /// <returns>A double value.</returns>
  public double GetCurrentRho() {
    return myRho;
  }

  /// <summary>
  /// Certain plugins may need to access the orbit point and camera. 
  /// For instance, to achieve camera constraints or sudo-constraints.
  /// This method exposes the current radius value.
  /// </summary>
  /// <returns>A double value.</returns>
  public double GetCurrentRadius() {
    return myCurrentRadius;
  }

  /// <summary>
  /// Toggles spinning of the camera around the orbit point.
  /// </summary>
  public void Spin() {
    // Calling this again stops the spin. Starting a spin from walk mode first switches to orbit
    // and picks a new orbit point.
    if (myNavState == NavigationNode.NavState.Spinning) {
      myNavState = NavigationNode.NavState.None;
    }
    else {
      if (myMode.Value != Jalnetia.Core.Navigation.Mode.ObjectNavigation) {
        Swap(true);
      }
      myNavState = NavigationNode.NavState.Spinning;
    }
  }

  /// <summary>
  /// This method synchronizes the trigbar with the views held by this navigation node.
  /// </summary>
  public void SyncTrigBar() {
    foreach (Node n in this.VisualChildren) {
      if (n is SceneViewingPoseNode) {
        string aName = n.Name;
        int aNameInt;
        // Pose names must have an integer from the fifth character on, and that integer becomes
        // the slot id. Example: "Cam_12" gives slot 12. A name that does not match throws.
        if (!System.Int32.TryParse(aName.Substring(4), out aNameInt)) { // Expect names like CamN or PoseN where N is an int.
          throw new System.InvalidOperationException(aName + @" = invalid name of SceneViewingPoseNode");
        }
        (n as SceneViewingPoseNode).GuiName = @"View "+aNameInt;
        (n as SceneViewingPoseNode).SlotId = aNameInt;
        (n as SceneViewingPoseNode).PoseNodeTriggedEvent += SceneViewingNode_PoseNodeTriggedEvent;
      }
    }
    // delete non existing reference in TrigBar
    {
      // The trigger bar's items are synced with this node's property references. Missing ones are
      // added as clones, which keeps existing items in their order, and ones no longer present are
      // removed afterwards so the collection is not changed while it is being looped over.
      List<Reference> aListOfReferencesToDelete = new List<Reference>();
      {
        bool isContaining = false;
        foreach (Reference aRef in this.Properties) {
          isContaining = false;
          foreach (Reference aTriggableRef in myTrigBar.Triggables) {
            if (aRef.Target == aTriggableRef.Target) {
              isContaining = true;
              break;
            }
          }
          if (!isContaining) {
            //only clone new properties, as this preserves order
            myTrigBar.Triggables.Add((Reference)aRef.Clone());
          }
        }
        foreach (Reference aTriggableRef in myTrigBar.Triggables) {
          isContaining = false;
          foreach (Reference aRef in this.Properties) {
            if (aTriggableRef.Target == aRef.Target) {
              isContaining = true;
              break;
            }
          }
          if (!isContaining) {
            aListOfReferencesToDelete.Add(aTriggableRef);
          }
        }
        foreach (Reference aRef in aListOfReferencesToDelete) {
          myTrigBar.Triggables.Remove(aRef);
        }
      }
    }
  }

  /// <summary>
  /// Sets the camera to immediately move to the specified position.
  /// </summary>
  /// <param name="aTransform">Stores a reference to the transform of the new position to move to.</param>
  /// <param name="aSendEventsFlag">Determines whether or not to send navigation events to clients of the event system.</param> 
  public void SetCameraPosition(Transform aTransform, bool aSendEventsFlag) {
    // Saved poses are played back in walk mode. If the mode cannot change, because world
    // navigation is unavailable, the pose is ignored.
    if (myMode.Value == Jalnetia.Core.Navigation.Mode.ObjectNavigation) { 
      if (!Swap(false)) {
        return;
      }
    }
    myTargetPosition.Value = aTransform.Translation;
    myTargetOrientation.Value = aTransform.Rotation.GetQuaternion();
    StartAutoTransition(aSendEventsFlag);
  }

  /// <summary>
  /// Sets the camera's current transform to a previously saved transform based on its slot id.
  /// </summary>
  /// <param name="aSlotId">
  /// The slot id of the saved camera position.
  /// </param>
  public void SetSavedCameraPosition(int aSlotId) {
    if (myTrigBar != null) {
      myTrigBar.Trig(aSlotId);
    }
  }

  /// <summary>
  /// Returns the camera's normalized up vector.
  /// </summary>
  /// <returns>
  /// Returns a Vector3 that is the camera's normalized up vector.
  /// </returns>
  public Vector3 GetNormalizedUpVector() {
    CalcLocalRotation();
    return myDerivedUp;
  }

  /// <summary>
  /// Returns the camera's normalized direction vector.
  /// </summary>
  /// <returns>
  /// Returns the camera's normalized direction vector.
  /// </returns>
  public Vector3 GetNormalizedDirectionVector() {
    return myDirectionVector.Value.Normalize();
  }

  /// <summary>
  /// Returns the camera's normalized right vector.
  /// </summary>
  /// <returns>
  /// Returns the camera's normalized right vector.
  /// </returns>
  public Vector3 GetNormalizedRightVector() {
    CalcLocalRotation();
    return myXAxis;
  }

  #endregion

  #region IDisposable Implementation

  protected override void Dispose(bool disposing) {
    if (!this.disposed) {
      if (disposing) {
        if (myOrbitPointCursorVisibility != null) myOrbitPointCursorVisibility.Dispose();
        if (myBnTexture != null) myBnTexture.Dispose();
        if (myOrbitPointCursorMesh != null) myOrbitPointCursorMesh.Dispose();
        if (myOrbitPointCursorShape != null) myOrbitPointCursorShape.Dispose();
        if (myIbnTexture != null) myIbnTexture.Dispose();
        if (myBnMdMaterial != null) myBnMdMaterial.Dispose();
        if (myTbTexture != null) myTbTexture.Dispose();
        if (myIbnpMaterial != null) myIbnpMaterial.Dispose();
        if (myIbnpTexture != null) myIbnpTexture.Dispose();
        if (myContainer != null) myContainer.Dispose();
        if (myTrigBar != null) myTrigBar.Dispose();
        if (myBnMdTexture != null) myBnMdTexture.Dispose();
        if (myTbMaterial != null) myTbMaterial.Dispose();
        if (myBnMaterial != null) myBnMaterial.Dispose();
        if (myOrbitPointCursorTransform != null) myOrbitPointCursorTransform.Dispose();
        if (myOrbitPointCursorMaterial != null) myOrbitPointCursorMaterial.Dispose();
        if (myIbnMaterial != null) myIbnMaterial.Dispose();
      }

      this.disposed = true;
    }
    base.Dispose(disposing);
  }
  #endregion
  #region Event Handlers
  protected override bool OnStart() {
    // The FOV is read once at start and feeds the zoom and pan speed.
    GetCameraFov(out myHorizontalFov, out myVerticalFov);

    // Navigation starts orbiting around RuntimeOnlyOrbitPoint.
    myOrbitPoint = myLookAtPoint = RuntimeOnlyOrbitPoint.Value;

    SimulationService.Instance.Tick += new EventHandler<TickEventArgs>(this.Tick);
    // Handlers are registered at EventPriority.BelowNormal. OnPause and OnStop remove them by building equal
    // handler objects.
    WindowManagerService.Instance.CursorMoveEvent += new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_MoveEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.LeftButtonClickedEvent += new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonReleasedEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.LeftButtonDownEvent += new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonDownEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.MiddleButtonClickedEvent += new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonReleasedEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.MiddleButtonDownEvent += new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonDownEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.RightButtonClickedEvent += new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonReleasedEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.RightButtonDownEvent += new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonDownEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.MainWindow.WindowSizeChanged += MainWindow_WindowSizeChanged;
    if (myNavigationTimer == null) {
      myNavigationTimer = new Timer(SimulationService.Instance.Clock);
    }

    if (PeripheralService.Instance.SpaceMouse != null) {
      PeripheralService.Instance.SpaceMouse.SpacemouseMoveEvent += SpaceMouse_SpacemouseMoveEvent;
      PeripheralService.Instance.SpaceMouse.SpacemousePressEvent += SpaceMouse_SpacemousePressEvent;
    }
    PeripheralService.Instance.Keyboard.KeyboardPressEvent += Keyboard_KeyboardPressEvent;
    PeripheralService.Instance.Keyboard.KeyboardReleaseEvent += Keyboard_KeyboardReleaseEvent;
    PeripheralService.Instance.Mouse.MouseMoveEvent += Mouse_MouseMoveEvent;
    
    // The marker and overlay nodes are created only when they are missing, so a restart after a
    // pause reuses them. OnStop deletes them and sets them to null, so a later start creates them
    // again.
    if (myOrbitPointCursorTransform == null) {
      CreateOrbitPointCursor(this.Scene, this.Scene.Root);
    }
    Update3DMarkerVisibility();


    if (myScreenNode == null) {
      Deployment.AssemblyLoader.Instance.Load(@"Jalnetia.Core.DefaultSkin");
      myScreenNode = (ScreenNode)this.Scene.CreateNode(typeof(ScreenNode), @"__sceneviewing_sn__");
      myScreenNode.Position.Value = new Vector2(0,0);
      myScreenNode.Size.Value = new Vector2(1,1);
      this.Scene.Root.Children.Add(new NodeReferenceValue(myScreenNode, ReferenceType.Visual, ReferenceType.Scene));

      // create statistics label on screen
      myStatsLabel = (StatisticsLabelNode)this.Scene.CreateNode(typeof(StatisticsLabelNode), @"__sceneviewing_stats__");
      myStatsLabel.OverlayPosition.Value = StatisticsOverlayPosition.TopLeftCorner;
      myStatsLabel.Color.Value = ColorRGBA.WhiteColor;
      myStatsLabel.MouseoverColor.Value = ColorRGBA.WhiteColor;
      myStatsLabel.Visible.Value = ShowStatisticsLabel.Value;
      myScreenNode.Children.Add(Reference.CreateVisualScene(myStatsLabel));

      // create axis widget
      myAxisWidgetNode = (AxisWidgetNode)this.Scene.CreateNode(typeof(AxisWidgetNode), @"__sceneviewing_awn__");
      myAxisWidgetNode.Visible.Value = ShowAxisWidget.Value;
      myAxisWidgetNode.Enabled.Value = true;
      myAxisWidgetNode.AbsoluteXAxisCoordinates.Value = true;
      myAxisWidgetNode.AbsoluteYAxisCoordinates.Value = true;
      // The axis widget sits 64 px in from the bottom-right corner, and
      // MainWindow_WindowSizeChanged moves it when the window is resized.
      myAxisWidgetNode.Position.Value = new Vector2(WindowManagerService.Instance.MainWindow.Width-64, WindowManagerService.Instance.MainWindow.Height-64);
      myAxisWidgetNode.Size.Value = new Vector2(32, 32);
      myAxisWidgetNode.CameraTransform = this;
      myScreenNode.Children.Add(new NodeReferenceValue(myAxisWidgetNode, ReferenceType.Visual, ReferenceType.Scene));

      // create 2D text node
      myTextNode = (TextlabelNode)this.Scene.CreateNode(typeof(TextlabelNode), @"__sceneviewing_ln__");
      myTextNode.Position.Value = new Vector2(0.5, 0.5); //center
      myTextNode.Size.Value = new Vector2(1.0, 1.0);
      myTextNode.Text.Value = @"";
      myTextNode.FontHeight.Value = 48;
      myTextNode.Color.Value = new ColorRGBA(1.0f, 1.0f, 1.0f, 1.0f);
      myTextNode.MouseoverColor.Value = new ColorRGBA(1.0f, 1.0f, 1.0f, 1.0f);
      myTextNode.Alignment.Value = TextAlignment.CenterCenter;
      myTextNode.Visible.Value = false;
      myScreenNode.Children.Add(new NodeReferenceValue(myTextNode, ReferenceType.Visual, ReferenceType.Scene));

      myContainer = new TriggerBarContainerNode();
      myContainer.Id = NavigationNode.TrigBarContainerId;
      myContainer.ContainerPosition.Value = TriggerBarContainerPosition.Bottom;
      this.Scene.AttachNode(myContainer);
      myScreenNode.Children.Add(Reference.CreateVisualScene(myContainer));

      // initialize material for triggerbar plugin
      myTbMaterial = new MaterialNode(@"MyTriggerbarMaterial");
      this.Scene.AttachNode(myTbMaterial);              
      myTbMaterial.EmissiveColor = new ColorRGB(1.0f, 1.0f, 1.0f);
      myTbMaterial.DiffuseColor = myTbMaterial.EmissiveColor;
      myTbMaterial.AmbientColor = myTbMaterial.EmissiveColor;
      myTbMaterial.SpecularColor = myTbMaterial.EmissiveColor;      

      // initialize texture for triggerbar plugin
      myTbTexture = new TextureNode(@"MyTriggerbarTexture");
      this.Scene.AttachNode(myTbTexture);
      myTbTexture.Image = new TypeReference(@"Jalnetia.Core.DefaultSkin.trigbar_bgResource");
      myTbMaterial.DiffuseTexture.Value = new NodeReferenceValue(myTbTexture, ReferenceType.Scene, ReferenceType.Visual);

      // initialize material for button plugin   
      myBnMaterial = new MaterialNode(@"MyButtonMaterial");
      this.Scene.AttachNode(myBnMaterial);
      myBnMaterial.EmissiveColor = new ColorRGB(1.0f, 1.0f, 1.0f);
      myBnMaterial.DiffuseColor = myBnMaterial.EmissiveColor;
      myBnMaterial.AmbientColor = myBnMaterial.EmissiveColor;
      myBnMaterial.SpecularColor = myBnMaterial.EmissiveColor;

      // initialize texture for button plugin
      myBnTexture = new TextureNode(@"MyButtonTexture");
      this.Scene.AttachNode(myBnTexture);
      myBnTexture.Image = new TypeReference(@"Jalnetia.Core.DefaultSkin.button_idleResource");
      myBnMaterial.DiffuseTexture.Value = new NodeReferenceValue(myBnTexture, ReferenceType.Scene, ReferenceType.Visual);

      // initialize material for mouse down event from button plugin   
      myBnMdMaterial = new MaterialNode(@"MyButtonMdMaterial");
      this.Scene.AttachNode(myBnMdMaterial);
      myBnMdMaterial.EmissiveColor = new ColorRGB(1.0f, 1.0f, 1.0f);
      myBnMdMaterial.DiffuseColor = myBnMdMaterial.EmissiveColor;
      myBnMdMaterial.AmbientColor = myBnMdMaterial.EmissiveColor;
      myBnMdMaterial.SpecularColor = myBnMdMaterial.EmissiveColor;

      // initialize texture for mouse down event from button plugin
      myBnMdTexture = new TextureNode(@"MyButtonMdTexture");
      this.Scene.AttachNode(myBnMdTexture);
      myBnMdTexture.Image = new TypeReference(@"Jalnetia.Core.DefaultSkin.button_pressedResource");
      myBnMdMaterial.DiffuseTexture.Value = new NodeReferenceValue(myBnMdTexture, ReferenceType.Scene, ReferenceType.Visual);

      // initialize material for IconButtonNode  
      myIbnMaterial = new MaterialNode(@"MyIconButtonMaterial");
      this.Scene.AttachNode(myIbnMaterial);
      myIbnMaterial.EmissiveColor = new ColorRGB(1.0f, 1.0f, 1.0f);
      myIbnMaterial.DiffuseColor = myIbnMaterial.EmissiveColor;
      myIbnMaterial.AmbientColor = myIbnMaterial.EmissiveColor;
      myIbnMaterial.SpecularColor = myIbnMaterial.EmissiveColor;

      // initialize texture for IconButtonNode
      myIbnTexture = new TextureNode(@"MyIconButtonTexture");
      this.Scene.AttachNode(myIbnTexture);
      myIbnTexture.Image = new TypeReference(@"Jalnetia.Core.DefaultSkin.cam_icon_idleResource");
      myIbnMaterial.DiffuseTexture.Value = new NodeReferenceValue(myIbnTexture, ReferenceType.Scene, ReferenceType.Visual);

      // initialize material for pinned IconButtonNode
      myIbnpMaterial= new MaterialNode(@"MyIconButtonPinnedMaterial");
      this.Scene.AttachNode(myIbnpMaterial);
      myIbnpMaterial.EmissiveColor = new ColorRGB(1.0f, 1.0f, 1.0f);
      myIbnpMaterial.DiffuseColor = myIbnpMaterial.EmissiveColor;
      myIbnpMaterial.AmbientColor = myIbnpMaterial.EmissiveColor;
      myIbnpMaterial.SpecularColor = myIbnpMaterial.EmissiveColor;

      // initialize texture for pinned IconButtonNode
      myIbnpTexture = new TextureNode(@"MyIconButtonPinnedTexture");
      this.Scene.AttachNode(myIbnpTexture);
      myIbnpTexture.Image = new TypeReference(@"Jalnetia.Core.DefaultSkin.cam_icon_pinned_idleResource");
      myIbnpMaterial.DiffuseTexture.Value = new NodeReferenceValue(myIbnpTexture, ReferenceType.Scene, ReferenceType.Visual);

      // initialize trigbar
      myTrigBar = new TriggerBarNode();
      myTrigBar.Id = NavigationNode.TrigBarId;
      myTrigBar.MaxNumButtons.Value = 9;
      myTrigBar.ButtonFontSize.Value = 16;
      myTrigBar.ButtonTextColor.Value = new ColorRGBA(0, 0, 0, 1.0f);
      myTrigBar.Material.Value = new NodeReferenceValue(myTbMaterial, ReferenceType.Scene, ReferenceType.Visual);
      myTrigBar.ButtonMaterial.Value = new NodeReferenceValue(myBnMaterial, ReferenceType.Scene, ReferenceType.Visual);
      myTrigBar.ButtonMousedownMaterial.Value = new NodeReferenceValue(myBnMdMaterial, ReferenceType.Scene, ReferenceType.Visual);
      myTrigBar.IconButtonMaterial.Value = new NodeReferenceValue(myIbnMaterial, ReferenceType.Scene, ReferenceType.Visual);
      myTrigBar.IconButtonPinnedMaterial.Value = new NodeReferenceValue(myIbnpMaterial, ReferenceType.Scene, ReferenceType.Visual);

      this.Scene.AttachNode(myTrigBar);
      myTrigBarRef = Reference.CreateVisualScene(myTrigBar);
      myTrigBar.Visible.Value = true;
      // The bar is created every time, but it is placed in the container only when the overlay is
      // enabled. Toggling CameraViewsOverlay later adds or removes it.
      if (CameraViewsOverlay.Value &&
          !myContainer.Children.Contains(myTrigBarRef)) {
        myContainer.Children.Add(myTrigBarRef);
      }
      SyncTrigBar();
    }

    // This is raised on every start, so listeners can re-add their custom content to a container
    // that may have been recreated.
    if (TriggerBarContainerRecreatedEvent != null) {
      TriggerBarContainerRecreatedEvent(this, EventArgs.Empty);
    }
    return base.OnStart();
  }

  protected override bool OnPause() {
    SimulationService.Instance.Tick -= new EventHandler<TickEventArgs>(this.Tick);
    WindowManagerService.Instance.CursorMoveEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_MoveEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.LeftButtonClickedEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonReleasedEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.LeftButtonDownEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonDownEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.MiddleButtonClickedEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonReleasedEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.MiddleButtonDownEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonDownEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.RightButtonClickedEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonReleasedEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.RightButtonDownEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonDownEvent), EventPriority.BelowNormal);

    WindowManagerService.Instance.MainWindow.WindowSizeChanged -= MainWindow_WindowSizeChanged;

    if (PeripheralService.Instance.SpaceMouse != null) {
      PeripheralService.Instance.SpaceMouse.SpacemouseMoveEvent -= SpaceMouse_SpacemouseMoveEvent;
      PeripheralService.Instance.SpaceMouse.SpacemousePressEvent -= SpaceMouse_SpacemousePressEvent;
    }
    PeripheralService.Instance.Keyboard.KeyboardPressEvent -= Keyboard_KeyboardPressEvent;
    PeripheralService.Instance.Keyboard.KeyboardReleaseEvent -= Keyboard_KeyboardReleaseEvent;
    PeripheralService.Instance.Mouse.MouseMoveEvent -= Mouse_MouseMoveEvent;
    
    return base.OnPause();
  }

  protected override bool OnStop() {
    SimulationService.Instance.Tick -= new EventHandler<TickEventArgs>(this.Tick);
    WindowManagerService.Instance.CursorMoveEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_MoveEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.LeftButtonClickedEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonReleasedEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.LeftButtonDownEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonDownEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.MiddleButtonClickedEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonReleasedEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.MiddleButtonDownEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonDownEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.RightButtonClickedEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonReleasedEvent), EventPriority.BelowNormal);
    WindowManagerService.Instance.RightButtonDownEvent -= new PriorityEventHandler(new EventHandler<MouseEventArgs>(this.WindowManagerService_ButtonDownEvent), EventPriority.BelowNormal);

    WindowManagerService.Instance.MainWindow.WindowSizeChanged -= MainWindow_WindowSizeChanged;

    if (PeripheralService.Instance.SpaceMouse != null) {
      PeripheralService.Instance.SpaceMouse.SpacemouseMoveEvent -= SpaceMouse_SpacemouseMoveEvent;
      PeripheralService.Instance.SpaceMouse.SpacemousePressEvent -= SpaceMouse_SpacemousePressEvent;
    }
    PeripheralService.Instance.Keyboard.KeyboardPressEvent -= Keyboard_KeyboardPressEvent;
    PeripheralService.Instance.Keyboard.KeyboardReleaseEvent -= Keyboard_KeyboardReleaseEvent;
    PeripheralService.Instance.Mouse.MouseMoveEvent -= Mouse_MouseMoveEvent;

    // This is raised before the container is deleted, so listeners can still remove their content
    // from it.
    if (TriggerBarContainerInvalidatedEvent != null) {
      TriggerBarContainerInvalidatedEvent(this, EventArgs.Empty);
    }
    if (myScreenNode != null) {
      this.Scene.DeleteNode(myScreenNode);
      myScreenNode = null;
    }
    if (myContainer != null) {
      this.Scene.DeleteNode(myContainer);
      myContainer = null;
    }
    if (myTrigBar != null) {
      this.Scene.DeleteNode(myTrigBar);
      myTrigBar = null;
    }
    if (myAxisWidgetNode != null) {
      this.Scene.DeleteNode(myAxisWidgetNode);
      myAxisWidgetNode = null;
    }
    if (myTextNode != null) {
      this.Scene.DeleteNode(myTextNode);
      myTextNode = null;
    }
    if (myTbMaterial != null) {
      this.Scene.DeleteNode(myTbMaterial);
      myTbMaterial = null;
    }
    if (myTbTexture != null) {
      this.Scene.DeleteNode(myTbTexture);
      myTbTexture = null;
    }
    if (myBnMaterial != null) {
      this.Scene.DeleteNode(myBnMaterial);
      myBnMaterial = null;
    }
    if (myBnTexture != null) {
      this.Scene.DeleteNode(myBnTexture);
      myBnTexture = null;
    }
    if (myBnMdMaterial != null) {
      this.Scene.DeleteNode(myBnMdMaterial);
      myBnMdMaterial = null;
    }
    if (myBnMdTexture != null) {
      this.Scene.DeleteNode(myBnMdTexture);
      myBnMdTexture = null;
    }
    if (myIbnMaterial != null) {
      this.Scene.DeleteNode(myIbnMaterial);
      myIbnMaterial = null;
    }
    if (myIbnTexture != null) {
      this.Scene.DeleteNode(myIbnTexture);
      myIbnTexture = null;
    }
    if (myIbnpMaterial != null) {
      this.Scene.DeleteNode(myIbnpMaterial);
      myIbnpMaterial = null;
    }
    if (myIbnpTexture != null) {
      this.Scene.DeleteNode(myIbnpTexture);
      myIbnpTexture = null;
    }
    if (myOrbitPointCursorMaterial != null) {
      this.Scene.DeleteNode(myOrbitPointCursorMaterial);
      myOrbitPointCursorMaterial = null;
    }
    if (myOrbitPointCursorMesh != null) {
      this.Scene.DeleteNode(myOrbitPointCursorMesh);
      myOrbitPointCursorMesh = null;
    }
    if (myOrbitPointCursorShape != null) {
      this.Scene.DeleteNode(myOrbitPointCursorShape);
      myOrbitPointCursorShape = null;
    }
    if (myOrbitPointCursorTransform != null) {
      this.Scene.DeleteNode(myOrbitPointCursorTransform);
      myOrbitPointCursorTransform = null;
    }
    if (myOrbitPointCursorVisibility != null) {
      this.Scene.DeleteNode(myOrbitPointCursorVisibility);
      myOrbitPointCursorVisibility = null;
    }    
    return base.OnStop();
  }

  private void MainWindow_WindowSizeChanged(object sender, WindowSizeChangedEventArgs e) {
    if (myAxisWidgetNode != null) {
      myAxisWidgetNode.Position.Value = new Vector2(e.Width - 64, e.Height - 64);
    }
  }

  private void WindowManagerService_ButtonDownEvent(object sender, MouseEventArgs e) {
    if (CurrentRunState != RunStateSystem.RunState.Started) {
      return;
    }
    if (e.Handled) {
      return;
    }
    // The match needs the same button and the exact Ctrl and Shift states. The default binding is
    // middle button with Shift.
    bool aSetOrbitPointFlag = e.Button == SetOrbitPointButton.Value.myMouseButton &&
    e.CtrlButtonState == SetOrbitPointButton.Value.myCtrlState &&
    e.ShiftButtonState == SetOrbitPointButton.Value.myShiftState;
    // During an automatic transition, only the set-orbit-point combination is accepted. Any other
    // button is ignored so it cannot cancel the animation.
    if (myNavState == NavState.Auto ||
        myNavState == NavState.AutoWithEvents) {
      if (!aSetOrbitPointFlag) {
        return;
      }
    }

    // The event is stored so Swap can replay it when the mode changes mid-drag, which lets the
    // held button start the matching action in the new mode.
    myLastMouseEvent = e;
    myNavState = NavState.None;
    if (aSetOrbitPointFlag) {
      SetNewOrbitPoint(e.CursorXPosition, e.CursorYPosition);
      return;
    }

    // All bindings are checked in order, so when two actions share a button and modifiers, the
    // last one checked wins. With the defaults, Left is both walk and orbit, and the Mode property
    // decides which one applies.
    switch (e.Button) {
      case MouseButton.Left:
        if (this.myMode.Value == Jalnetia.Core.Navigation.Mode.WorldNavigation) {
          if (WalkButton.Value.myMouseButton == MouseButton.Left &&
              WalkButton.Value.myCtrlState == e.CtrlButtonState &&
              WalkButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Moving;
          }
          if (MouselookButton.Value.myMouseButton == MouseButton.Left &&
              MouselookButton.Value.myCtrlState == e.CtrlButtonState &&
              MouselookButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Mouselooking;
          }
          if (ElevateButton.Value.myMouseButton == MouseButton.Left &&
              ElevateButton.Value.myCtrlState == e.CtrlButtonState &&
              ElevateButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Elevating;
          }
        }
        else if (myMode.Value == Jalnetia.Core.Navigation.Mode.ObjectNavigation) {
          if (OrbitButton.Value.myMouseButton == MouseButton.Left &&
              OrbitButton.Value.myCtrlState == e.CtrlButtonState &&
              OrbitButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Orbiting;
          }
          if (PanButton.Value.myMouseButton == MouseButton.Left &&
              PanButton.Value.myCtrlState == e.CtrlButtonState &&
              PanButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Panning;
          }
          if (ZoomButton.Value.myMouseButton == MouseButton.Left &&
              ZoomButton.Value.myCtrlState == e.CtrlButtonState &&
              ZoomButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Zooming;
          }
        }
        break;
      case MouseButton.Middle:
        if (this.myMode.Value == Jalnetia.Core.Navigation.Mode.WorldNavigation) {
          if (WalkButton.Value.myMouseButton == MouseButton.Middle &&
              WalkButton.Value.myCtrlState == e.CtrlButtonState &&
              WalkButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Moving;
          }
          if (MouselookButton.Value.myMouseButton == MouseButton.Middle &&
              MouselookButton.Value.myCtrlState == e.CtrlButtonState &&
              MouselookButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Mouselooking;
          }
          if (ElevateButton.Value.myMouseButton == MouseButton.Middle &&
              ElevateButton.Value.myCtrlState == e.CtrlButtonState &&
              ElevateButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Elevating;
          }
        }
        else if (myMode.Value == Jalnetia.Core.Navigation.Mode.ObjectNavigation) {
          if (OrbitButton.Value.myMouseButton == MouseButton.Middle &&
              OrbitButton.Value.myCtrlState == e.CtrlButtonState &&
              OrbitButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Orbiting;
          }
          if (PanButton.Value.myMouseButton == MouseButton.Middle &&
              PanButton.Value.myCtrlState == e.CtrlButtonState &&
              PanButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Panning;
          }
          if (ZoomButton.Value.myMouseButton == MouseButton.Middle &&
              ZoomButton.Value.myCtrlState == e.CtrlButtonState &&
              ZoomButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Zooming;
          }
        }
        break;
      case MouseButton.Right:
        if (this.myMode.Value == Jalnetia.Core.Navigation.Mode.WorldNavigation) {
          if (WalkButton.Value.myMouseButton == MouseButton.Right &&
              WalkButton.Value.myCtrlState == e.CtrlButtonState &&
              WalkButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Moving;
          }
          if (MouselookButton.Value.myMouseButton == MouseButton.Right &&
              MouselookButton.Value.myCtrlState == e.CtrlButtonState &&
              MouselookButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Mouselooking;
          }
          if (ElevateButton.Value.myMouseButton == MouseButton.Right &&
              ElevateButton.Value.myCtrlState == e.CtrlButtonState &&
              ElevateButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Elevating;
          }
        }
        else if (myMode.Value == Jalnetia.Core.Navigation.Mode.ObjectNavigation) {
          if (OrbitButton.Value.myMouseButton == MouseButton.Right &&
              OrbitButton.Value.myCtrlState == e.CtrlButtonState &&
              OrbitButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Orbiting;
          }
          if (PanButton.Value.myMouseButton == MouseButton.Right &&
              PanButton.Value.myCtrlState == e.CtrlButtonState &&
              PanButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Panning;
          }
          if (ZoomButton.Value.myMouseButton == MouseButton.Right &&
              ZoomButton.Value.myCtrlState == e.CtrlButtonState &&
              ZoomButton.Value.myShiftState == e.ShiftButtonState) {
            myNavState = NavState.Zooming;
          }
        }
        break;
    }
    // A null sender marks the replay from Swap. In that case the drag origin is left as it was, so
    // the cursor tracking continues without a jump.
    if (myNavState != NavState.None &&
        sender != null) {
      myFrameCursorDiffX = 0;
      myFrameCursorDiffY = 0;
      myCursorDiffX = 0;
      myCursorDiffY = 0;
      myStartingCursorXPos = e.CursorXPosition;
      myStartingCursorYPos = e.CursorYPosition;
      myLastCursorXPos = e.CursorXPosition;
      myLastCursorYPos = e.CursorYPosition;
      if (NavigatingEvent != null) {
        NavigatingEvent(this, new NavigationEventArgs(Transform));
      }      
    }
  }

  private void WindowManagerService_ButtonReleasedEvent(object sender, MouseEventArgs e) {
    if (CurrentRunState != RunStateSystem.RunState.Started) {
      return;
    }
    if (e.Handled) {
      return;
    }
    // Releasing a button does not interrupt an automatic transition.
    if (myNavState == NavState.Auto ||
        myNavState == NavState.AutoWithEvents) {
      return;
    }
    myLastMouseEvent = null;
    // On release, the drag distance at the moment of release eases down to zero over
    // MovementSmoothTime. Walk and elevate therefore slow to a stop instead of halting at once.
    // The state that was active is saved so DoSmoothing knows which motion to keep going.
    myMovementSmootherX.Setup(myCursorDiffX, 0, MovementSmoothTime.Value);
    myMovementSmootherY.Setup(myCursorDiffY, 0, MovementSmoothTime.Value);
    myOldNavState = myNavState;
    myNavState = NavState.Smoothing;
    myFrameCursorDiffX = 0;
    myFrameCursorDiffY = 0;
    myCursorDiffX = 0;
    myCursorDiffY = 0;
  }

  private void WindowManagerService_MoveEvent(object sender, MouseEventArgs e) {
    if (CurrentRunState != RunStateSystem.RunState.Started) {
      return;
    }
    // Cursor movement is recorded only during an active drag. While idle, smoothing, spinning or
    // animating, the stored deltas are left unchanged.
    if (myNavState == NavState.Auto ||
        myNavState == NavState.AutoWithEvents ||
        myNavState == NavState.None ||
        myNavState == NavState.Smoothing ||
        myNavState == NavState.Spinning ||
        myNavState == NavState.WheelZooming) {
      return;
    }
    // Frame deltas are last minus current, and drag deltas are start minus current. Moving the
    // mouse right or up therefore gives a negative X delta and a positive Y delta. Example:
    // pressing at y=400 and moving to y=380 gives myCursorDiffY = 20, and walking uses that value
    // every tick until release.
    myFrameCursorDiffX = myLastCursorXPos - e.CursorXPosition;
    myFrameCursorDiffY = myLastCursorYPos - e.CursorYPosition;
    myCursorDiffX = myStartingCursorXPos - e.CursorXPosition;
    myCursorDiffY = myStartingCursorYPos - e.CursorYPosition;
    myLastCursorXPos = e.CursorXPosition;
    myLastCursorYPos = e.CursorYPosition;
  }

  private void Tick(object sender, TickEventArgs e) {
    if (CurrentRunState != RunStateSystem.RunState.Started) {
      return;
    }
    this.Update();
  }

  private void SpaceMouse_SpacemouseMoveEvent(object sender, SpacemouseEventData e) {
    if (CurrentRunState != RunStateSystem.RunState.Started) {
      return;
    }
    if (!UseSpaceMouse.Value) { 
      return;
    }
    // Each device move selects the walk or orbit space mouse state based on the current mode.
    if (this.Mode.Value == Jalnetia.Core.Navigation.Mode.WorldNavigation) {
      myNavState = NavState.SpaceMousingWalk;
    }
    else {
      myNavState = NavState.SpaceMousingOrbit;
    }
    // Device axis values are scaled by SpaceMouseGranularity and then by sensitivity. Values from
    // several device events between ticks add up until Update clears them.
    double aSensitivity = NavigationNode.SpaceMouseGranularity * SpaceMouseSensitivity.Value;
    mySpaceMouseXDiff += e.myXAxis * aSensitivity;
    mySpaceMouseXRotDiff += e.myXAxisRot * aSensitivity;
    mySpaceMouseYDiff += e.myYAxis * aSensitivity;
    mySpaceMouseYRotDiff += e.myYAxisRot * aSensitivity;
    mySpaceMouseZDiff += e.myZAxis * aSensitivity;
    mySpaceMouseZRotDiff += e.myZAxisRot * aSensitivity;
  }

  private void SpaceMouse_SpacemousePressEvent(object sender, SpacemouseEventData e) {
    if (CurrentRunState != RunStateSystem.RunState.Started) {
      return;
    }
    // The left device button toggles between orbit and walk mode and picks a new orbit point.
    if (UseSpaceMouse.Value && e.myButton == SpacemouseButton.Left) {
      Swap(true);
    }
  }

  private void Keyboard_KeyboardPressEvent(object sender, MouseKeyboardEventData e) {
    if (CurrentRunState != RunStateSystem.RunState.Started) {
      return;
    }
    if (e.myKeyboardData.myKey == MomentanSwitchKeyCombination.Value.myKeyConstant &&
        (MomentanSwitchKeyCombination.Value.myAcceleratorKeys == AcceleratorKeys.None || (e.myKeyboardData.myFlags & MomentanSwitchKeyCombination.Value.myAcceleratorKeys) != AcceleratorKeys.None)) {
      // This is a momentary switch: pressing the key swaps the mode and releasing it swaps back,
      // so the other mode is active only while the key is held. The flag makes sure only a release
      // that follows this press swaps back.
      myMomentanSwitchEnabledFlag = true;
      Swap(true);
      return;
    }

    if (e.myKeyboardData.myKey == CycleKeyCombination.Value.myKeyConstant &&
        (CycleKeyCombination.Value.myAcceleratorKeys == AcceleratorKeys.None || (e.myKeyboardData.myFlags & CycleKeyCombination.Value.myAcceleratorKeys) != AcceleratorKeys.None)) {
      Swap(true);
      return;
    }
    
    // UseKeyboard controls the spin, marker, statistics and numpad shortcuts only. The mode-switch
    // keys above work even when it is false.
    if (UseKeyboard.Value &&
        e.myKeyboardData.myKey == SpinKeyCombination.Value.myKeyConstant &&
        (SpinKeyCombination.Value.myAcceleratorKeys == AcceleratorKeys.None || (e.myKeyboardData.myFlags & SpinKeyCombination.Value.myAcceleratorKeys) != AcceleratorKeys.None)) {
      Spin();
      return;
    }

    if (UseKeyboard.Value &&
        e.myKeyboardData.myKey == Show3DMarkerKey.Value.myKeyConstant &&
        (Show3DMarkerKey.Value.myAcceleratorKeys == AcceleratorKeys.None || (e.myKeyboardData.myFlags & Show3DMarkerKey.Value.myAcceleratorKeys) != AcceleratorKeys.None)) {
      if (Show3DMarker.Value) {
        Show3DMarker.Value = false;
      }
      else {
        Show3DMarker.Value = true;
      }
      Update3DMarker();
      return;
    }

    if (UseKeyboard.Value &&
        e.myKeyboardData.myKey == StatisticsLabelKeyCombination.Value.myKeyConstant &&
        (StatisticsLabelKeyCombination.Value.myAcceleratorKeys == AcceleratorKeys.None || (e.myKeyboardData.myFlags & StatisticsLabelKeyCombination.Value.myAcceleratorKeys) != AcceleratorKeys.None)) {
      if (ShowStatisticsLabel.Value) {
        ShowStatisticsLabel.Value = false;
      }
      else {
        ShowStatisticsLabel.Value = true;
      }
      return;
    }

    // Numpad keys 1 to 9 trigger trigger-bar slots 1 to 9, which matches MaxNumButtons.
    if (UseKeyboard.Value && MapToNumpadButtons.Value) {
      switch (e.myKeyboardData.myKey) {
        case KeyConstant.KEY_SP_KP1:
          myTrigBar.Trig(1);
          break;
        case KeyConstant.KEY_SP_KP2:
          myTrigBar.Trig(2);
          break;
        case KeyConstant.KEY_SP_KP3:
          myTrigBar.Trig(3);
          break;
        case KeyConstant.KEY_SP_KP4:
          myTrigBar.Trig(4);
          break;
        case KeyConstant.KEY_SP_KP5:
          myTrigBar.Trig(5);
          break;
        case KeyConstant.KEY_SP_KP6:
          myTrigBar.Trig(6);
          break;
        case KeyConstant.KEY_SP_KP7:
          myTrigBar.Trig(7);
          break;
        case KeyConstant.KEY_SP_KP8:
          myTrigBar.Trig(8);
          break;
        case KeyConstant.KEY_SP_KP9:
          myTrigBar.Trig(9);
          break;
      }
    }
  }

  private void Keyboard_KeyboardReleaseEvent(object sender, MouseKeyboardEventData e) {
    if (CurrentRunState != RunStateSystem.RunState.Started) {
      return;
    }
    if (e.myKeyboardData.myKey == MomentanSwitchKeyCombination.Value.myKeyConstant &&
        myMomentanSwitchEnabledFlag) {
      myMomentanSwitchEnabledFlag = false;
      Swap(true);
    }
  }

  private void Mouse_MouseMoveEvent(object sender, MouseKeyboardEventData e) {
    // The wheel zooms only in orbit mode and only when Ctrl is not held, so Ctrl plus wheel is
    // left for other handlers. The delta is added straight to the zoom, and the WheelZooming state
    // routes the next tick through the orbit update.
    if (e.myMouseData.myMouseDeltaZ != 0 &&
        myMode.Value == Jalnetia.Core.Navigation.Mode.ObjectNavigation &&
        (e.myKeyboardData.myFlags & AcceleratorKeys.Ctrl) == AcceleratorKeys.None) {
      DoZooming(e.myMouseData.myMouseDeltaZ);
      myNavState = NavigationNode.NavState.WheelZooming;
    }
  }

  private void SceneViewingNode_PoseNodeTriggedEvent(object sender, PoseNodeTriggedEventArgs e) {
    Transform aOldTransform = (sender as SceneViewingPoseNode).Transform;
    SetCameraPosition(aOldTransform, true);
  }

  private void Instance_InputSystemsRecreated(object sender, EventArgs e) {
    if (CurrentRunState != Jalnetia.RunStateSystem.RunState.Started) {
      return;
    }
    PeripheralService.Instance.Keyboard.KeyboardPressEvent += Keyboard_KeyboardPressEvent;
    PeripheralService.Instance.Keyboard.KeyboardReleaseEvent += Keyboard_KeyboardReleaseEvent;
    PeripheralService.Instance.Mouse.MouseMoveEvent += Mouse_MouseMoveEvent;
  }
  #endregion

  #region Remoting
  public RemoteObject RemoteObject {
    get { 
      return myRemoteObject;
    }
  }
  #endregion
}
}

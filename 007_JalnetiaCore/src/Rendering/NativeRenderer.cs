/*
 * Wraps a native scene-graph renderer behind a managed class: NativeMethods declares the P/Invoke
 * entry points, and most public methods forward the graph pointer m_osgGraph plus a Handle's uint
 * ID to one of them. Initialize obtains that pointer once, and Dispose or the finalizer releases
 * it, so calls made before Initialize or after disposal pass a zero pointer. Most wrappers send
 * the native int result through ErrorCodeToException, which throws on negative codes. A few
 * setters throw a fixed-message exception instead, and the picking calls test a returned pointer.
 * Matrices, vectors, colors and handle arrays are flattened into plain arrays before each call.
 */
using System;
using System.Runtime.InteropServices;

using Jalnetia.Math;
using Jalnetia.Graphics;

using Jalnetia.Core.Visuals;
using Jalnetia.Core.Rendering;

namespace Jalnetia.Core.Rendering
{
  /// <summary>
  /// Marked non-CLS-compliant because the public surface uses uint parameters, return values and
  /// constants, which the Common Language Specification does not include; dropping the attribute
  /// inside a CLS-compliant assembly would raise a compiler warning for each such member.
  /// </summary>
  [System.CLSCompliant(false)]
  public class NativeRenderer : IDisposable
  {
    // Wrap modes
    public const uint WRAPMODE_CLAMP = 0;
    /// <summary>
    /// These uint codes have the same type as the wrapModeU, wrapModeV and wrapModeW parameters of
    /// SetTextureProperties. That method forwards whatever value it receives without range
    /// checking, so a value outside 0 to 3 reaches the native library unchanged.
    /// </summary>
    public const uint WRAPMODE_REPEAT = 1;
    public const uint WRAPMODE_CLAMPTOBORDER = 2;
    public const uint WRAPMODE_CLAMPTOEDGE = 3;

    // Filter modes
    public const uint FILTERMODE_NEAREST = 0;
    /// <summary>
    /// Filter codes run from 0 to 5. Like the wrap codes, they pass through SetTextureProperties as
    /// minFilterMode and magFilterMode with no managed-side validation, so the native library alone
    /// decides how an unexpected value is treated.
    /// </summary>
    public const uint FILTERMODE_LINEAR = 1;
    public const uint FILTERMODE_MIPNEAREST = 2;
    public const uint FILTERMODE_MIPLINEAR = 3;
    public const uint FILTERMODE_LINEARMIPNEAREST = 4;
    public const uint FILTERMODE_LINEARMIPLINEAR = 5;

    /// <summary>
    /// Filled in by EON_NR_GetGLCapabilities through a ref parameter, so the two-float layout and
    /// field order must match the structure the native library writes; as a C# struct it gets
    /// sequential layout by default, which puts glVersion first in memory.
    /// </summary>
    public struct GLCapabilities
    {
      public float glVersion;
      public float glslLanguageVersion;
    }

    /// <summary>
    /// Every DllImport declaration lives in this private static class. Each entry takes the native
    /// graph pointer as hSG, except EON_NR_EarlyInit, EON_NR_Construct and EON_NR_Init. Each
    /// returns an int status, except EON_NR_Init and the intersection and pick calls, which return
    /// a pointer.
    /// </summary>
    private static class NativeMethods
    {
      /// <summary>
      /// DllImport resolves the library by this file name when the first entry point is actually
      /// called, not when the class loads. A missing or unloadable library therefore surfaces as an
      /// exception at that first call, which is EON_NR_Construct in the constructor unless the
      /// static EarlyInit runs earlier.
      /// </summary>
      private const string m_nativeRendererDll = "JalnetiaOSGRenderer.dll";

      [DllImport(m_nativeRendererDll)]
      public static extern int EON_NR_EarlyInit();

      /// <summary>
      /// Resource entry points come in Create/Delete pairs keyed by a uint ID. The managed side
      /// never generates these IDs; it only passes Handle.ID through, so uniqueness of IDs is up to
      /// whoever creates the Handle values.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateMeshResource(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteMeshResource(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateImageResource(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteImageResource(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateTextResource(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteTextResource(nint hSG, uint thisId);

      /// <summary>
      /// The window is identified here by a uint, the same type CreateWindow returns, whereas
      /// EON_NR_CreateWindow itself takes a pointer-sized window handle.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetGLCapabilities(nint hSG, uint windowHandle, ref GLCapabilities caps);

      /// <summary>
      /// With no CharSet given, the extension string uses the default narrow-character LPStr
      /// marshalling. The out bool is marshalled by default as a four-byte Win32 BOOL, so the
      /// native side must write a 32-bit value.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_IsGLExtensionSupported(nint hSG, uint windowHandle, string extension, out bool result);

      /// <summary>
      /// SetName marshals the name as a narrow LPStr, while SetManager just below uses a wide
      /// LPWStr. The two native functions therefore expect different character widths, and the
      /// MarshalAs attributes have to stay paired with their functions.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetName(nint hSG, uint thisId, [MarshalAs(UnmanagedType.LPStr)] string name);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetManager(nint hSG, uint thisId, [MarshalAs(UnmanagedType.LPWStr)] string name);

      /// <summary>
      /// The node Create entry points register a new native object under thisId, and later property
      /// setters, AddChild and the Delete entry points find it again by that same ID.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateGroup(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateTransform(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateLevelOfDetail(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateSwitch(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateBillboard(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateAutoTransform(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateCamera(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateDirectionalLight(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateSpotLight(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreatePointLight(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateTexture(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateRenderTexture(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateShape(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateExternalVisual(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateMaterial(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateMultiMaterial(nint hSG, uint thisId);

      /// <summary>
      /// The shader-related declarations spell the parameter thisID rather than thisId. P/Invoke
      /// matches parameters by position and type only, so the spelling has no effect on the call.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateShaderMaterial(nint hSG, uint thisID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateProgram(nint hSG, uint thisID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateShader(nint hSG, uint thisID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateMesh(nint hSG, uint thisID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateBox(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateCone(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateCylinder(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateInfinitePlane(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateSphere(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateHeightField(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateIndexedFaceSet(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateIndexedLineSet(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateNormals(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateCoordinates(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateColors(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateText(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateGeometry(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateScreen(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateAxisWidget(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateSkybox(nint hSG, uint thisId);

      /// <summary>
      /// The Delete declarations cover the same node kinds as the Create declarations above.
      /// Nothing in this class records which kind an ID was created as, so a caller has to delete
      /// an ID through the entry point matching its kind.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteGroup(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteTransform(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteLevelOfDetail(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteSwitch(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteBillboard(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteAutoTransform(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteCamera(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteDirectionalLight(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteSpotLight(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeletePointLight(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteTexture(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteRenderTexture(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteShape(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteExternalVisual(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteMaterial(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteMultiMaterial(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteShaderMaterial(nint hSG,uint thisID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteProgram(nint hSG, uint thisID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteShader(nint hSG, uint thisID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteMesh(nint hSG,uint thisID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteBox(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteCone(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteCylinder(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteInfinitePlane(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteSphere(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteHeightField(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteIndexedFaceSet(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteIndexedLineSet(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteNormals(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteCoordinates(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteColors(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteText(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteGeometry(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteScreen(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteAxisWidget(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteSkybox(nint hSG, uint thisId);

      /// <summary>
      /// Both IDs must name objects already created in the same graph, and they are given parent
      /// first, then child; RemoveChild below takes them in the same order.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_AddChild(nint hSG, uint parentId, uint childId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_RemoveChild(nint hSG, uint parentId, uint childId);

      /// <summary>
      /// EON_NR_Construct and EON_NR_Init take no graph pointer because they run before one exists.
      /// EON_NR_Init returns the pointer that later hSG arguments receive.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_Construct();

      [DllImport(m_nativeRendererDll)]
      internal static extern nint EON_NR_Init();

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_Uninit(nint hSG);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_LoadExternalVisual(nint hSG, uint extVisualID, string filename);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateViewport(nint hSG, uint windowHandle, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteViewport(nint hSG, uint thisId);

      /// <summary>
      /// backgroundColor arrives as the float array produced by ColorRGB.GetArray. The three
      /// trailing bools are marshalled as four-byte BOOLs by default.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetViewportProperties(nint hSG, uint viewportID, float left, float bottom, float right, float top, uint rootID, uint cameraID, float[] backgroundColor, bool clearColor, bool clearDepth, bool backgroundImageEnable);

      /// <summary>
      /// numDepends has to equal the number of entries in dependViewportIDs. The managed wrapper
      /// derives it from the array it builds, so the two cannot drift apart there.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetViewportTargetProperties(nint hSG, uint viewportID, uint targetTextureID, int targetMipLevel, int targetStereoView, int targetCubeside, int renderOrder, int numDepends, uint[] dependViewportIDs);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetAutoTransformProperties(nint hSG, uint camID, double autoUpdateEyeMovementTolerance, int autoRotateMode, bool autoScaleToScreen);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetCameraProperties(nint hSG, uint camID, int projectionType, int fieldOfViewBinding, int fieldSpecificationMode, float fieldOfView, bool autoNearFar, float nearClip, float farClip, bool uniform, float left, float right, float bottom, float top, double eyeSeparation, double focusDistance);

      /// <summary>
      /// This signature takes the font before the text, the reverse of the managed
      /// SetTextProperties parameter list. Every color is four doubles in alpha, red, green, blue
      /// order. Most flags are ints, while the two absolute-axis flags are bools.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetTextProperties(nint hSG, uint thisId, string aFont, string aText, uint aFontHeight, double aPosX, double aPosY, double aPosZ, double aSizeX, double aSizeY, double aColorA, double aColorR, double aColorG, double aColorB, double aDisabledColorA, double aDisabledColorR, double aDisabledColorG, double aDisabledColorB, double aMouseoverColorA, double aMouseoverColorR, double aMouseoverColorG, double aMouseoverColorB, int anEnabledFlag, int aVisibleFlag, int aStatisticsFlag, double aSimulationFPS, int aTextAlignment, int anAutoFontHeightFlag, double anAutoFontHeightFactor, double aMinSizeX, double aMinSizeY, double aMaxSizeX, double aMaxSizeY, bool anAbsoluteXAxisFlag, bool anAbsoluteYAxisFlag);

      /// <summary>
      /// Same layout as the text properties without font, text and statistics fields. It adds a
      /// fourth color set for the mouse-down state, again in alpha, red, green, blue order.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetGeometryProperties(nint hSG, uint thisId, double aPosX, double aPosY, double aPosZ, double aSizeX, double aSizeY, double aColorA, double aColorR, double aColorG, double aColorB, double aDisabledColorA, double aDisabledColorR, double aDisabledColorG, double aDisabledColorB, double aMouseoverColorA, double aMouseoverColorR, double aMouseoverColorG, double aMouseoverColorB, double aMousedownColorA, double aMousedownColorR, double aMousedownColorG, double aMousedownColorB, int anEnabledFlag, int aVisibleFlag, double aMinSizeX, double aMinSizeY, double aMaxSizeX, double aMaxSizeY, bool anAbsoluteXAxisFlag, bool anAbsoluteYAxisFlag);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetBackgroundImageMaterial(nint hSG, uint thisId, uint materialId);

      /// <summary>
      /// geometryState picks which of a widget geometry's materials is replaced. The managed
      /// wrappers only ever pass 0, 1, 2 or 3.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetGeometryMaterial(nint hSG, uint thisId, uint materialId, uint geometryState);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetScreenProperties(nint hSG, uint thisId, double aPosX, double aPosY, double aSizeX, double aSizeY, int anEnabledFlag, int aVisibleFlag, double aMinSizeX, double aMinSizeY, double aMaxSizeX, double aMaxSizeY, bool anAbsoluteXAxisFlag, bool anAbsoluteYAxisFlag);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetAxisWidgetProperties(nint hSG, uint thisId, double aPosX, double aPosY, double aPosZ, double aSizeX, double aSizeY, int anEnabledFlag, int aVisibleFlag, double aRotX, double aRotY, double aRotZ, double aRotW, bool anAbsoluteXAxisFlag, bool anAbsoluteYAxisFlag);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetWindowSize(nint hSG, uint windowHandle, uint width, uint height);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetWindowFullsize(nint hSG, uint windowHandle, bool enable);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetWindowFullsize(nint hSG, uint windowHandle, out bool enabled);

      /// <summary>
      /// The out parameters are ordered left, right, top, bottom, not left, top, right, bottom; the
      /// managed GetFullsizeRect keeps the same order, so callers must bind them by name or
      /// position carefully.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetFullsizeRect(nint hSG, uint windowHandle, out int left, out int right, out int top, out int bottom);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_ScreenDump(nint hSG, string aFileName);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetRenderWindowHandle(nint hSG, uint windowHandle, out nint hwnd);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetFocus(nint hSG, uint windowHandle, int aFocusFlag);

      /// <summary>
      /// The result is both a status and the answer. Zero means no hit, a positive value means a
      /// hit, and a negative value is an error code.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_WidgetHitTest(nint hSG, uint thisID, int aPosX, int aPosY, int aLeftMouseBtnState);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_ClearEvents(nint hSG, uint windowHandle);

      /// <summary>
      /// MouseData is passed by ref, so its nine int fields must stay in the order and count the
      /// native side writes; the same holds for KeyboardData in EON_NR_GetKeyboardData.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetMouseMoveData(nint hSG, uint windowHandle, ref MouseData mouseData);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetLButtonClickData(nint hSG, uint windowHandle, ref MouseData mouseData);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetMButtonClickData(nint hSG, uint windowHandle, ref MouseData mouseData);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetRButtonClickData(nint hSG, uint windowHandle, ref MouseData mouseData);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetLButtonDblClickData(nint hSG, uint windowHandle, ref MouseData mouseData);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetMButtonDblClickData(nint hSG, uint windowHandle, ref MouseData mouseData);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetRButtonDblClickData(nint hSG, uint windowHandle, ref MouseData mouseData);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetKeyboardData(nint hSG, uint windowHandle, ref KeyboardData keyboardData);

      /// <summary>
      /// The ref bool is marshalled as a four-byte BOOL by default, as is the paintRequested flag
      /// in EON_NR_GetPaintRequest.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CheckScreenDumpResult(nint hSG, ref bool aResult);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetPaintRequest(nint hSG, uint windowHandle, ref bool paintRequested);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_Render(nint hSG, uint windowHandle, double time, int flags, uint rootId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_ProcessMessages(nint hSG, uint windowHandle);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_WaitBackgroundJobs(nint hSG);

      /// <summary>
      /// Takes a pointer-sized native window handle and returns a non-negative result that the
      /// managed CreateWindow hands back to the caller as a uint.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateWindow(nint hSG, nint windowHandle);

      /// <summary>
      /// The Xlib variant takes a display pointer plus a uint window ID instead of a single window
      /// handle, and its result is handled the same way as EON_NR_CreateWindow.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateWindowXlib(nint hSG, nint display, uint windowHandle);

      /// <summary>
      /// Two transform entry points exist: this one reads a double array and
      /// EON_NR_SetTransformfProperties reads a float array, so the managed overload chosen decides
      /// which precision crosses the boundary.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetTransformProperties(nint hSG, uint thisId, double[] transformMatrix);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetTransformfProperties(nint hSG, uint thisId, float[] transformMatrix);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetSwitchProperties(nint hSG, uint thisId, uint val);

      /// <summary>
      /// rangeList is accompanied by its element count, since a bare float pointer carries no
      /// length once marshalled.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetLevelOfDetailProperties(nint hSG, uint thisId, float[] rangeList, uint rangeListSize);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShapeProperties(nint hSG, uint thisId, uint materialId, uint meshID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShapeMaterial(nint hSG, uint thisId, uint meshID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShapeGeometry(nint hSG, uint thisId, uint meshID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetMaterialProperties(nint hSG, uint thisId, float[] ambient, float[] diffuse, float[] specular, float[] emissive, float shininess, float opacity, int cullFace, int renderBin, int polygonMode);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetMaterialTexture(nint hSG, uint thisId, uint textureSet, uint textureID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetMultiMaterialProperties(nint hSG, uint thisId, int numSubMaterials, uint[] numSubMaterialIDs);

      /// <summary>
      /// borderColor is a float array from ColorRGBA.GetArray and matrix is a flattened 4x4 double
      /// matrix; the wrap and filter values are the uint codes declared at the top of the class.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetTextureProperties(nint hSG, uint thisId, uint wrapModeU, uint wrapModeV, uint wrapModeW, uint minFilterMode, uint magFilterMode, float maxAnisotropy, float[] borderColor, double[] matrix);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetRenderTextureProperties(nint hSG, uint thisID, int width, int height, int depth, int type, int pixelFormat, int mipMapLevels, bool stereo, bool renderToImage);

      /// <summary>
      /// All image fields come back through out parameters. rawData points at a native buffer of
      /// rawSize bytes that the managed ReadRenderTexture copies and then frees with FreeCoTaskMem.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_ReadRenderTexture(
        nint hSG,
        uint thisID,
        out int width, out int height, out int depth,
        out int type, out int pixelFormat, out int packing, out int pixelSizeInBits,
        out int rawSize, out nint rawData);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetSkyboxProperties(nint hSG, uint thisId, double[] aSize);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetBoxProperties(nint hSG, uint thisId, float[] center, float[] boxsize);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetConeProperties(nint hSG, uint thisId, float[] center, float radius, float height);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetCylinderProperties(nint hSG, uint thisId, float[] center, float radius, float height);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetSphereProperties(nint hSG, uint thisId, float radius);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetIndexedSetCoordinates(nint hSG, uint thisId, uint coordinatesID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetIndexedSetColors(nint hSG, uint thisId, uint colorsID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetIndexedSetCoordinateIndices(nint hSG, uint thisId, int numIndices, int[] coordinateIndices);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetIndexedSetColorIndices(nint hSG, uint thisId, int numIndices, int[] colorIndices);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetCoordinatesProperties(nint hSG, uint thisID, int numCoords, float[] coordinates);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetColorsProperties(nint hSG, uint thisID, int numColors, float[] colors);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetLightProperties(nint hSG, uint thisId, float[] ambient, float[] diffuse, float[] specular);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetSpotLightProperties(nint hSG, uint thisId, float exponent, float cutOff, float constantAtt, float linearAtt, float quadraticAtt);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_WriteTreeToFile(nint hSG, string filename);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetMeshResource(nint hSG, uint thisId, uint meshResourceID);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetTextureResource(nint hSG, uint thisId, uint imageResourceID);

      /// <summary>
      /// fileSize and fileData are passed separately, and the managed wrapper does not check one
      /// against the other. The file name crosses as a narrow LPStr.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_LoadImageResource(nint hSG, uint thisId, uint fileSize, byte[] fileData, [MarshalAs(UnmanagedType.LPStr)]string filename);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_ReadImageResource(
        nint hSG,
        uint thisID,
        out int width, out int height, out int depth,
        out int type, out int pixelFormat, out int packing, out int pixelSizeInBits,
        out int rawSize, out nint rawData);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_LoadMeshResource(nint hSG, uint thisId, uint fileSize, byte[] fileData);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetTextResourceData(nint hSG, uint thisId, [MarshalAs(UnmanagedType.LPStr)] string filename);
      
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialName(nint hSG, uint thisId, string name);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformFloat(nint hSG, uint thisId, string name, float value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformFloatArray(nint hSG, uint thisId, string name, int count, float[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformVec2(nint hSG, uint thisId, string name, float[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformVec2Array(nint hSG, uint thisId, string name, int count, float[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformVec3(nint hSG, uint thisId, string name, float[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformVec3Array(nint hSG, uint thisId, string name, int count, float[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformVec4(nint hSG, uint thisId, string name, float[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformVec4Array(nint hSG, uint thisId, string name, int count, float[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformInt(nint hSG, uint thisId, string name, int value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformIntArray(nint hSG, uint thisId, string name, int count, int[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformInt2(nint hSG, uint thisId, string name, int[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformInt2Array(nint hSG, uint thisId, string name, int count, int[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformInt3(nint hSG, uint thisId, string name, int[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformInt3Array(nint hSG, uint thisId, string name, int count, int[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformInt4(nint hSG, uint thisId, string name, int[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformInt4Array(nint hSG, uint thisId, string name, int count, int[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformBool(nint hSG, uint thisId, string name, bool value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformBoolArray(nint hSG, uint thisId, string name, int count, bool[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformBool2(nint hSG, uint thisId, string name, bool[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformBool2Array(nint hSG, uint thisId, string name, int count, bool[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformBool3(nint hSG, uint thisId, string name, bool[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformBool3Array(nint hSG, uint thisId, string name, int count, bool[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformBool4(nint hSG, uint thisId, string name, bool[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformBool4Array(nint hSG, uint thisId, string name, int count, bool[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformMatrix2x2(nint hSG, uint thisId, string name, float[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformMatrix3x3(nint hSG, uint thisId, string name, float[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformMatrix4x4(nint hSG, uint thisId, string name, float[] value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialUniformSampler(nint hSG, uint thisId, string name, uint textureID, int textureUnit);

      /// <summary>
      /// Returns the entry count through size and a native array of that many ProgramVarInfo
      /// records through programVarInfoArray. The managed GetShaderMaterialVariables reads that
      /// array element by element and then frees it.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetShaderMaterialVariables(nint hSG, uint thisId, int variableClass, out int size, out nint programVarInfoArray);

      /// <summary>
      /// For an out string, the interop marshaller copies the native character buffer into a
      /// managed string and releases the buffer with CoTaskMemFree. The native side therefore has
      /// to allocate it with the matching allocator.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetShaderMaterialInfoLog(nint hSG, uint thisId, out string log);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialProperties(nint hSG, uint thisID, int cullFace, int renderBin, int polygonMode);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialAttribute(nint hSG, uint thisId, string name, int value);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialVertexShader(nint hSG, uint thisId, uint vertexShaderId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderMaterialFragmentShader(nint hSG, uint thisId, uint fragmentShaderId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderSourceResource(nint hSG, uint thisId, uint sourceResourceId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderCode(nint hSG, uint thisId, string code);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderType(nint hSG, uint thisId, int type);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetShaderName(nint hSG, uint thisId, string name);

      /// <summary>
      /// The intersection and pick entry points return a pointer instead of a status code. The
      /// managed methods treat a zero pointer as failure and wrap any other value in a
      /// HitCollection.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern nint EON_NR_LineSegmentIntersect(nint hSG, double[] lineSegmentStart, double[] lineSegmentEnd, uint rootID);

      [DllImport(m_nativeRendererDll)]
      internal static extern nint EON_NR_Pick(nint hSG, double[] posInViewport, uint camID, uint rootID);

      [DllImport(m_nativeRendererDll)]
      internal static extern nint EON_NR_Pick2(nint hSG, uint windowHandle, int x, int y, double[] viewportLowerLeftPos, double[] viewportSize, uint camID, uint rootID);

      [DllImport(m_nativeRendererDll)]
      internal static extern nint EON_NR_PickRect(nint hSG, uint windowHandle, int xMin, int yMin, int xMax, int yMax, double[] viewportLowerLeftPos, double[] viewportSize, uint camID, uint rootID);

      /// <summary>
      /// [In, Out] makes the values the native side writes into center visible in the managed array
      /// after the call; radius is returned through the ref double.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetGeometryBoundingSphere(nint hSG, uint thisID, [In, Out] double[] center, ref double radius);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetGeometryBoundingBox(nint hSG, uint thisID, [In, Out] double[] center);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_GetNodeBoundingSphere(nint hSG, uint thisID, [In, Out] double[] center, ref double radius);

      /// <summary>
      /// bbox holds six doubles, which the managed callers read as minimum x, y, z followed by
      /// maximum x, y, z.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_ComputeHierarchyBoundingBox(nint hSG, uint thisID, [In, Out] double[] bbox);

      /// <summary>
      /// The exclusion list is marshalled as a wide LPWStr, unlike most other strings in this
      /// class, which use the narrow default.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_ComputeHierarchyBoundingBox3(nint hSG, uint thisID, [In, Out] double[] bbox, [MarshalAs(UnmanagedType.LPWStr)] string excludeManagedByList);

      /// <summary>
      /// Here the matrix comes before the output box. The matrix is input only, while bbox is
      /// marked [In, Out] so the results are copied back.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_ComputeHierarchyBoundingBox2(nint hSG, uint thisID, double[] matrix, [In, Out] double[] bbox);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_InvariantCheck(nint hSG, int what);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateLightModelState(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteLightModelState(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateFogState(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteFogState(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetLightModelStateProperties(nint hSG, uint thisId, float[] ambientColor);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetFogStateProperties(nint hSG, uint thisId, int mode, float[] color, float startDistance, float endDistance, float density);

      /// <summary>
      /// Attaches an attribute object to a node, both named by ID; RemoveStateAttribute undoes it
      /// with the same pair.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_AddStateAttribute(nint hSG, uint nodeId, uint attributeId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_RemoveStateAttribute(nint hSG, uint nodeId, uint attributeId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_CreateDepthState(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_DeleteDepthState(nint hSG, uint thisId);

      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetDepthStateProperties(nint hSG, uint thisId, bool enable, int depthFunction, float znear, float zfar, bool writeMask);

      /// <summary>
      /// The cursor shape is sent by name as a narrow LPStr. The managed SetCursorShape derives
      /// that name from an enum member.
      /// </summary>
      [DllImport(m_nativeRendererDll)]
      internal static extern int EON_NR_SetCursorShape(nint hSG, [MarshalAs(UnmanagedType.LPStr)] string cursorShapeName);
    }

    /// <summary>
    /// Guards Dispose so the native uninit runs at most once. It is set on the first Dispose call
    /// even when no graph pointer was ever obtained, so any later Dispose does nothing.
    /// </summary>
    private bool disposed = false;

    // contains pointer to EON::NRSGGraphInterface 
    private nint m_osgGraph = IntPtr.Zero;

    // CTor
    public NativeRenderer()
    {
      // Only calls the native construct routine and ignores its return value, so a native error
      // code cannot make construction throw. The graph pointer stays zero until Initialize is
      // called.
      NativeMethods.EON_NR_Construct();
    }

    // init graphics stuff
    public void Initialize()
    {
      // Returns early when a graph pointer is already held, so repeated calls keep the first graph
      // instead of replacing it.
      if (m_osgGraph != IntPtr.Zero)
        return;
      // If EON_NR_Init returns zero, nothing throws here. m_osgGraph stays zero, so a later
      // Initialize call will try again, and wrappers called meanwhile pass a zero hSG.
      m_osgGraph = NativeMethods.EON_NR_Init();
    }

    public static void EarlyInit()
    {
      // Static and tied to no instance: it needs no graph pointer and discards the native return
      // code, so it can run before any NativeRenderer is constructed.
      NativeMethods.EON_NR_EarlyInit();
    }

    // Helper routines
    private static double[] ArrayFromMatrix4(Matrix4 transform)
    {
      // Flattens the matrix row by row into 16 doubles in the layout the native transform entry
      // points take.
      double[] matrix = new double[16];
      for (int i = 0; i < 4; ++i)
      {
        for (int j = 0; j < 4; j++)
        {
          // Element (i, j) lands at index 4*i + j. For example, row 1, column 2 goes to index 6,
          // and the last row fills indices 12 to 15.
          matrix[4 * i + j] = transform.GetElement(i, j);
        }
      }
      return matrix;
    }

    // Converts error codes from SG into managed Exceptions
    static private void ErrorCodeToException(int errorCode)
    {
      // Zero and positive results count as success and fall through untouched. Callers such as
      // CreateWindow and WidgetHitTest rely on this to use a positive result as data.
      if (errorCode < 0)
      {
        // Known codes map to distinct exception types, so callers can catch them separately. -2
        // becomes ArgumentException, -3 becomes OutOfMemoryException and -1001 becomes
        // InvalidOperationException. -100 and -101 use the scene-graph exception types, and -1,
        // -4, -5 and -102 become NativeRendererException with a fixed message.
        switch (errorCode)
        {
          case -1:
            throw new NativeRendererException("-1 EON::Exception.");
          case -2:
            throw new ArgumentException();
          case -3:
            throw new OutOfMemoryException();
          case -4:
            throw new NativeRendererException("-4 (...)");
          case -5:
            throw new NativeRendererException("-5 std");
          case -1001:
            throw new InvalidOperationException();
          case -100:
            throw new SceneGraphNativeRendererException();
          case -101:
            throw new InvalidNodeIDSceneGraphNativeRendererException();
          case -102:
            // The message refers to a NULL scene-graph handle. m_osgGraph is zero before
            // Initialize succeeds and after Dispose, which is when this class passes such a handle
            // to the native side.
            throw new NativeRendererException("-102 Invalid SceneGraphHandle (NULL)");
          default:
            // Any other negative code is reported with just the number as its message. For
            // example, -7 produces a NativeRendererException whose message is "-7".
            throw new NativeRendererException(errorCode.ToString());
        }
      }
    }

    #region IDisposable Members

    /// <summary>
    /// Standard way to dispose this class
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // Once Dispose(true) has released the native graph, the object is removed from the
      // finalization queue, so the finalizer never runs for it.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Standard way to dispose this class. Called from different places.
    /// </summary>
    /// <param name="disposing">If true is passed then destruction is issued from Dispose, otherwise it is issued from Finalizer</param>
    protected virtual void Dispose(bool disposing)
    {
      // The explicit path and the finalizer path release the native graph the same way; the
      // disposing flag is not consulted because the only resource held is the unmanaged pointer.
      if (!disposed)
      {
        // The status from EON_NR_Uninit is ignored, so a failing uninit does not throw out of
        // Dispose or out of the finalizer.
        if (!m_osgGraph.Equals(IntPtr.Zero))
        {
          // Uninit GLContext
          NativeMethods.EON_NR_Uninit(m_osgGraph);
        }

        // Clearing the pointer means any wrapper called after disposal passes a zero hSG instead
        // of the released one.
        m_osgGraph = IntPtr.Zero;
      }
      disposed = true;
    }

    /// <summary>
    /// Destruction that is called by GC
    /// </summary>
    ~NativeRenderer()
    {
      // Reached only when Dispose was never called. It still calls EON_NR_Uninit through
      // Dispose(false), which then runs on the finalizer thread.
      Dispose(false);
    }
    #endregion

    public GLCapabilities GetGLCapabilities(uint windowHandle)
    {
      GLCapabilities caps = new GLCapabilities();
      // Both versions start at zero, so a field the native call leaves unwritten reads back as 0.
      // A negative status throws before the struct is returned.
      caps.glVersion = 0f;
      caps.glslLanguageVersion = 0f;
      int ret = NativeMethods.EON_NR_GetGLCapabilities( m_osgGraph, windowHandle, ref caps );
      ErrorCodeToException( ret );
      return caps;
    }

    public bool IsGLExtensionSupported(uint windowHandle, string extension)
    {
      bool result = false;
      // The extension name is marshalled as a narrow LPStr by default. result is returned only
      // when the status is non-negative.
      int ret = NativeMethods.EON_NR_IsGLExtensionSupported( m_osgGraph, windowHandle, extension, out result );
      ErrorCodeToException( ret );
      return result;
    }

    public void SetName(Handle thisID, string name)
    {
      int ret = NativeMethods.EON_NR_SetName(m_osgGraph, thisID.ID, name);
      ErrorCodeToException(ret);
      return;
    }
    
    public void SetManager( Handle thisID, string name )
    {
      // Goes through the wide-string entry point, so the native function receives UTF-16 text
      // here, while SetName sends the same kind of argument as narrow characters.
      int ret = NativeMethods.EON_NR_SetManager(m_osgGraph, thisID.ID, name);
      ErrorCodeToException(ret);
      return;
    }

    public void WriteTreeToFile(string fileName)
    {
      // The path is handed over as a narrow LPStr. The managed side neither checks nor prepares
      // the location; a failure comes back as a negative status and is thrown by
      // ErrorCodeToException.
      int ret = NativeMethods.EON_NR_WriteTreeToFile(m_osgGraph, fileName);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// Image, mesh and text resources are created and deleted under a Handle ID just like scene
    /// nodes. Their content arrives separately through LoadImageResource, LoadMeshResource and
    /// SetTextResourceData.
    /// </summary>
    public void CreateImageResource(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_CreateImageResource(m_osgGraph, thisID.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteImageResource(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_DeleteImageResource(m_osgGraph, thisID.ID);
      ErrorCodeToException(ret);
    }

    public void CreateMeshResource(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_CreateMeshResource(m_osgGraph, thisID.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteMeshResource(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_DeleteMeshResource(m_osgGraph, thisID.ID);
      ErrorCodeToException(ret);
    }

    public void CreateTextResource(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_CreateTextResource(m_osgGraph, thisID.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteTextResource(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_DeleteTextResource(m_osgGraph, thisID.ID);
      ErrorCodeToException(ret);
    }


    #region Node Creation

    /// <summary>
    /// Every wrapper in this region has the same shape: pass the ID, then let ErrorCodeToException
    /// throw on a negative status. Pairing each Create with the Delete of the same kind is left to
    /// the caller, because no kind is stored here.
    /// </summary>
    public void CreateGroup(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateGroup(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteGroup(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteGroup(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateTransform(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateTransform(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// Creating a level-of-detail node only registers it. Its ranges are supplied afterwards
    /// through SetLevelOfDetailProperties under the same ID.
    /// </summary>
    public void CreateLevelOfDetail(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateLevelOfDetail(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// The switch value is set later through SetSwitchProperties, which passes a single uint for
    /// this ID.
    /// </summary>
    public void CreateSwitch(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateSwitch(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateBillboard(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateBillboard(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// Its eye-movement tolerance, rotate mode and screen-scaling flag come afterwards from
    /// SetAutoTransformProperties.
    /// </summary>
    public void CreateAutoTransform(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateAutoTransform(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteTransform(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteTransform(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteLevelOfDetail(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteLevelOfDetail(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteSwitch(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteSwitch(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteBillboard(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteBillboard(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteAutoTransform(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteAutoTransform(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// A shape gets its material and geometry afterwards, either both at once from
    /// SetShapeProperties or one at a time from SetShapeMaterial and SetShapeGeometry.
    /// </summary>
    public void CreateShape(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateShape(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteShape(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteShape(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// Content is attached afterwards by calling LoadExternalVisual with the same ID.
    /// </summary>
    public void CreateExternalVisual(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateExternalVisual(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteExternalVisual(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteExternalVisual(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateText(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateText(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// Internal rather than public, as are DeleteAxisWidget and SetAxisWidgetProperties, so axis
    /// widgets can only be created and configured from inside this assembly.
    /// </summary>
    internal void CreateAxisWidget(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateAxisWidget(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateScreen(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateScreen(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateGeometry(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateGeometry(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteText(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteText(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    internal void DeleteAxisWidget(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteAxisWidget(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteScreen(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteScreen(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteGeometry(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteGeometry(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// The projection and clip settings of the new camera come from SetCameraProperties; the camera
    /// is referenced by ID from viewports and pick calls.
    /// </summary>
    public void CreateCamera(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateCamera(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteCamera(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteCamera(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateTexture(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateTexture(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteTexture(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteTexture(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// Size, format and mip levels are set afterwards by SetRenderTextureProperties, and its pixels
    /// can be read back with ReadRenderTexture.
    /// </summary>
    public void CreateRenderTexture(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateRenderTexture(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteRenderTexture(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteRenderTexture(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateMaterial(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateMaterial(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteMaterial(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteMaterial(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// The list of sub-materials is supplied afterwards through SetMultiMaterialProperties, which
    /// converts handles to IDs.
    /// </summary>
    public void CreateMultiMaterial(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateMultiMaterial(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteMultiMaterial(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteMultiMaterial(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// The vertex and fragment shaders are attached afterwards by ID through
    /// SetShaderMaterialVertexShader and SetShaderMaterialFragmentShader.
    /// </summary>
    public void CreateShaderMaterial(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_CreateShaderMaterial(m_osgGraph, thisID.ID);
      ErrorCodeToException( ret );
    }

    public void DeleteShaderMaterial(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_DeleteShaderMaterial(m_osgGraph, thisID.ID);
      ErrorCodeToException( ret );
    }

    public void CreateProgram(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_CreateProgram(m_osgGraph, thisID.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteProgram(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_DeleteProgram(m_osgGraph, thisID.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// The type and source of a shader come afterwards from SetShaderType and either SetShaderCode
    /// or SetShaderSourceResource.
    /// </summary>
    public void CreateShader(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_CreateShader(m_osgGraph, thisID.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteShader(Handle thisID)
    {
      int ret = NativeMethods.EON_NR_DeleteShader(m_osgGraph, thisID.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// Light colors are set afterwards with either SetLightProperties overload; spot lights
    /// additionally take SetSpotLightProperties.
    /// </summary>
    public void CreateDirectionalLight(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateDirectionalLight(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateSpotLight(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateSpotLight(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreatePointLight(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreatePointLight(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteDirectionalLight(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteDirectionalLight(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteSpotLight(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteSpotLight(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeletePointLight(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeletePointLight(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateMesh(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateMesh(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteMesh(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteMesh(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateBox(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateBox(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// The skybox size is set afterwards through SetSkyboxProperties, which takes a
    /// double-precision Vector3.
    /// </summary>
    public void CreateSkybox(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateSkybox(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteSkybox(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteSkybox(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteBox(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteBox(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateCone(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateCone(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteCone(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteCone(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateCylinder(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateCylinder(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteCylinder(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteCylinder(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateInfinitePlane(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateInfinitePlane(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteInfinitePlane(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteInfinitePlane(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateSphere(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateSphere(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteSphere(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteSphere(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateHeightField(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateHeightField(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// An indexed set is built from separate Coordinates and Colors nodes, linked by ID through
    /// SetIndexedSetCoordinates and SetIndexedSetColors. Its index arrays come from
    /// SetIndexedSetCoordinateIndices and SetIndexedSetColorIndices.
    /// </summary>
    public void CreateIndexedFaceSet(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateIndexedFaceSet(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateIndexedLineSet(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateIndexedLineSet(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateNormals(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateNormals(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateCoordinates(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateCoordinates(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateColors(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateColors(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteIndexedFaceSet(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteIndexedFaceSet(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteIndexedLineSet(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteIndexedLineSet(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteCoordinates(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteCoordinates(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteColors(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteColors(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteNormals(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteNormals(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    #endregion Node Creation

    public void AddChild(Handle parentId, Handle childId)
    {
      // Both IDs must already exist in the native graph. If the native side answers -101, it
      // arrives here as InvalidNodeIDSceneGraphNativeRendererException.
      int ret = NativeMethods.EON_NR_AddChild(m_osgGraph, parentId.ID, childId.ID);
      ErrorCodeToException(ret);
    }

    public void RemoveChild(Handle parentId, Handle childId)
    {
      int ret = NativeMethods.EON_NR_RemoveChild(m_osgGraph, parentId.ID, childId.ID);
      ErrorCodeToException(ret);
    }


    public void LoadExternalVisual(Handle meshID, string fileName)
    {
      // Loads into the node named by meshID, the kind of node CreateExternalVisual makes. The file
      // name is passed as a narrow LPStr by default.
      int ret = NativeMethods.EON_NR_LoadExternalVisual(m_osgGraph, meshID.ID, fileName);
      ErrorCodeToException(ret);
    }

    #region Viewport

    public void CreateViewport(uint windowHandle, Handle thisId)
    {
      // The window comes first and the viewport ID second, the reverse of most other calls here,
      // which lead with the node ID.
      int ret = NativeMethods.EON_NR_CreateViewport(m_osgGraph, windowHandle, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteViewport(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteViewport(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void SetViewportProperties(Handle viewportID, float left, float bottom, float right, float top, Handle rootID, Handle cameraID, ColorRGB backgroundColor, bool clearColor, bool clearDepth, bool backgroundImageEnable)
    {
      // ColorRGB.GetArray supplies the background color as the float array the native signature
      // expects. rootID and cameraID are passed as bare IDs.
      int ret = NativeMethods.EON_NR_SetViewportProperties(m_osgGraph, viewportID.ID, left, bottom, right, top, rootID.ID, cameraID.ID, backgroundColor.GetArray(), clearColor, clearDepth, backgroundImageEnable);
      ErrorCodeToException(ret);
    }

    public void SetViewportTargetProperties(Handle viewportID, Handle targetTextureID, int targetMipLevel, int targetStereoView, int targetCubeside, int renderOrder, Handle[] dependViewportIDs)
    {
      // Converts the Handle array into bare IDs. Three handles with IDs 4, 9 and 12 become {4, 9,
      // 12} with a count of 3. An empty array sends a count of zero, and a null array throws
      // NullReferenceException at Length before any native call.
      uint[] depends = new uint[dependViewportIDs.Length];
      for (int i = 0; i < dependViewportIDs.Length; i++)
       depends[i] = dependViewportIDs[i].ID;
      
      // The count comes from the built array, so it always matches the number of IDs sent.
      int ret = NativeMethods.EON_NR_SetViewportTargetProperties(m_osgGraph, viewportID.ID, targetTextureID.ID, targetMipLevel, targetStereoView, targetCubeside, renderOrder, depends.Length, depends);
      ErrorCodeToException(ret);
    }

    #endregion

    #region Widget Texts

    public void SetTextProperties(Handle textID, string aText, string aFont, uint aFontHeight, Vector3 aPosition, Vector2 aSize, ColorRGBA aColor, ColorRGBA aDisabledColor, ColorRGBA aMouseoverColor, bool anEnabledFlag, bool aVisibleFlag, bool aStatisticsFlag, double aSimulationFPS, int aTextAlignment, bool anAutoFontHeightFlag, double anAutoFontHeightFactor, Vector2 aMinSize, Vector2 aMaxSize, bool anAbsoluteXAxisFlag, bool anAbsoluteYAxisFlag)
    {
      // The method takes text then font, but the native call receives aFont before aText to match
      // its signature. Colors are spread as alpha, red, green, blue. The enabled, visible,
      // statistics and auto-font-height flags become 1 or 0, while the two absolute-axis flags go
      // through as bools.
      int errorCode = NativeMethods.EON_NR_SetTextProperties(m_osgGraph, textID.ID, aFont, aText, aFontHeight, aPosition.X, aPosition.Y, aPosition.Z, aSize.X, aSize.Y, aColor.Alpha, aColor.Red, aColor.Green, aColor.Blue, aDisabledColor.Alpha, aDisabledColor.Red, aDisabledColor.Green, aDisabledColor.Blue, aMouseoverColor.Alpha, aMouseoverColor.Red, aMouseoverColor.Green, aMouseoverColor.Blue, (anEnabledFlag ? 1 : 0), (aVisibleFlag ? 1 : 0), (aStatisticsFlag ? 1 : 0), aSimulationFPS, aTextAlignment, (anAutoFontHeightFlag ? 1 : 0), anAutoFontHeightFactor, aMinSize.X, aMinSize.Y, aMaxSize.X, aMaxSize.Y, anAbsoluteXAxisFlag, anAbsoluteYAxisFlag);

      // Any negative result becomes a NativeRendererException with a fixed message, so the
      // specific mapping in ErrorCodeToException, such as -2 to ArgumentException, does not apply
      // here.
      if (errorCode < 0)
      {
        throw new NativeRendererException("Failed to set text properties");
      }
    }

    #endregion Widget Texts

    #region Widgets Axes

    internal void SetAxisWidgetProperties(Handle id, double aPosX, double aPosY, double aPosZ, double aSizeX, double aSizeY, bool anEnabledFlag, bool aVisibleFlag, double aRotX, double aRotY, double aRotZ, double aRotW, bool anAbsoluteXAxisFlag, bool anAbsoluteYAxisFlag)
    {
      // Position, size and the four rotation components pass straight through; only the enabled
      // and visible flags are converted to 1 or 0. Like the text setter, any negative result
      // throws one fixed-message exception.
      int errorCode = NativeMethods.EON_NR_SetAxisWidgetProperties(m_osgGraph, id.ID, aPosX, aPosY, aPosZ, aSizeX, aSizeY, (anEnabledFlag ? 1 : 0), (aVisibleFlag ? 1 : 0), aRotX, aRotY, aRotZ, aRotW, anAbsoluteXAxisFlag, anAbsoluteYAxisFlag);
      if (errorCode < 0)
      {
        throw new NativeRendererException("Failed to set axis widget properties");
      }
    }

    #endregion Widget Axes

    #region Widget Backgrounds

    public void SetGeometryProperties(Handle geomID, Vector3 aPosition, Vector2 aSize, ColorRGBA aColor, ColorRGBA aDisabledColor, ColorRGBA aMouseoverColor, ColorRGBA aMousedownColor, bool anEnabledFlag, bool aVisibleFlag, Vector2 aMinSize, Vector2 aMaxSize, bool anAbsoluteXAxisFlag, bool anAbsoluteYAxisFlag)
    {
      // Spreads four color sets, normal, disabled, mouseover and mousedown, each in alpha, red,
      // green, blue order, then the flags and size limits. Any negative status throws one fixed
      // message.
      int errorCode = NativeMethods.EON_NR_SetGeometryProperties(m_osgGraph, geomID.ID, aPosition.X, aPosition.Y, aPosition.Z, aSize.X, aSize.Y, aColor.Alpha, aColor.Red, aColor.Green, aColor.Blue, aDisabledColor.Alpha, aDisabledColor.Red, aDisabledColor.Green, aDisabledColor.Blue, aMouseoverColor.Alpha, aMouseoverColor.Red, aMouseoverColor.Green, aMouseoverColor.Blue, aMousedownColor.Alpha, aMousedownColor.Red, aMousedownColor.Green, aMousedownColor.Blue, (anEnabledFlag ? 1 : 0), (aVisibleFlag ? 1 : 0), aMinSize.X, aMinSize.Y, aMaxSize.X, aMaxSize.Y, anAbsoluteXAxisFlag, anAbsoluteYAxisFlag);
      if (errorCode < 0)
      {
        throw new NativeRendererException("Failed to set geometry properties");
      }
    }

    public void SetBackgroundImageMaterial(Handle thisId, Handle materialId)
    {
      int ret = NativeMethods.EON_NR_SetBackgroundImageMaterial(m_osgGraph, thisId.ID, materialId.ID);
      ErrorCodeToException(ret);
    }

    public void SetGeometryMaterial(Handle thisId, Handle materialId)
    {
      // State code 0 replaces the material for the normal state. The three methods below use the
      // same native call with 1, 2 and 3 for the disabled, mouseover and mousedown materials, so
      // the numbering must stay in step with the native side.
      int ret = NativeMethods.EON_NR_SetGeometryMaterial(m_osgGraph, thisId.ID, materialId.ID, 0);
      ErrorCodeToException(ret);
    }

    public void SetGeometryDisabledMaterial(Handle thisId, Handle materialId)
    {
      // Same call as SetGeometryMaterial with state 1; only the state number differs between these
      // four wrappers.
      int ret = NativeMethods.EON_NR_SetGeometryMaterial(m_osgGraph, thisId.ID, materialId.ID, 1);
      ErrorCodeToException(ret);
    }

    public void SetGeometryMouseoverMaterial(Handle thisId, Handle materialId)
    {
      int ret = NativeMethods.EON_NR_SetGeometryMaterial(m_osgGraph, thisId.ID, materialId.ID, 2);
      ErrorCodeToException(ret);
    }

    public void SetGeometryMousedownMaterial(Handle thisId, Handle materialId)
    {
      int ret = NativeMethods.EON_NR_SetGeometryMaterial(m_osgGraph, thisId.ID, materialId.ID, 3);
      ErrorCodeToException(ret);
    }

    public void SetScreenProperties(Handle screenID, Vector2 aPosition, Vector2 aSize, bool anEnabledFlag, bool aVisibleFlag, Vector2 aMinSize, Vector2 aMaxSize, bool anAbsoluteXAxisFlag, bool anAbsoluteYAxisFlag)
    {
      // Screens are placed in two dimensions, so only X and Y of position and size are sent. The
      // flags become 1 or 0, and any negative status throws a fixed-message exception.
      int errorCode = NativeMethods.EON_NR_SetScreenProperties(m_osgGraph, screenID.ID, aPosition.X, aPosition.Y, aSize.X, aSize.Y, (anEnabledFlag ? 1 : 0), (aVisibleFlag ? 1 : 0), aMinSize.X, aMinSize.Y, aMaxSize.X, aMaxSize.Y, anAbsoluteXAxisFlag, anAbsoluteYAxisFlag);
      if (errorCode < 0)
      {
        throw new NativeRendererException("Failed to set screen properties");
      }
    }

    #endregion Widget Backgrounds

    #region Cameras

    public void SetAutoTransformProperties(Handle thisId, double autoUpdateEyeMovementTolerance, int autoRotateMode, bool autoScaleToScreen)
    {
      // Forwards the three settings unchanged. A negative status throws a fixed-message
      // NativeRendererException rather than going through ErrorCodeToException.
      int errorCode = NativeMethods.EON_NR_SetAutoTransformProperties(m_osgGraph, thisId.ID, autoUpdateEyeMovementTolerance, autoRotateMode, autoScaleToScreen);
      if (errorCode < 0)
      {
        throw new NativeRendererException("Failed to set AutoTransform properties");
      }
    }
    public void SetCameraProperties(Handle camID, int projectionType, int fieldOfViewBinding, int fieldSpecificationMode, float fieldOfView, bool autoNearFar, float nearClip, float farClip, bool uniform, float left, float right, float bottom, float top, double eyeSeparation, double focusDistance)
    {
      // Every argument is forwarded unchanged. The failure message names a PerspectiveCamera
      // whatever projectionType was passed.
      int errorCode = NativeMethods.EON_NR_SetCameraProperties(m_osgGraph, camID.ID, projectionType, fieldOfViewBinding, fieldSpecificationMode, fieldOfView, autoNearFar, nearClip, farClip, uniform, left, right, bottom, top, eyeSeparation, focusDistance);
      if (errorCode < 0)
      {
        throw new NativeRendererException("Failed to set PerspectiveCamera properties");
      }
    }
    public void SetCameraProperties(Handle camID, int projectionType, int fieldOfViewBinding, int fieldSpecificationMode, Matrix4 transform, float fieldOfView, bool autoNearFar, float nearClip, float farClip, bool uniform, float left, float right, float bottom, float top, double eyeSeparation, double focusDistance)
    {
      int errorCode = NativeMethods.EON_NR_SetCameraProperties(m_osgGraph, camID.ID, projectionType, fieldOfViewBinding, fieldSpecificationMode, fieldOfView, autoNearFar, nearClip, farClip, uniform, left, right, bottom, top, eyeSeparation, focusDistance);
      if (errorCode < 0)
      {
        throw new NativeRendererException("Failed to set PerspectiveCamera properties");
      }
    }
    #endregion Cameras

    #region Shapes

    public void SetShapeProperties(Handle thisId, Handle materialId, Handle geometryId)
    {
      // Sets material and geometry in one native call; the two single-field setters below let
      // either be replaced alone.
      int ret = NativeMethods.EON_NR_SetShapeProperties(m_osgGraph, thisId.ID, materialId.ID, geometryId.ID);
      ErrorCodeToException(ret);
    }

    public void SetShapeMaterial(Handle thisId, Handle materialId)
    {
      int ret = NativeMethods.EON_NR_SetShapeMaterial(m_osgGraph, thisId.ID, materialId.ID);
      ErrorCodeToException(ret);
    }

    public void SetShapeGeometry(Handle thisId, Handle geometryId)
    {
      int ret = NativeMethods.EON_NR_SetShapeGeometry(m_osgGraph, thisId.ID, geometryId.ID);
      ErrorCodeToException(ret);
    }

    #endregion Shapes

    #region Window Handling

    public uint CreateWindow(IntPtr windowHandle)
    {
      // Returns the non-negative native result itself, cast to uint; a return of 2, for example,
      // yields 2u. Negative values throw in ErrorCodeToException first, so the cast never wraps a
      // negative number.
      int ret = NativeMethods.EON_NR_CreateWindow(m_osgGraph, windowHandle);
      ErrorCodeToException(ret);
      return (uint)ret;
    }

    public uint CreateWindow(IntPtr display, uint windowHandle)
    {
      // Same handling as the other CreateWindow overload, but the native side receives an X
      // display pointer and a uint window ID.
      int ret = NativeMethods.EON_NR_CreateWindowXlib(m_osgGraph, display, windowHandle);
      ErrorCodeToException(ret);
      return (uint)ret;
    }

    #endregion

    public void SetTransformProperties(Handle thisId, float[] transformMatrix)
    {
      // Float arrays go to the single-precision entry point. The array is passed as is, with no
      // null or length check on the managed side.
      int ret = NativeMethods.EON_NR_SetTransformfProperties(m_osgGraph, thisId.ID, transformMatrix);
      ErrorCodeToException(ret);
    }

    public void SetTransformProperties(Handle thisId, double[] transformMatrix)
    {
      int ret = NativeMethods.EON_NR_SetTransformProperties(m_osgGraph, thisId.ID, transformMatrix);
      ErrorCodeToException(ret);
    }

    public void SetTransformProperties(Handle thisId, Matrix4F transform)
    {
      // Checked before flattening, so a null matrix throws ArgumentNullException instead of
      // failing inside GetElement.
      if( null == transform )
        throw new ArgumentNullException( "transform" );

      // Flattens row by row into floats with the same index rule as ArrayFromMatrix4, 4*i + j, and
      // sends them to the single-precision entry point.
      float[] matrix = new float[16];
      for (int i = 0; i < 4; ++i)
      {
        for (int j = 0; j < 4; j++)
        {
          matrix[4 * i + j] = transform.GetElement(i, j);
        }
      }
      int ret = NativeMethods.EON_NR_SetTransformfProperties(m_osgGraph, thisId.ID, matrix);
      ErrorCodeToException(ret);
    }

    public void SetTransformProperties(Handle thisId, Matrix4 transform)
    {
      if( null == transform )
        throw new ArgumentNullException( "transform" );

      // Same row-by-row flattening, but kept in doubles and sent to the double-precision entry
      // point.
      double[] matrix = new double[16];
      for (int i = 0; i < 4; ++i)
      {
        for (int j = 0; j < 4; j++)
        {
          matrix[4 * i + j] = transform.GetElement(i, j);
        }
      }
      int ret = NativeMethods.EON_NR_SetTransformProperties(m_osgGraph, thisId.ID, matrix);
      ErrorCodeToException(ret);
    }

    public void SetLevelOfDetailProperties(Handle thisId, float[] rl)
    {
      if( null == rl )
        throw new ArgumentNullException( "rl" );
      // The range count is the array length cast to uint. For example, ranges {0, 50, 200} are
      // sent with a count of 3.
      int ret = NativeMethods.EON_NR_SetLevelOfDetailProperties(m_osgGraph, thisId.ID, rl, (uint)rl.Length );
      ErrorCodeToException(ret);
    }

    public void SetSwitchProperties(Handle thisId, uint val)
    {
      // The value is forwarded unchanged; how the native switch interprets it is decided there.
      int ret = NativeMethods.EON_NR_SetSwitchProperties(m_osgGraph, thisId.ID, val);
      ErrorCodeToException(ret);
    }

    public void SetMaterialProperties(Handle thisId, ColorRGB ambient, ColorRGB diffuse, ColorRGB specular, ColorRGB emissive, float shininess, float opacity, CullMode cullFace, RenderBin renderBin, PolygonMode polygonMode)
    {
      // All four colors are checked before any native call, and the first null one is named in the
      // ArgumentNullException.
      if( null == ambient )
        throw new ArgumentNullException( "ambient" );
      if( null == diffuse )
        throw new ArgumentNullException( "diffuse" );
      if( null == specular )
        throw new ArgumentNullException( "specular" );
      if( null == emissive )
        throw new ArgumentNullException( "emissive" );

      // The enums are cast to int, so the native side receives their underlying numbers.
      // Renumbering a CullMode, RenderBin or PolygonMode member changes what the renderer gets.
      int ret = NativeMethods.EON_NR_SetMaterialProperties(m_osgGraph, thisId.ID, ambient.GetArray(), diffuse.GetArray(), specular.GetArray(), emissive.GetArray(), shininess, opacity, (int)cullFace, (int)renderBin, (int)polygonMode);
      ErrorCodeToException(ret);
    }

    public void SetMaterialTexture(Handle thisId, uint textureSet, Handle textureID)
    {
      // textureSet is forwarded unchanged and selects which texture slot of the material receives
      // textureID.
      int ret = NativeMethods.EON_NR_SetMaterialTexture(m_osgGraph, thisId.ID, textureSet, textureID.ID);
      ErrorCodeToException(ret);
    }

    public void SetMultiMaterialProperties(Handle thisId, Handle[] subMaterialIDs)
    {
      // Converts sub-material handles to bare IDs in order, so the position of each handle in the
      // array is the position the native side sees; an empty array sends a count of zero.
      uint[] ids = new uint[subMaterialIDs.Length];
      for (int i = 0; i < subMaterialIDs.Length; i++)
       ids[i] = subMaterialIDs[i].ID;
      
      int ret = NativeMethods.EON_NR_SetMultiMaterialProperties(m_osgGraph, thisId.ID, ids.Length, ids);
      ErrorCodeToException(ret);
    }

    public void SetTextureProperties(Handle thisId, uint wrapModeU, uint wrapModeV, uint wrapModeW, uint minFilterMode, uint magFilterMode, float maxAnisotropy, ColorRGBA borderColor, double[] matrix)
    {
      // Only borderColor is null-checked; matrix is passed straight through.
      if( null == borderColor )
        throw new ArgumentNullException( "borderColor" );
      int ret = NativeMethods.EON_NR_SetTextureProperties(m_osgGraph, thisId.ID, wrapModeU, wrapModeV, wrapModeW, minFilterMode, magFilterMode, maxAnisotropy, borderColor.GetArray(), matrix);
      ErrorCodeToException(ret);
    }

    public void SetTextureProperties(Handle thisId, uint wrapModeU, uint wrapModeV, uint wrapModeW, uint minFilterMode, uint magFilterMode, float maxAnisotropy, ColorRGBA borderColor, Matrix4 matrix)
    {
      // as long as this is a matrix, this conversion needs to be done
      double[] texMatrix = new double[16];
      for (int i = 0; i < 4; ++i)
      {
        for (int j = 0; j < 4; j++)
        {
          // Row-by-row flattening with index 4*i + j, the same layout SetTransformProperties uses
          // for Matrix4.
          texMatrix[4 * i + j] = matrix.GetElement(i, j);
        }
      }
      // Delegates to the double[] overload, so borderColor is null-checked only after the matrix
      // has been flattened.
      SetTextureProperties(thisId, wrapModeU, wrapModeV, wrapModeW, minFilterMode, magFilterMode, maxAnisotropy, borderColor, texMatrix);
    }

    public void SetRenderTextureProperties(Handle thisId, int width, int height, int depth, int type, int pixelFormat, int mipMapLevels, bool stereo, bool renderToImage)
    {
      // All values are forwarded unchanged, and the two bools are marshalled as four-byte BOOLs by
      // default.
      int ret = NativeMethods.EON_NR_SetRenderTextureProperties(m_osgGraph, thisId.ID, width, height, depth, type, pixelFormat, mipMapLevels, stereo, renderToImage);
      ErrorCodeToException(ret);
    }

    public RawImage ReadRenderTexture(Handle thisId)
    {
      int width, height, depth;
      int type, pixelFormat, packing, pixelSizeInBits;
      int rawSize;
      nint rawData;
      // Only width, height, pixelFormat, rawSize and rawData feed the result; the other out values
      // are read but not used in the returned image.
      int ret = NativeMethods.EON_NR_ReadRenderTexture(m_osgGraph, thisId.ID, out width, out height, out depth, out type, out pixelFormat, out packing, out pixelSizeInBits, out rawSize, out rawData);
      ErrorCodeToException(ret);
      // Returns null instead of throwing when the native side reports no image: zero width, zero
      // size or a null buffer.
      if (width == 0 || rawSize == 0 || rawData == IntPtr.Zero)
      {
        return null;
      }
      byte[] data = new byte[rawSize];
      // Copies exactly rawSize bytes out of native memory, so the managed array is independent of
      // the native buffer.
      System.Runtime.InteropServices.Marshal.Copy(rawData, data, 0, rawSize);
      RawImage rawImage = new RawImage(width, height, (PixelFormat)pixelFormat, data);
      // Freed only after the copy, so the RawImage never refers to native memory. FreeCoTaskMem
      // requires the native side to have allocated the buffer with the COM task allocator.
      System.Runtime.InteropServices.Marshal.FreeCoTaskMem(rawData);
      return rawImage;
    }

    public void SetSkyboxProperties(Handle thisId, Vector3 aSize)
    {
      // The null check comes first because GetArray would otherwise fail on a null vector; the
      // resulting double array is what the native signature takes.
      if( null == aSize )
        throw new ArgumentNullException( "aSize" );
      int ret = NativeMethods.EON_NR_SetSkyboxProperties(m_osgGraph, thisId.ID, aSize.GetArray());
      ErrorCodeToException(ret);
    }

    public void SetBoxProperties(Handle thisId, Vector3F center, Vector3F boxsize)
    {
      if( null == center )
        throw new ArgumentNullException( "center" );
      if( null == boxsize )
        throw new ArgumentNullException( "boxsize" );
      // Both vectors are checked before either is converted, so the native call is never reached
      // with a partial argument set.
      int ret = NativeMethods.EON_NR_SetBoxProperties(m_osgGraph, thisId.ID, center.GetArray(), boxsize.GetArray());
      ErrorCodeToException(ret);
    }

    public void SetConeProperties(Handle thisId, Vector3F center, float radius, float height)
    {
      if( null == center )
        throw new ArgumentNullException( "center" );
      // center becomes a float array and radius and height pass straight through; the cylinder
      // setter below has the identical shape.
      int ret = NativeMethods.EON_NR_SetConeProperties(m_osgGraph, thisId.ID, center.GetArray(), radius, height);
      ErrorCodeToException(ret);
    }

    public void SetCylinderProperties(Handle thisId, Vector3F center, float radius, float height)
    {
      if( null == center )
        throw new ArgumentNullException( "center" );
      int ret = NativeMethods.EON_NR_SetCylinderProperties(m_osgGraph, thisId.ID, center.GetArray(), radius, height);
      ErrorCodeToException(ret);
    }

    public void SetSphereProperties(Handle thisId, float radius)
    {
      // Only a radius is sent; there is no center argument for spheres.
      int ret = NativeMethods.EON_NR_SetSphereProperties(m_osgGraph, thisId.ID, radius);
      ErrorCodeToException(ret);
    }

    public void SetIndexedSetCoordinates(Handle thisId, Handle coordinatesID)
    {
      // Links the indexed set to a Coordinates node by ID; SetIndexedSetColors does the same for a
      // Colors node.
      int ret = NativeMethods.EON_NR_SetIndexedSetCoordinates(m_osgGraph, thisId.ID, coordinatesID.ID);
      ErrorCodeToException(ret);
    }

    public void SetIndexedSetColors(Handle thisId, Handle colorsID)
    {
      int ret = NativeMethods.EON_NR_SetIndexedSetColors(m_osgGraph, thisId.ID, colorsID.ID);
      ErrorCodeToException(ret);
    }

    public void SetIndexedSetCoordinateIndices(Handle thisId, int[] coordinateIndices)
    {
      // The count sent is the number of indices, taken from the array length; a null array throws
      // NullReferenceException before the native call.
      int ret = NativeMethods.EON_NR_SetIndexedSetCoordinateIndices(m_osgGraph, thisId.ID, coordinateIndices.Length, coordinateIndices);
      ErrorCodeToException(ret);
    }

    public void SetIndexedSetColorIndices(Handle thisId, int[] colorIndices)
    {
      int ret = NativeMethods.EON_NR_SetIndexedSetColorIndices(m_osgGraph, thisId.ID, colorIndices.Length, colorIndices);
      ErrorCodeToException(ret);
    }

    public void SetCoordinatesProperties(Handle thisId, float[] coordinates)
    {
      // The count is the number of xyz triples. Nine floats give 3 coordinates, and ten floats
      // also give 3, because integer division drops the remainder while the whole array is still
      // passed.
      int ret = NativeMethods.EON_NR_SetCoordinatesProperties(m_osgGraph, thisId.ID, coordinates.Length / 3, coordinates);
      ErrorCodeToException(ret);
    }

    public void SetColorsProperties(Handle thisId, float[] colors)
    {
      // The count is the number of four-float colors. Eight floats give 2 colors, and an array
      // whose length is not a multiple of 4 is rounded down.
      int ret = NativeMethods.EON_NR_SetColorsProperties(m_osgGraph, thisId.ID, colors.Length / 4, colors);
      ErrorCodeToException(ret);
    }

    public void SetLightProperties(Handle thisId, float[] ambient, float[] diffuse, float[] specular)
    {
      // The three float arrays are passed as is, with no null or length checks on the managed
      // side.
      int ret = NativeMethods.EON_NR_SetLightProperties(m_osgGraph, thisId.ID, ambient, diffuse, specular);
      ErrorCodeToException(ret);
    }

    public void SetLightProperties( Handle thisId, ColorRGB ambient, ColorRGB diffuse, ColorRGB specular )
    {
      if( null == ambient )
        throw new ArgumentNullException( "ambient" );
      if( null == diffuse )
        throw new ArgumentNullException( "diffuse" );
      if( null == specular )
        throw new ArgumentNullException( "specular" );
      // Converts each ColorRGB to the float array the same native entry point takes, after
      // checking all three for null.
      int ret = NativeMethods.EON_NR_SetLightProperties( m_osgGraph, thisId.ID, ambient.GetArray(), diffuse.GetArray(), specular.GetArray() );
      ErrorCodeToException( ret );
    }

    public void SetSpotLightProperties( Handle thisId, float exponent, float cutOff, float constantAtt, float linearAtt, float quadraticAtt )
    {
      // The exponent, cut-off and three attenuation factors are forwarded unchanged.
      int ret = NativeMethods.EON_NR_SetSpotLightProperties( m_osgGraph, thisId.ID, exponent, cutOff, constantAtt, linearAtt, quadraticAtt );
      ErrorCodeToException( ret );
    }

    public void SetMeshResource(Handle thisId, Handle meshResourceID)
    {
      // Links a node to a mesh resource by ID; SetTextureResource does the same for a texture and
      // an image resource.
      int ret = NativeMethods.EON_NR_SetMeshResource(m_osgGraph, thisId.ID, meshResourceID.ID);
      ErrorCodeToException(ret);
    }

    public void SetTextureResource(Handle thisId, Handle imageResourceID)
    {
      int ret = NativeMethods.EON_NR_SetTextureResource(m_osgGraph, thisId.ID, imageResourceID.ID);
      ErrorCodeToException(ret);
    }

    public void LoadImageResource(Handle thisId, uint fileSize, byte[] fileData, string filename)
    {
      // fileSize is forwarded as given and is not compared with fileData.Length.
      int ret = NativeMethods.EON_NR_LoadImageResource(m_osgGraph, thisId.ID, fileSize, fileData, filename);
      ErrorCodeToException(ret);
    }

    // This is for the artificial image creation
    public RawImage ReadImageResource(Handle thisId)
    {
      int width, height, depth;
      int type, pixelFormat, packing, pixelSizeInBits;
      int rawSize;
      nint rawData;
      // Follows the same read, copy, then FreeCoTaskMem sequence as ReadRenderTexture, with the
      // same null result when no image data comes back.
      int ret = NativeMethods.EON_NR_ReadImageResource(m_osgGraph, thisId.ID, out width, out height, out depth, out type, out pixelFormat, out packing, out pixelSizeInBits, out rawSize, out rawData);
      ErrorCodeToException(ret);
      if (width == 0 || rawSize == 0 || rawData == IntPtr.Zero)
      {
        return null;
      }
      byte[] data = new byte[rawSize];
      System.Runtime.InteropServices.Marshal.Copy(rawData, data, 0, rawSize);
      RawImage rawImage = new RawImage(width, height, (PixelFormat)pixelFormat, data);
      System.Runtime.InteropServices.Marshal.FreeCoTaskMem(rawData);
      return rawImage;
    }

    public void LoadMeshResource(Handle thisId, uint fileSize, byte[] fileData)
    {
      int ret = NativeMethods.EON_NR_LoadMeshResource(m_osgGraph, thisId.ID, fileSize, fileData);
      ErrorCodeToException(ret);
    }

    public void SetTextResourceData(Handle thisId, string data)
    {
      // The string is marshalled as a narrow LPStr, as the declaration specifies.
      int ret = NativeMethods.EON_NR_SetTextResourceData(m_osgGraph, thisId.ID, data);
      ErrorCodeToException(ret);
    }
    
    #region ShaderMaterial
    public void SetShaderMaterialName(Handle thisId, string name)
    {
      // The name is marshalled as a narrow LPStr by default.
      int ret = NativeMethods.EON_NR_SetShaderMaterialName(m_osgGraph, thisId.ID, name);
      ErrorCodeToException(ret);
    }
    public void SetShaderMaterialUniform(Handle thisId, string name, float value)
    {
      // Forwards to SetShaderMaterialUniformFloat; the typed overloads in this group each pick the
      // native uniform entry point by value type.
      SetShaderMaterialUniformFloat(thisId, name, value);
    }

    public void SetShaderMaterialUniform(Handle thisId, string name, Vector2 value)
    {
      // The double components are narrowed to float, so precision beyond single float is lost.
      float[] array = new float[2] { (float)value.X, (float)value.Y };
      SetShaderMaterialUniformVec2(thisId, name, array);
    }
    public void SetShaderMaterialUniform(Handle thisId, string name, Vector2F value)
    {
      // Vector2F is already single precision, so its own array is passed without conversion.
      SetShaderMaterialUniformVec2( thisId, name, value.GetArray() );
    }

    public void SetShaderMaterialUniform(Handle thisId, string name, Vector3 value)
    {
      float[] array = new float[3] { (float)value.X, (float)value.Y, (float)value.Z };
      SetShaderMaterialUniformVec3(thisId, name, array);
    }
    public void SetShaderMaterialUniform(Handle thisId, string name, Vector3F value)
    {
      SetShaderMaterialUniformVec3( thisId, name, value.GetArray() );
    }

    public void SetShaderMaterialUniform(Handle thisId, string name, Vector4 value)
    {
      float[] array = new float[4] { (float)value.X, (float)value.Y, (float)value.Z, (float)value.W };
      SetShaderMaterialUniformVec4(thisId, name, array);
    }
    public void SetShaderMaterialUniform(Handle thisId, string name, Vector4F value)
    {
      SetShaderMaterialUniformVec4( thisId, name, value.GetArray() );
    }

    public void SetShaderMaterialUniform(Handle thisId, string name, Matrix2 value)
    {
      // Packs the 2x2 matrix row by row: [0,0], [0,1], then [1,0], [1,1].
      float[] array = new float[4] { (float)value[0, 0], (float)value[0, 1], (float)value[1, 0], (float)value[1, 1] };
      SetShaderMaterialUniformMatrix2x2(thisId, name, array);
    }
    public void SetShaderMaterialUniform(Handle thisId, string name, Matrix2F value)
    {
      float[] array = new float[4] { value[0, 0], value[0, 1], value[1, 0], value[1, 1] };
      SetShaderMaterialUniformMatrix2x2(thisId, name, array);
    }

    public void SetShaderMaterialUniform(Handle thisId, string name, Matrix3 value)
    {
      // Row-major packing at index 3*r + c, so element [1, 2] lands at index 5; values are
      // narrowed to float.
      float[] array = new float[9]  { (float)value[0, 0], (float)value[0, 1], (float)value[0, 2]
                                    , (float)value[1, 0], (float)value[1, 1], (float)value[1, 2]
                                    , (float)value[2, 0], (float)value[2, 1], (float)value[2, 2] };
      SetShaderMaterialUniformMatrix3x3(thisId, name, array);
    }
    public void SetShaderMaterialUniform(Handle thisId, string name, Matrix3F value)
    {
      float[] array = new float[9]  { value[0, 0], value[0, 1], value[0, 2]
                                    , value[1, 0], value[1, 1], value[1, 2]
                                    , value[2, 0], value[2, 1], value[2, 2] };
      SetShaderMaterialUniformMatrix3x3(thisId, name, array);
    }

    public void SetShaderMaterialUniform(Handle thisId, string name, Matrix4 value)
    {
      // Row-major packing at index 4*r + c, so element [2, 3] lands at index 11, with each double
      // narrowed to float.
      float[] array = new float[16] { (float)value[0, 0], (float)value[0, 1], (float)value[0, 2], (float)value[0, 3]
                                    , (float)value[1, 0], (float)value[1, 1], (float)value[1, 2], (float)value[1, 3]
                                    , (float)value[2, 0], (float)value[2, 1], (float)value[2, 2], (float)value[2, 3]
                                    , (float)value[3, 0], (float)value[3, 1], (float)value[3, 2], (float)value[3, 3] };
      SetShaderMaterialUniformMatrix4x4(thisId, name, array);
    }
    public void SetShaderMaterialUniform(Handle thisId, string name, Matrix4F value)
    {
      float[] array = new float[16] { value[0, 0], value[0, 1], value[0, 2], value[0, 3]
                                    , value[1, 0], value[1, 1], value[1, 2], value[1, 3]
                                    , value[2, 0], value[2, 1], value[2, 2], value[2, 3]
                                    , value[3, 0], value[3, 1], value[3, 2], value[3, 3] };
      SetShaderMaterialUniformMatrix4x4(thisId, name, array);
    }
    
    public void SetShaderMaterialUniformFloat(Handle thisId, string name, float value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformFloat(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformFloatArray(Handle thisId, string name, float[] values)
    {
      // The count is the number of floats; a null array throws NullReferenceException at Length.
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformFloatArray(m_osgGraph, thisId.ID, name, values.Length, values);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformFloatArray(Handle thisId, string name, double[] values)
    {
      // Narrows each double to float into a new array of the same length, so the count sent equals
      // the number of values.
      float[] array = new float[values.Length];
      for( int i = 0; i < values.Length; ++i )
      {
        array[i] = (float)values[i];
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformFloatArray(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformVec2(Handle thisId, string name, float[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformVec2(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformVec2Array(Handle thisId, string name, Vector2[] values)
    {
      // Interleaves X and Y per vector. Three vectors give six floats, and the count sent is 3,
      // the number of vectors, not 6.
      float[] array = new float[2 * values.Length];
      for( int i = 0; i < values.Length; ++i )
      {
        array[2 * i + 0] = (float)values[i].X;
        array[2 * i + 1] = (float)values[i].Y;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformVec2Array(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformVec2Array(Handle thisId, string name, Vector2F[] values)
    {
      float[] array = new float[2 * values.Length];
      for (int i = 0; i < values.Length; ++i)
      {
        array[2 * i + 0] = (float)values[i].X;
        array[2 * i + 1] = (float)values[i].Y;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformVec2Array(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformVec3(Handle thisId, string name, float[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformVec3(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformVec3Array(Handle thisId, string name, Vector3[] values)
    {
      // Interleaves X, Y, Z per vector. Two vectors give six floats with a count of 2.
      float[] array = new float[3 * values.Length];
      for( int i = 0; i < values.Length; ++i )
      {
        array[3 * i + 0] = (float)values[i].X;
        array[3 * i + 1] = (float)values[i].Y;
        array[3 * i + 2] = (float)values[i].Z;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformVec3Array(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformVec3Array(Handle thisId, string name, Vector3F[] values)
    {
      float[] array = new float[3 * values.Length];
      for (int i = 0; i < values.Length; ++i)
      {
        array[3 * i + 0] = (float)values[i].X;
        array[3 * i + 1] = (float)values[i].Y;
        array[3 * i + 2] = (float)values[i].Z;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformVec3Array(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformVec3Array(Handle thisId, string name, ColorRGB[] values)
    {
      // Each color contributes red, green, blue in that order, narrowed to float.
      float[] array = new float[3 * values.Length];
      for( int i = 0; i < values.Length; ++i )
      {
        array[3 * i + 0] = (float)values[i].Red;
        array[3 * i + 1] = (float)values[i].Green;
        array[3 * i + 2] = (float)values[i].Blue;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformVec3Array(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformVec4(Handle thisId, string name, float[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformVec4(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformVec4Array(Handle thisId, string name, Vector4[] values)
    {
      float[] array = new float[4 * values.Length];
      for( int i = 0; i < values.Length; ++i )
      {
        array[4 * i + 0] = (float)values[i].X;
        array[4 * i + 1] = (float)values[i].Y;
        array[4 * i + 2] = (float)values[i].Z;
        array[4 * i + 3] = (float)values[i].W;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformVec4Array(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformVec4Array(Handle thisId, string name, Vector4F[] values)
    {
      float[] array = new float[4 * values.Length];
      for (int i = 0; i < values.Length; ++i)
      {
        array[4 * i + 0] = (float)values[i].X;
        array[4 * i + 1] = (float)values[i].Y;
        array[4 * i + 2] = (float)values[i].Z;
        array[4 * i + 3] = (float)values[i].W;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformVec4Array(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformVec4Array(Handle thisId, string name, ColorRGBA[] values)
    {
      // Colors are packed red, green, blue, alpha here, whereas SetTextProperties and
      // SetGeometryProperties send alpha first.
      float[] array = new float[4 * values.Length];
      for( int i = 0; i < values.Length; ++i )
      {
        array[4 * i + 0] = (float)values[i].Red;
        array[4 * i + 1] = (float)values[i].Green;
        array[4 * i + 2] = (float)values[i].Blue;
        array[4 * i + 3] = (float)values[i].Alpha;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformVec4Array(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformInt(Handle thisId, string name, int value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformInt(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformIntArray(Handle thisId, string name, int[] values)
    {
      // The count is the number of ints in the array.
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformIntArray(m_osgGraph, thisId.ID, name, values.Length, values);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformInt2(Handle thisId, string name, int[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformInt2(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformInt2Array(Handle thisId, string name, Vector2Int32[] values)
    {
      // Interleaves X and Y of each integer vector; the count sent is the number of vectors.
      int[] array = new int[2 * values.Length];
      for( int i = 0; i < values.Length; ++i )
      {
        array[2 * i + 0] = values[i].X;
        array[2 * i + 1] = values[i].Y;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformInt2Array(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformInt3(Handle thisId, string name, int[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformInt3(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformInt3Array(Handle thisId, string name, Vector3Int32[] values)
    {
      int[] array = new int[3 * values.Length];
      for( int i = 0; i < values.Length; ++i )
      {
        array[3 * i + 0] = values[i].X;
        array[3 * i + 1] = values[i].Y;
        array[3 * i + 2] = values[i].Z;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformInt3Array(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformInt4(Handle thisId, string name, int[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformInt4(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformInt4Array(Handle thisId, string name, Vector4Int32[] values)
    {
      int[] array = new int[4 * values.Length];
      for( int i = 0; i < values.Length; ++i )
      {
        array[4 * i + 0] = values[i].X;
        array[4 * i + 1] = values[i].Y;
        array[4 * i + 2] = values[i].Z;
        array[4 * i + 3] = values[i].W;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformInt4Array(m_osgGraph, thisId.ID, name, values.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformBool(Handle thisId, string name, bool value)
    {
      // A single bool parameter is marshalled as a four-byte BOOL by default.
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformBool(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformBoolArray(Handle thisId, string name, bool[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformBoolArray(m_osgGraph, thisId.ID, name, value.Length, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformBool2(Handle thisId, string name, bool[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformBool2(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformBool2Array(Handle thisId, string name, Vector2Bool[] value)
    {
      // Interleaves X and Y of each bool vector; the count is the number of vectors, half the
      // length of the packed array.
      bool[] array = new bool[2 * value.Length];
      for( int i = 0; i < value.Length; ++i )
      {
        array[2 * i + 0] = value[i].X;
        array[2 * i + 1] = value[i].Y;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformBool2Array(m_osgGraph, thisId.ID, name, value.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformBool3(Handle thisId, string name, bool[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformBool3(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformBool3Array(Handle thisId, string name, Vector3Bool[] value)
    {
      bool[] array = new bool[3 * value.Length];
      for( int i = 0; i < value.Length; ++i )
      {
        array[3 * i + 0] = value[i].X;
        array[3 * i + 1] = value[i].Y;
        array[3 * i + 2] = value[i].Z;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformBool3Array(m_osgGraph, thisId.ID, name, value.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformBool4(Handle thisId, string name, bool[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformBool4(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformBool4Array(Handle thisId, string name, Vector4Bool[] value)
    {
      bool[] array = new bool[4 * value.Length];
      for( int i = 0; i < value.Length; ++i )
      {
        array[4 * i + 0] = value[i].X;
        array[4 * i + 1] = value[i].Y;
        array[4 * i + 2] = value[i].Z;
        array[4 * i + 3] = value[i].W;
      }
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformBool4Array(m_osgGraph, thisId.ID, name, value.Length, array);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformMatrix2x2(Handle thisId, string name, float[] value)
    {
      // The caller's array is passed as is and is expected to hold 4 floats in row-major order,
      // the layout the Matrix2 overloads build.
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformMatrix2x2(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformMatrix3x3(Handle thisId, string name, float[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformMatrix3x3(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformMatrix4x4(Handle thisId, string name, float[] value)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformMatrix4x4(m_osgGraph, thisId.ID, name, value);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialUniformSampler(Handle thisId, string name, Handle textureId, int textureUnit)
    {
      // Binds a texture ID to the named sampler together with a texture unit number, both
      // forwarded unchanged.
      int ret = NativeMethods.EON_NR_SetShaderMaterialUniformSampler(m_osgGraph, thisId.ID, name, textureId.ID, textureUnit);
      ErrorCodeToException(ret);
    }

    #endregion ShaderMaterial

    #region LightModelState
    public void CreateLightModelState(Handle thisId)
    {
      // Light model states are separate objects that take effect once attached to a node through
      // AddStateAttribute.
      int ret = NativeMethods.EON_NR_CreateLightModelState(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteLightModelState(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteLightModelState(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void CreateFogState(Handle thisId)
    {
      // Fog states are configured with SetFogStateProperties and attached with AddStateAttribute,
      // like the light model state.
      int ret = NativeMethods.EON_NR_CreateFogState(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteFogState(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteFogState(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void SetLightModelStateProperties(Handle thisId, float[] ambientColor)
    {
      int ret = NativeMethods.EON_NR_SetLightModelStateProperties(m_osgGraph, thisId.ID, ambientColor);
      ErrorCodeToException(ret);
    }

    public void SetFogStateProperties(Handle thisId, int mode, float[] color, float startDistance, float endDistance, float density)
    {
      // mode is an int and color a float array; the distances and density are forwarded unchanged.
      int ret = NativeMethods.EON_NR_SetFogStateProperties(m_osgGraph, thisId.ID, mode, color, startDistance, endDistance, density);
      ErrorCodeToException(ret);
    }

    public void AddStateAttribute(Handle nodeId, Handle attributeId)
    {
      // Attaches the attribute ID to the node ID; RemoveStateAttribute detaches it with the same
      // pair.
      int ret = NativeMethods.EON_NR_AddStateAttribute(m_osgGraph, nodeId.ID, attributeId.ID);
      ErrorCodeToException(ret);
    }

    public void RemoveStateAttribute(Handle nodeId, Handle attributeId)
    {
      int ret = NativeMethods.EON_NR_RemoveStateAttribute(m_osgGraph, nodeId.ID, attributeId.ID);
      ErrorCodeToException(ret);
    }
    #endregion

    #region DepthState
    public void CreateDepthState(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_CreateDepthState(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void DeleteDepthState(Handle thisId)
    {
      int ret = NativeMethods.EON_NR_DeleteDepthState(m_osgGraph, thisId.ID);
      ErrorCodeToException(ret);
    }

    public void SetDepthStateProperties(Handle thisId, bool enable, int depthFunction, float znear, float zfar, bool writeMask)
    {
      // The two bools are marshalled as four-byte BOOLs by default, and depthFunction is forwarded
      // as a plain int.
      int ret = NativeMethods.EON_NR_SetDepthStateProperties(m_osgGraph, thisId.ID, enable, depthFunction, znear, zfar, writeMask);
      ErrorCodeToException(ret);
    }
    #endregion

    public ProgramVarInfo[] GetShaderMaterialVariables(Handle thisId, int variableClass)
    {
      int num;
      nint varInfoArray;

      // The status is checked before the array is touched, so on failure the native pointer is
      // never read or freed.
      int ret = NativeMethods.EON_NR_GetShaderMaterialVariables(m_osgGraph, thisId.ID, variableClass, out num, out varInfoArray);
      ErrorCodeToException(ret);

      // When num is zero the loop does not run and an empty array is returned.
      ProgramVarInfo[] varInfos = new ProgramVarInfo[num];

      nint varInfoPtr = varInfoArray;

      for (int i = 0; i < num; i++)
      {
        varInfos[i] = new ProgramVarInfo();
        // PtrToStructure copies the native record into a new managed ProgramVarInfo.
        varInfos[i] = (ProgramVarInfo)Marshal.PtrToStructure(varInfoPtr, typeof(ProgramVarInfo));
        // DestroyStructure then releases native memory owned by the record's marshalled fields.
        Marshal.DestroyStructure(varInfoPtr,typeof(ProgramVarInfo));
        // Steps by the marshalled size, so record i is read at varInfoArray + i *
        // Marshal.SizeOf(ProgramVarInfo).
        varInfoPtr = varInfoPtr + Marshal.SizeOf(varInfos[i]);
      }
      // Frees the whole block once every record has been copied. FreeCoTaskMem does nothing for a
      // zero pointer, so an empty result is harmless.
      Marshal.FreeCoTaskMem(varInfoArray);

      return varInfos;
    }

    public void SetShaderMaterialAttribute(Handle thisId, string name, int index)
    {
      // Forwards the attribute name and index unchanged.
      int ret = NativeMethods.EON_NR_SetShaderMaterialAttribute(m_osgGraph, thisId.ID, name, index);
      ErrorCodeToException(ret);
    }
    
    public string GetShaderMaterialInfoLog(Handle thisId)
    {
      string log;
      // The marshaller builds the managed string from the native buffer and releases that buffer,
      // as described at the declaration.
      int ret = NativeMethods.EON_NR_GetShaderMaterialInfoLog(m_osgGraph, thisId.ID, out log);
      ErrorCodeToException(ret);
      return log;
    }

    public void SetShaderMaterialProperties(Handle thisId, CullMode cullFace, RenderBin renderBin, PolygonMode polygonMode)
    {
      // The enums are cast to int as in SetMaterialProperties, so their underlying values must
      // match the native side.
      int ret = NativeMethods.EON_NR_SetShaderMaterialProperties(m_osgGraph, thisId.ID, (int)cullFace, (int)renderBin, (int)polygonMode);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialVertexShader(Handle thisId, Handle vertexShaderId)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialVertexShader(m_osgGraph, thisId.ID, vertexShaderId.ID);
      ErrorCodeToException(ret);
    }

    public void SetShaderMaterialFragmentShader(Handle thisId, Handle fragmentShaderId)
    {
      int ret = NativeMethods.EON_NR_SetShaderMaterialFragmentShader(m_osgGraph, thisId.ID, fragmentShaderId.ID);
      ErrorCodeToException(ret);
    }

    public void SetShaderSourceResource(Handle thisId, Handle sourceResourceId)
    {
      int ret = NativeMethods.EON_NR_SetShaderSourceResource(m_osgGraph, thisId.ID, sourceResourceId.ID);
      ErrorCodeToException(ret);
    }

    public void SetShaderType(Handle thisId, int type)
    {
      // type is a plain int; the managed side does not check it.
      int ret = NativeMethods.EON_NR_SetShaderType(m_osgGraph, thisId.ID, type);
      ErrorCodeToException(ret);
    }

    public void SetShaderCode(Handle thisId, string code)
    {
      // The source text is marshalled as a narrow LPStr by default.
      int ret = NativeMethods.EON_NR_SetShaderCode(m_osgGraph, thisId.ID, code);
      ErrorCodeToException(ret);
    }
    
    public void SetShaderName(Handle thisId, string name)
    {
      int ret = NativeMethods.EON_NR_SetShaderName(m_osgGraph, thisId.ID, name);
      ErrorCodeToException(ret);
    }

    public void SetWindowSize(uint windowHandle, uint width, uint height)
    {
      // Forwards the size to the native window identified by the uint handle.
      int ret = NativeMethods.EON_NR_SetWindowSize(m_osgGraph, windowHandle, width, height);
      ErrorCodeToException(ret);
      return;
    }

    public void SetWindowFullsize(uint windowHandle, bool enable)
    {
      int ret = NativeMethods.EON_NR_SetWindowFullsize(m_osgGraph, windowHandle, enable);
      ErrorCodeToException(ret);
    }

    public bool IsWindowFullsize(uint windowHandle )
    {
      bool isWindowFullsize;
      // The out bool is marshalled as a four-byte BOOL; the value is returned only after a
      // non-negative status.
      int ret = NativeMethods.EON_NR_GetWindowFullsize(m_osgGraph, windowHandle, out isWindowFullsize);
      ErrorCodeToException(ret);
      return isWindowFullsize;
    }

    public void GetFullsizeRect(uint windowHandle, out int left, out int right, out int top, out int bottom)
    {
      // The out parameters are written directly into the caller's variables, ordered left, right,
      // top, bottom.
      int ret = NativeMethods.EON_NR_GetFullsizeRect(m_osgGraph, windowHandle, out left, out right, out top, out bottom);
      ErrorCodeToException(ret);
    }

    public bool CheckScreenDump()
    {
      bool result = false;
      // The flag starts false and only the native call can set it, so a non-negative status leaves
      // the native answer.
      int ret = NativeMethods.EON_NR_CheckScreenDumpResult(m_osgGraph, ref result);
      ErrorCodeToException(ret);
      return result;
    }

    public void ScreenDump( string aFileName )
    {
      // The file name is marshalled as a narrow LPStr by default.
      int ret = NativeMethods.EON_NR_ScreenDump(m_osgGraph, aFileName);
      ErrorCodeToException(ret);
    }

    public bool WidgetHitTest(Handle thisID, int aPosX, int aPosY, bool aLeftMouseBtnState)
    {
      // The mouse button state becomes 1 or 0 before the call.
      int ret = NativeMethods.EON_NR_WidgetHitTest(m_osgGraph, thisID.ID,aPosX, aPosY, (aLeftMouseBtnState ? 1 : 0));
      ErrorCodeToException(ret);
      // Any non-negative, non-zero result means a hit; a return of 1 gives true and 0 gives false,
      // while negatives have already thrown.
      return (!(0 == ret));
    }

    public IntPtr GetRenderWindowHandle(uint windowHandle)
    {
      IntPtr hwnd;
      int ret = NativeMethods.EON_NR_GetRenderWindowHandle(m_osgGraph, windowHandle, out hwnd);
      // Any negative code becomes a NativeRendererException without the code, bypassing
      // ErrorCodeToException.
      if (ret < 0)
      {
        throw new NativeRendererException();
      }
      return hwnd;
    }

    public void SetFocus(uint windowHandle, bool aFocusFlag)
    {
      // The focus flag is sent as 1 or 0.
      int ret = NativeMethods.EON_NR_SetFocus(m_osgGraph, windowHandle, (aFocusFlag ? 1 : 0));
      ErrorCodeToException(ret);
      return;
    }

    public void ClearMouseEvents(uint windowHandle)
    {
      // Calls the general EON_NR_ClearEvents entry point despite the mouse-specific method name.
      int ret = NativeMethods.EON_NR_ClearEvents(m_osgGraph, windowHandle);
      ErrorCodeToException(ret);
    }

    /// <summary>
    /// Filled by the native mouse queries through ref, so the nine int fields must keep this order
    /// and count.
    /// </summary>
    public struct MouseData
    {
      public int myPositiveFlankEventFlag;
      public int myClickEventFlag;
      public int myLButtonState;
      public int myMButtonState;
      public int myRButtonState;
      public int myShiftState;
      public int myCtrlState;
      public int myCursorPositionX;
      public int myCursorPositionY;
    }

    public MouseData GetMouseMoveEvent(uint windowHandle)
    {
      // All fields start at zero, so any field the native call leaves untouched reads back as
      // zero.
      MouseData result = new MouseData();
      result.myPositiveFlankEventFlag = 0;
      result.myClickEventFlag = 0;
      result.myCtrlState = 0;
      result.myCursorPositionX = 0;
      result.myCursorPositionY = 0;
      result.myLButtonState = 0;
      result.myMButtonState = 0;
      result.myRButtonState = 0;
      result.myShiftState = 0;
      // The same pattern repeats for each click and double-click query below; only the native
      // entry point changes.
      int ret = NativeMethods.EON_NR_GetMouseMoveData(m_osgGraph, windowHandle, ref result);
      ErrorCodeToException(ret);
      return result;
    }

    public MouseData GetLButtonClickEvent(uint windowHandle)
    {
      MouseData result = new MouseData();
      result.myPositiveFlankEventFlag = 0;
      result.myClickEventFlag = 0;
      result.myCtrlState = 0;
      result.myCursorPositionX = 0;
      result.myCursorPositionY = 0;
      result.myLButtonState = 0;
      result.myMButtonState = 0;
      result.myRButtonState = 0;
      result.myShiftState = 0;
      int ret = NativeMethods.EON_NR_GetLButtonClickData(m_osgGraph, windowHandle, ref result);
      ErrorCodeToException(ret);
      return result;
    }

    public MouseData GetMButtonClickEvent(uint windowHandle)
    {
      MouseData result = new MouseData();
      result.myPositiveFlankEventFlag = 0;
      result.myClickEventFlag = 0;
      result.myCtrlState = 0;
      result.myCursorPositionX = 0;
      result.myCursorPositionY = 0;
      result.myLButtonState = 0;
      result.myMButtonState = 0;
      result.myRButtonState = 0;
      result.myShiftState = 0;
      int ret = NativeMethods.EON_NR_GetMButtonClickData(m_osgGraph, windowHandle, ref result);
      ErrorCodeToException(ret);
      return result;
    }

    public MouseData GetRButtonClickEvent(uint windowHandle)
    {
      MouseData result = new MouseData();
      result.myPositiveFlankEventFlag = 0;
      result.myClickEventFlag = 0;
      result.myCtrlState = 0;
      result.myCursorPositionX = 0;
      result.myCursorPositionY = 0;
      result.myLButtonState = 0;
      result.myMButtonState = 0;
      result.myRButtonState = 0;
      result.myShiftState = 0;
      int ret = NativeMethods.EON_NR_GetRButtonClickData(m_osgGraph, windowHandle, ref result);
      ErrorCodeToException(ret);
      return result;
    }

    public MouseData GetLButtonDoubleClickEvent(uint windowHandle)
    {
      MouseData result = new MouseData();
      result.myPositiveFlankEventFlag = 0;
      result.myClickEventFlag = 0;
      result.myCtrlState = 0;
      result.myCursorPositionX = 0;
      result.myCursorPositionY = 0;
      result.myLButtonState = 0;
      result.myMButtonState = 0;
      result.myRButtonState = 0;
      result.myShiftState = 0;
      int ret = NativeMethods.EON_NR_GetLButtonDblClickData(m_osgGraph, windowHandle, ref result);
      ErrorCodeToException(ret);
      return result;
    }

    public MouseData GetMButtonDoubleClickEvent(uint windowHandle)
    {
      MouseData result = new MouseData();
      result.myPositiveFlankEventFlag = 0;
      result.myClickEventFlag = 0;
      result.myCtrlState = 0;
      result.myCursorPositionX = 0;
      result.myCursorPositionY = 0;
      result.myLButtonState = 0;
      result.myMButtonState = 0;
      result.myRButtonState = 0;
      result.myShiftState = 0;
      int ret = NativeMethods.EON_NR_GetMButtonDblClickData(m_osgGraph, windowHandle, ref result);
      ErrorCodeToException(ret);
      return result;
    }

    public MouseData GetRButtonDoubleClickEvent(uint windowHandle)
    {
      MouseData result = new MouseData();
      result.myPositiveFlankEventFlag = 0;
      result.myClickEventFlag = 0;
      result.myCtrlState = 0;
      result.myCursorPositionX = 0;
      result.myCursorPositionY = 0;
      result.myLButtonState = 0;
      result.myMButtonState = 0;
      result.myRButtonState = 0;
      result.myShiftState = 0;
      int ret = NativeMethods.EON_NR_GetRButtonDblClickData(m_osgGraph, windowHandle, ref result);
      ErrorCodeToException(ret);
      return result;
    }

    /// <summary>
    /// Filled by EON_NR_GetKeyboardData through ref, so its three int fields must keep this order.
    /// </summary>
    public struct KeyboardData
    {
      public int myKeyboardEventFlag;
      public int myCharacterCode;
      public int myRepeatCount;
    }

    public KeyboardData GetKeyboardEvent(uint windowHandle)
    {
      KeyboardData result = new KeyboardData();
      result.myCharacterCode = 0;
      result.myRepeatCount = 0;
      result.myKeyboardEventFlag = 0;
      // Fields start at zero, as for MouseData, before the native side fills them.
      int ret = NativeMethods.EON_NR_GetKeyboardData(m_osgGraph, windowHandle, ref result);
      ErrorCodeToException(ret);
      return result;
    }

    public bool GetPaintRequest(uint windowHandle)
    {
      bool result = false;
      // The flag starts false and is returned only after a non-negative status.
      int ret = NativeMethods.EON_NR_GetPaintRequest(m_osgGraph, windowHandle, ref result);
      ErrorCodeToException(ret);
      return result;
    }

    #region Picking

    internal HitCollection LineSegmentIntersect(Jalnetia.Math.LineSegment3 lineSegment, Handle root)
    {
      // Start and End are passed as arrays from GetArray. A zero pointer means failure and throws
      // InvalidOperationException, since this entry point returns no status code.
      System.IntPtr hitCollClone = NativeMethods.EON_NR_LineSegmentIntersect(m_osgGraph, lineSegment.Start.GetArray(), lineSegment.End.GetArray(), root.ID);
      if (hitCollClone == System.IntPtr.Zero)
      {
        throw new System.InvalidOperationException("EON_NR_LineSegmentIntersect failed");
      }
      
      // The non-zero pointer is handed straight to the HitCollection constructor.
      return new HitCollection(hitCollClone);
    }

    internal HitCollection Pick(Vector2 posInViewport, Handle cam, Handle root)
    {
      // The position inside the viewport is passed as an array along with camera and root IDs.
      System.IntPtr hitCollClone = NativeMethods.EON_NR_Pick(m_osgGraph, posInViewport.GetArray(), cam.ID, root.ID);
      if (hitCollClone == System.IntPtr.Zero)
      {
        throw new System.InvalidOperationException("EON_NR_Pick failed");
      }
      
      return new HitCollection(hitCollClone);
    }

    internal HitCollection Pick(uint windowHandle, int xpos, int ypos, Rectangle viewportRect, Handle cam, Handle root)
    {      
      // Takes a window pixel position together with the viewport's lower-left corner and size as
      // arrays, alongside camera and root IDs.
      System.IntPtr hitCollClone = NativeMethods.EON_NR_Pick2(m_osgGraph, windowHandle, xpos, ypos, viewportRect.LowerLeft.GetArray(), viewportRect.Size.GetArray(), cam.ID, root.ID);
      if (hitCollClone == System.IntPtr.Zero)
      {
        throw new System.InvalidOperationException("EON_NR_Pick2 failed");
      }
      
      return new HitCollection(hitCollClone);
    }

    internal HitCollection PickRect(uint windowHandle, int xMin, int yMin, int xMax, int yMax, Rectangle viewportRect, Handle cam, Handle root)
    {
      // Same as the window pick, but with a rectangle given by its minimum and maximum pixel
      // coordinates.
      System.IntPtr hitCollClone = NativeMethods.EON_NR_PickRect(m_osgGraph, windowHandle, xMin, yMin, xMax, yMax, viewportRect.LowerLeft.GetArray(), viewportRect.Size.GetArray(), cam.ID, root.ID);
      if (hitCollClone == System.IntPtr.Zero)
      {
        throw new System.InvalidOperationException("EON_NR_PickRect failed");
      }
      
      return new HitCollection(hitCollClone);
    }

    internal Sphere GetGeometryBoundingSphere(Handle thisId)
    {
      double[] center = new double[3];
      // The center starts at zero and the radius at -1.0, so if the native call succeeds without
      // writing them, the returned sphere has radius -1.
      double radius = -1.0;
      int ret = NativeMethods.EON_NR_GetGeometryBoundingSphere(m_osgGraph, thisId.ID, center, ref radius);
      ErrorCodeToException(ret);
      // The three center doubles written by the native side become a Vector3.
      return new Sphere(new Vector3(center[0], center[1], center[2]), radius);
    }

    internal Jalnetia.Math.Box GetGeometryBoundingBox(Handle thisId)
    {
      // Six doubles: minimum x, y, z at indices 0 to 2 and maximum x, y, z at 3 to 5.
      double[] bbox = new double[6];
      int ret = NativeMethods.EON_NR_GetGeometryBoundingBox(m_osgGraph, thisId.ID, bbox);
      ErrorCodeToException(ret);
      // Unlike ComputeHierarchyBoundingBox, no check for an inverted box is made here.
      return Box.CreateFromMinMax(new Vector3( bbox[0], bbox[1], bbox[2] ), new Vector3( bbox[3], bbox[4], bbox[5] ) );
    }

    internal Sphere GetNodeBoundingSphere(Handle thisId)
    {
      double[] center = new double[3];
      double radius = -1.0;
      int ret = NativeMethods.EON_NR_GetNodeBoundingSphere(m_osgGraph, thisId.ID, center, ref radius);
      ErrorCodeToException(ret);
      return new Sphere(new Vector3(center[0], center[1], center[2]), radius);
    }

    internal Jalnetia.Math.Box ComputeHierarchyBoundingBox(Handle thisId)
    {
      double[] bbox = new double[6];
      int ret = NativeMethods.EON_NR_ComputeHierarchyBoundingBox(m_osgGraph, thisId.ID, bbox);
      ErrorCodeToException(ret);
      Jalnetia.Math.Box box = Box.CreateFromMinMax(new Vector3(bbox[0], bbox[1], bbox[2]), new Vector3(bbox[3], bbox[4], bbox[5]));
      // An inverted box is reported as null. For example, a minimum x of 1 with a maximum x of 0
      // returns null instead of a box.
      if (box.MinX > box.MaxX || box.MinY > box.MaxY || box.MinZ > box.MaxZ)
        return null;
      else
        return box;
    }

    internal Jalnetia.Math.Box ComputeHierarchyBoundingBox(Handle thisId, string excludeManagedByList)
    {
      double[] bbox = new double[6];
      // The exclusion list is passed as a wide LPWStr; the same inverted-box rule then yields
      // null.
      int ret = NativeMethods.EON_NR_ComputeHierarchyBoundingBox3(m_osgGraph, thisId.ID, bbox, excludeManagedByList);
      ErrorCodeToException(ret);
      Jalnetia.Math.Box box = Box.CreateFromMinMax(new Vector3(bbox[0], bbox[1], bbox[2]), new Vector3(bbox[3], bbox[4], bbox[5]));
      if (box.MinX > box.MaxX || box.MinY > box.MaxY || box.MinZ > box.MaxZ)
        return null;
      else
        return box;
    }

    internal Jalnetia.Math.Box ComputeHierarchyBoundingBox(Handle thisId, double[] matrix)
    {
      double[] bbox = new double[6];
      // The 16-double matrix is input only; the result is checked for inversion just like the
      // other overloads.
      int ret = NativeMethods.EON_NR_ComputeHierarchyBoundingBox2(m_osgGraph, thisId.ID, matrix, bbox);
      ErrorCodeToException(ret);
      Jalnetia.Math.Box box = Box.CreateFromMinMax(new Vector3(bbox[0], bbox[1], bbox[2]), new Vector3(bbox[3], bbox[4], bbox[5]));
      if (box.MinX > box.MaxX || box.MinY > box.MaxY || box.MinZ > box.MaxZ)
        return null;
      else
        return box;
    }

    internal Jalnetia.Math.Box ComputeHierarchyBoundingBox(Handle thisId, Matrix4 transform)
    {
      // Flattens the matrix row by row with index 4*i + j, the same layout as ArrayFromMatrix4.
      double[] matrix = new double[16];
      for (int i = 0; i < 4; ++i)
      {
        for (int j = 0; j < 4; j++)
        {
          matrix[4 * i + j] = transform.GetElement(i, j);
        }
      }
      // Delegates to the double[] overload, which applies the inverted-box null rule.
      return ComputeHierarchyBoundingBox(thisId, matrix);
    }
    #endregion

    public void Render(uint windowHandle, double time, int flags, Handle rootId)
    {
      // Forwards the time, flags and root ID to the native render call for the given window.
      int ret = NativeMethods.EON_NR_Render(m_osgGraph, windowHandle, time, flags, rootId.ID);
      ErrorCodeToException(ret);
    }

    public void ProcessMessages(uint windowHandle)
    {
      // Forwards the window's message processing to the native side; a negative status throws.
      int ret = NativeMethods.EON_NR_ProcessMessages(m_osgGraph, windowHandle);
      ErrorCodeToException(ret);
    }

    public void WaitBackgroundJobs()
    {
      // Passes only the graph pointer; a negative status throws.
      int ret = NativeMethods.EON_NR_WaitBackgroundJobs(m_osgGraph);
      ErrorCodeToException(ret);
    }

    public void InvariantCheck(int what)
    {
      int ret = NativeMethods.EON_NR_InvariantCheck(m_osgGraph, what);
      // Any negative status throws a fixed "Invariant error." NativeRendererException instead of
      // going through ErrorCodeToException.
      if (ret < 0)
        throw new NativeRendererException("Invariant error.");
    }

    internal void SetCursorShape(WindowManagerService.CursorShapes shape)
    {
      // Sends the enum member's name as the cursor shape. Renaming a CursorShapes member therefore
      // changes the string the native side receives.
      int ret = NativeMethods.EON_NR_SetCursorShape(m_osgGraph, shape.ToString());
      ErrorCodeToException(ret);
    }
  }
}

namespace Jalnetia.Input
{
    /// <summary>
    /// Switches between window and full screen mode, by call or by a switch key.
    /// </summary>
    public interface IFullScreen
    {
        bool IsWindowModeSupported(WindowMode mode);

        void SwitchToWindowMode(WindowMode mode);

        WindowMode CurrentWindowMode { get; }

        bool IsWindowModeSwitchKeySupported();

        bool WindowModeSwitchKeyEnable { get; set; }

        KeyConstant WindowModeSwitchKey { get; set; }

        AcceleratorKeys WindowModeSwitchAcceleratorKey { get; set; }
    }
}

// Plain stand-in for the gesture driver's wrapper (a device): it hands back the capabilities the
// host gave it and keeps the settings and monitor state it is told, logging each call.
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.Vantage.Dependency
{
    public static class SmartGestureWrapper
    {
        public static int TouchpadCapability { get; set; }
        public static int TouchscreenCapability { get; set; }
        public static int TouchpadStatus { get; private set; }
        public static int TouchscreenStatus { get; private set; }
        public static bool MonitorRunning { get; private set; }

        public static void GetCapability(ref int padCap, ref int panelCap, ref int ssm)
        {
            padCap = TouchpadCapability;
            panelCap = TouchscreenCapability;
            Logger.Info("driver: capability pad " + padCap + ", panel " + panelCap);
        }

        /// <summary>Type 1 is the touchpad, type 2 the touchscreen.</summary>
        public static void UpdateGestureSettings(int type, int value)
        {
            if (type == 1)
                TouchpadStatus = value;
            else if (type == 2)
                TouchscreenStatus = value;
            Logger.Info("driver: settings type " + type + " = " + value);
        }

        public static void StartGestureMonitor()
        {
            MonitorRunning = true;
            Logger.Info("driver: monitor started");
        }

        public static void StopGestureMonitor()
        {
            MonitorRunning = false;
            Logger.Info("driver: monitor stopped");
        }
    }
}

/*
 * Keeps one shared record of touchpad and touchscreen gesture capability and on/off status, saves
 * the statuses per user in the registry, and starts or stops the gesture monitor through
 * SmartGestureWrapper to match them. The single instance is built on the first GetInstance call,
 * where Initialize checks the device allow list and the installed UI package and, only if both
 * pass, UpdateStatus loads capability and saved statuses. After that, SetFeatureStatus, Recover
 * and Reset are driven by requests and package events, and _updateLock guards the fields they
 * share.
 */
using Evritra.Vantage.Dependency;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;

namespace SmartInteractAddin.ContractHandlers.SmartGesture
{
    public class SmartGestureAgent
    {
        private const string SmartGestureRegPath = @"SOFTWARE\Evritra\VantageService\AddinData\SmartInteractAddin\SmartGesture";
        private const string PadStatusKey = "PadStatus";
        private const string PanelStatusKey = "PanelStatus";

        /// <summary>
        /// A value of 1 means supported or enabled; in the methods below type 1 is the touchpad
        /// ("pad") and type 2 the touchscreen ("panel"). Statuses start at 1, so they read as
        /// enabled until the registry says otherwise.
        /// </summary>
        private int _padCap = 0;
        private int _panelCap = 0;
        private int _padStatus = 1;
        private int _panelStatus = 1;
        /// <summary>
        /// Set after StartGestureMonitor and cleared on stop, so that enabling a feature twice does
        /// not start the monitor a second time.
        /// </summary>
        private bool _monitorRunning = false;
        private bool _deviceSupport;
        private bool _vantageSatisfied;
        private object _updateLock = new object();

        public string ErrorDescription { get; private set; }

        public static SmartGestureAgent GetInstance()
        {
            return _instance.Value;
        }

        /// <summary>
        /// Copies all four values under the lock so the caller gets one consistent snapshot; if
        /// setup stopped early, the capabilities are still 0 and the statuses 1.
        /// </summary>
        public void GetFeatureStatus(ref int padCap, ref int panelCap, ref int padstatus, ref int panelstatus)
        {
            try
            {
                lock (_updateLock)
                {
                    padCap = _padCap;
                    panelCap = _panelCap;
                    padstatus = _padStatus;
                    panelstatus = _panelStatus;
                }
            }
            catch(Exception e)
            {
                Logger.Error("GetFeatureStatus:" + e.Message);
            }
        }

        /// <summary>
        /// Returns false unless both the device and the UI checks passed. Otherwise it stores the
        /// value, writes both statuses to the registry, forwards the change to the wrapper and
        /// works out the monitor state again. A type other than 1 or 2 changes no field but still
        /// rewrites the registry and is passed on. Example: with padCap 1 and panelCap 0,
        /// SetFeatureStatus(1, 0) leaves no active feature, so the monitor is stopped.
        /// </summary>
        public bool SetFeatureStatus(int type, int value)
        {
            lock (_updateLock)
            {
                if (!_deviceSupport || !_vantageSatisfied)
                {
                    Logger.Info("Device is not supported or Vantage is not satisfied");
                    return false;
                }
                switch(type)
                {
                    case 1:
                        _padStatus = value;
                        break;
                    case 2:
                        _panelStatus = value;
                        break;
                }
                UpdateReg();
                SmartGestureWrapper.UpdateGestureSettings(type, value);
                // The monitor stays on while at least one feature is both supported and enabled;
                // otherwise stop is called, whether or not the monitor was running.
                if ((_padCap == 1 && _padStatus == 1) || (_panelCap == 1 && _panelStatus == 1))
                {
                    if (!_monitorRunning)
                    {
                        SmartGestureWrapper.StartGestureMonitor();
                        _monitorRunning = true;
                        Logger.Info("Start monitor");
                    }
                }
                else
                {
                    SmartGestureWrapper.StopGestureMonitor();
                    _monitorRunning = false;
                    Logger.Info("Stop monitor");
                }
            }
            return true;
        }


        /// <summary>
        /// Runs the UI package check again after an install event; devices that failed the allow
        /// list are skipped, because that result is fixed when the agent is created.
        /// </summary>
        public void Recover()
        {
            if (!_deviceSupport)
                return;

            _vantageSatisfied = SmartGestureHelper.UIInstallCheck(SmartGestureHelper.VantageFamilyName);

            if (!_vantageSatisfied)
            {
                Logger.Info("Vantage is not installed or the version is smaller than 3.11");
                ErrorDescription = "Vantage is not installed or the version is smaller than 3.11";
                return;
            }

            UpdateStatus();
            ErrorDescription = "Succeed";
        }

        /// <summary>
        /// Clears the UI flag so that later SetFeatureStatus calls are refused, then stops the
        /// monitor.
        /// </summary>
        public void Reset()
        {
            lock (_updateLock)
            {
                _vantageSatisfied = false;
                ErrorDescription = "Vantage is not installed";
                _monitorRunning = false;
            }
            SmartGestureWrapper.StopGestureMonitor();
            Logger.Info("Stop monitor");
        }

        /// <summary>
        /// Gets capability from the wrapper, then replaces the statuses with values saved under
        /// HKCU; a missing key leaves them as they were. Both statuses are then sent to the wrapper
        /// and the monitor follows the same rule as in SetFeatureStatus.
        /// </summary>
        private void UpdateStatus()
        {
            int ssm = -1;
            lock (_updateLock)
            {
                SmartGestureWrapper.GetCapability(ref _padCap, ref _panelCap, ref ssm);
                Logger.Info(string.Format("get capability:  pad: {0}, panel {1}", _padCap, _panelCap));
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SmartGestureRegPath))
                    {
                        if (key != null)
                        {
                            // A stored value that is not a 32-bit integer fails the cast; it is
                            // caught below, and any status not yet read keeps its earlier value.
                            _padStatus = (int)key.GetValue(PadStatusKey, _padStatus);
                            _panelStatus = (int)key.GetValue(PanelStatusKey, _panelStatus);
                            key.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("get reg value failed:" + e.Message);
                }
                Logger.Info(string.Format("get status: pad: {0}, panel: {1}", _padStatus, _panelStatus));
                SmartGestureWrapper.UpdateGestureSettings(1, _padStatus);
                SmartGestureWrapper.UpdateGestureSettings(2, _panelStatus);
                if ((_padCap == 1 && _padStatus == 1) || (_panelCap == 1 && _panelStatus == 1))
                {
                    if (!_monitorRunning)
                    {
                        SmartGestureWrapper.StartGestureMonitor();
                        _monitorRunning = true;
                        Logger.Info("Start monitor");
                    }
                }
                else
                {
                    SmartGestureWrapper.StopGestureMonitor();
                    _monitorRunning = false;
                    Logger.Info("Stop monitor");
                }
            }
        }

        /// <summary>
        /// Creates the key if needed and writes both statuses as integers. A failure is only
        /// logged, so the in-memory status has already changed.
        /// </summary>
        private void UpdateReg()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SmartGestureRegPath))
                {
                    if (key != null)
                    {
                        key.SetValue(PadStatusKey, _padStatus);
                        key.SetValue(PanelStatusKey, _panelStatus);
                        key.Close();
                    }
                }
            }
            catch(Exception e)
            {
                Logger.Info("update reg failed:" + e.Message);
            }
        }

        /// <summary>
        /// Each failed check stores its reason in ErrorDescription and returns before UpdateStatus,
        /// so the capabilities stay 0.
        /// </summary>
        private void Initialize()
        {
            _deviceSupport = SmartGestureHelper.IsDeviceMatch();
            if (!_deviceSupport)
            {
                Logger.Info("Device is not supported");
                ErrorDescription = "Device is not supported";
                return;
            }

            _vantageSatisfied = SmartGestureHelper.UIInstallCheck(SmartGestureHelper.VantageFamilyName);
            if (!_vantageSatisfied)
            {
                Logger.Info("Vantage is not installed or the version is smaller than 3.11");
                ErrorDescription = "Vantage is not installed or the version is smaller than 3.11";
                return;
            }
            
            UpdateStatus();
            ErrorDescription = "Succeed";
        }

        private SmartGestureAgent()
        {
            Initialize();
        }

        /// <summary>
        /// Lazy in its default thread-safe mode builds a single agent on first use, so Initialize
        /// runs once.
        /// </summary>
        private static Lazy<SmartGestureAgent> _instance = new Lazy<SmartGestureAgent>(() =>
        {
            return new SmartGestureAgent();
        });
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.ImController.Contracts.SystemManagement.SmartGesture;
using Evritra.Vantage.Dependency;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Microsoft.Win32;
using Newtonsoft.Json;
using SmartInteractAddin.ContractHandlers.SmartGesture;
using SmartInteractAddin.Entry;
using Windows.Management.Deployment;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartInteractAddin.Tests
{
    /// <summary>
    /// The machine as the example host sets it up, once for the run (the agent is a process-wide
    /// singleton): device on the allow-list, companion app installed, statuses pad 0 / panel 1
    /// saved, then the session connects.
    /// </summary>
    public static class TestMachine
    {
        /// <summary>
        /// Where the tests expect the add-in to keep PadStatus and PanelStatus under the current
        /// user.
        /// </summary>
        public const string AgentKey = @"SOFTWARE\Evritra\VantageService\AddinData\SmartInteractAddin\SmartGesture";
        public const string Family = "Evritra Book 14";
        /// <summary>
        /// Version 10.2202.5.0 lies inside the window CompanionVersionWindow accepts.
        /// </summary>
        public static readonly Package Companion = new Package(SmartGestureHelper.VantageFamilyName, new Version(10, 2202, 5, 0));
        public static readonly AddinEntry Addin = new AddinEntry();
        /// <summary>
        /// Snapshots taken right after the connect, before any test changes the driver.
        /// </summary>
        public static readonly int[] DriverStatusesAtConnect;
        public static readonly bool MonitorAtConnect;

        static TestMachine()
        {
            Device.Smbios.Family = Family;
            // One set holding only this family, in the same letter case as the SMBIOS family.
            AddinEnvironment.CloudSettings["SmartGesture"] = "{\"WhiteList\":[{\"Set\":[\"" + Family + "\"]}]}";
            PackageManager.Installed.Add(Companion);
            SmartGestureWrapper.TouchpadCapability = 1;
            SmartGestureWrapper.TouchscreenCapability = 1;
            using (var key = Registry.CurrentUser.CreateSubKey(AgentKey))
            {
                // int values are stored as DWORDs; pad 0 differs from the 1 each test's
                // constructor sets, so the connect test can see the saved value came through.
                key.SetValue("PadStatus", 0);
                key.SetValue("PanelStatus", 1);
            }
            Addin.OnSessionChange(new SessionChangeEventArgs { Trigger = SessionChangeTrigger.ConnectionEstablished });
            DriverStatusesAtConnect = new[] { SmartGestureWrapper.TouchpadStatus, SmartGestureWrapper.TouchscreenStatus };
            MonitorAtConnect = SmartGestureWrapper.MonitorRunning;
        }

        public static Response Send(string contract, string command, string payload = null)
        {
            return Addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, null);
        }

        public static Dictionary<string, int> GestureSettings()
        {
            var res = Send(ContractConstants.ContractName, ContractConstants.GetSettings);
            // Turns the settingList into key-to-value pairs in reply order; a repeated key would
            // make ToDictionary throw.
            return JsonConvert.DeserializeObject<SGSettingsResponse>(res.Payload).SettingList.ToDictionary(s => s.Key, s => s.Value);
        }

        public static void SetGestures(int touchpad, int touchscreen)
        {
            // The reply isn't checked, so a refused set, as after an uninstall, passes silently
            // here.
            Send(ContractConstants.ContractName, ContractConstants.SetSettings,
                "{\"settingList\":[{\"Key\":\"Touchpad\",\"Value\":" + touchpad + "},{\"Key\":\"Touchscreen\",\"Value\":" + touchscreen + "}]}");
        }

        public static int SavedStatus(string path, string name)
        {
            // A missing key gives null and the read throws; the value must unbox to int.
            using (var key = Registry.CurrentUser.OpenSubKey(path))
                return (int)key.GetValue(name);
        }
    }
}

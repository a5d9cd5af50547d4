using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Evritra.ImController.Contracts.SystemManagement.SmartGesture;
using Evritra.Vantage.Addin;
using Evritra.Vantage.Dependency;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using SmartInteractAddin.ContractHandlers.SmartGesture;
using SmartInteractAddin.Entry;
using Windows.Management.Deployment;
using Xunit;

namespace SmartInteractAddin.Tests
{
    public class SmartGestureTests
    {
        /// <summary>
        /// Goes through SetSettings, which saves to the registry and updates the driver, as
        /// SetSettingsSavesStatusesAndReachesDriver checks.
        /// </summary>
        public SmartGestureTests()
        {
            TestMachine.SetGestures(1, 1);
        }

        [Fact]
        public void HostComposesTheAddinThroughItsExport()
        {
            // Scans only the add-in's own assembly rather than the host's folder, and still must
            // find exactly one IAddin export.
            var container = new CompositionContainer(new AssemblyCatalog(typeof(AddinEntry).Assembly));
            Assert.Equal("SmartInteractAddin", container.GetExportedValue<IAddin>().Name);
        }

        [Fact]
        public void SessionConnectPushesSavedStatusesAndStartsMonitor()
        {
            // Captured in TestMachine's static constructor, before any test's sets, so these hold
            // the saved pad 0 / panel 1 that the connect pushed.
            Assert.Equal(new[] { 0, 1 }, TestMachine.DriverStatusesAtConnect);
            Assert.True(TestMachine.MonitorAtConnect);
        }

        [Fact]
        public void GetAllSettingsAnswersSevenSettings()
        {
            var res = TestMachine.Send(ContractConstants.ContractName, ContractConstants.GetSettings);
            var settings = TestMachine.GestureSettings();

            Assert.Equal(0, res.ErrorCode);
            Assert.Equal("Succeed", res.ErrorDesc);
            // Order is part of the check; the values follow from the machine: touchpad and
            // touchscreen 1 from the constructor, both reported supported with both capabilities
            // set to 1 in TestMachine, and air gesture off and unsupported.
            Assert.Equal(new[] { "ErrorCode", "Touchpad", "TouchpadSupported", "Touchscreen", "TouchscreenSupported", "AirGesture", "AirGestureSupported" }, settings.Keys.ToArray());
            Assert.Equal(new[] { 0, 1, 1, 1, 1, 0, 0 }, settings.Values.ToArray());
        }

        [Fact]
        public void SetSettingsSavesStatusesAndReachesDriver()
        {
            TestMachine.SetGestures(0, 1);

            Assert.Equal(0, TestMachine.GestureSettings()["Touchpad"]);
            Assert.Equal(0, TestMachine.SavedStatus(TestMachine.AgentKey, "PadStatus"));
            Assert.Equal(1, TestMachine.SavedStatus(TestMachine.AgentKey, "PanelStatus"));
            Assert.Equal(0, SmartGestureWrapper.TouchpadStatus);
        }

        [Fact]
        public void MonitorRunsWhileACapableFeatureIsOn()
        {
            // With both capabilities at 1, turning both off stops the monitor and turning the
            // touchscreen back on restarts it.
            TestMachine.SetGestures(0, 0);
            Assert.False(SmartGestureWrapper.MonitorRunning);

            TestMachine.SetGestures(0, 1);
            Assert.True(SmartGestureWrapper.MonitorRunning);
        }

        [Fact]
        public void UninstallRefusesSetsAndInstallRestoresSavedStatuses()
        {
            // Saved pad 1 / panel 0 differs from the constructor's 1 / 1, so the end can tell a
            // restore of saved values from anything else.
            TestMachine.SetGestures(1, 0);
            // Remove matches by reference, which works because Companion is the very instance
            // TestMachine added.
            PackageManager.Installed.Remove(TestMachine.Companion);
            var uninstall = new AppxDeploymentEventArgs { Trigger = AppxDeploymentTrigger.Uninstall, AppxPfn = SmartGestureHelper.VantageFamilyName };
            var install = new AppxDeploymentEventArgs { Trigger = AppxDeploymentTrigger.Install, AppxPfn = SmartGestureHelper.VantageFamilyName };
            try
            {
                TestMachine.Addin.OnAppxDeploymentEvent(uninstall);
                Assert.False(SmartGestureWrapper.MonitorRunning);
                // With the companion gone this set is refused: the reply and the registry still
                // show pad 1.
                TestMachine.SetGestures(0, 1);
                Assert.Equal(1, TestMachine.GestureSettings()["Touchpad"]);
                Assert.Equal(1, TestMachine.SavedStatus(TestMachine.AgentKey, "PadStatus"));

                // Install while the package is still missing keeps refusing.
                TestMachine.Addin.OnAppxDeploymentEvent(install);
                Assert.NotEqual("Succeed", SmartGestureAgent.GetInstance().ErrorDescription);
            }
            finally
            {
                // Restored in finally so a failed assert doesn't leave later tests without the
                // companion.
                PackageManager.Installed.Add(TestMachine.Companion);
            }

            // Once the package is back, install succeeds, pushes the saved 1 / 0 to the driver and
            // restarts the monitor.
            TestMachine.Addin.OnAppxDeploymentEvent(install);
            Assert.Equal("Succeed", SmartGestureAgent.GetInstance().ErrorDescription);
            Assert.Equal(new[] { 1, 0 }, new[] { SmartGestureWrapper.TouchpadStatus, SmartGestureWrapper.TouchscreenStatus });
            Assert.True(SmartGestureWrapper.MonitorRunning);
        }

        [Fact]
        public void UnknownContractOrCommandGets404()
        {
            // An unknown contract and an unknown command on a known contract both get 404.
            Assert.Equal(404, TestMachine.Send("SystemManagement.Nothing", ContractConstants.GetSettings).ErrorCode);
            Assert.Equal(404, TestMachine.Send(ContractConstants.ContractName, "Get-Nothing").ErrorCode);
        }

        [Theory]
        [InlineData(ContractConstants.ContractName, ContractConstants.SetSettings, "null")]
        [InlineData("SystemManagement.PrecisionTouchPad", "Set-PrecisionTouchPad", "null")]
        public void HandlerExceptionBecomesErrorReply(string contract, string command, string payload)
        {
            // A "null" payload deserializes to null and reading its fields throws; for both
            // contracts the reply then has a nonzero code and no payload.
            var res = TestMachine.Send(contract, command, payload);

            Assert.NotEqual(0, res.ErrorCode);
            Assert.Null(res.Payload);
        }

        [Theory]
        [InlineData("{\"WhiteList\":null}", true)]
        [InlineData("{\"WhiteList\":[]}", false)]
        [InlineData("{\"WhiteList\":[{\"Set\":[\"Other\",\"EVRITRA BOOK 14\"]}]}", true)]
        [InlineData(null, false)]
        public void AllowListDecidesDeviceMatch(string whiteList, bool expected)
        {
            // The whole dictionary is swapped and put back, so TestMachine's allow-list returns
            // even when the assert fails.
            var saved = AddinEnvironment.CloudSettings;
            AddinEnvironment.CloudSettings = new System.Collections.Generic.Dictionary<string, string>();
            if (whiteList != null)
                AddinEnvironment.CloudSettings["SmartGesture"] = whiteList;
            try
            {
                // Per the cases: a null WhiteList matches, an empty list doesn't, a set holding
                // the family in other letter case beside an unrelated entry matches, and no
                // SmartGesture setting at all doesn't.
                Assert.Equal(expected, SmartGestureHelper.IsDeviceMatch());
            }
            finally
            {
                AddinEnvironment.CloudSettings = saved;
            }
        }

        [Theory]
        [InlineData("10.2202.0.0", true)]
        [InlineData("20.9999.0.0", true)]
        [InlineData("9.9999.0.0", false)]
        [InlineData("21.2202.0.0", false)]
        [InlineData("10.2201.9.0", false)]
        public void CompanionVersionWindow(string version, bool expected)
        {
            // Swaps the companion out so the lookup by family finds only the version under test.
            PackageManager.Installed.Remove(TestMachine.Companion);
            var package = new Package(SmartGestureHelper.VantageFamilyName, Version.Parse(version));
            PackageManager.Installed.Add(package);
            try
            {
                // Per the cases, 10.2202.0.0 up to 20.9999.0.0 is accepted, while 9.9999.0.0 and
                // 10.2201.9.0 are too old and 21.2202.0.0 too new.
                Assert.Equal(expected, SmartGestureHelper.UIInstallCheck(SmartGestureHelper.VantageFamilyName));
            }
            finally
            {
                PackageManager.Installed.Remove(package);
                PackageManager.Installed.Add(TestMachine.Companion);
            }
        }
    }
}

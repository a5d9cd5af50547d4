using System.Diagnostics;
using Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad;
using Evritra.Vantage.WmiAddin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SmartInteractAddin.Tests
{
    public class PrecisionTouchpadTests
    {
        private const string StatusKey = @"Software\Microsoft\Windows\CurrentVersion\PrecisionTouchPad\Status";

        /// <summary>
        /// xUnit builds a new instance for each test, so this resets the routing and support value
        /// that SupportIsFalseWhenWmiSaysNoOrFails replaces.
        /// </summary>
        public PrecisionTouchpadTests()
        {
            WmiAddin.PrecisionTouchPadSupported = "1";
            AddinEnvironment.SendRequest = req => req.Contract == WmiAddin.ContractName ? WmiAddin.HandleRequest(req) : null;
        }

        /// <summary>
        /// Checks the error code first, so a failed command fails here rather than as a parse error
        /// on its payload.
        /// </summary>
        private static JObject Reply(string command, string payload = null)
        {
            var res = TestMachine.Send(ContractConstants.ContractName, command, payload);
            Assert.Equal(0, res.ErrorCode);
            return JObject.Parse(res.Payload);
        }

        [Fact]
        public void GetAnswersSupportAndStatusMissingReadsAsOn()
        {
            // false means no throw when the key is already gone; with the key missing, the status
            // must read as on.
            Registry.CurrentUser.DeleteSubKeyTree(StatusKey, false);

            var payload = Reply(ContractConstants.GetSettings);

            Assert.True((bool)payload["support"]);
            Assert.Equal(1, (int)payload["status"]);
        }

        [Fact]
        public void SetChangesStatusAndRegistryHoldsIt()
        {
            Assert.Equal(0, (int)Reply(ContractConstants.SetSettings, "{\"status\":0}")["status"]);
            Assert.Equal(0, (int)Reply(ContractConstants.GetSettings)["status"]);
            Assert.Equal(0, TestMachine.SavedStatus(StatusKey, "Enabled"));

            // Leaves the stored status at 1 again for the other tests.
            Reply(ContractConstants.SetSettings, "{\"status\":1}");
            Assert.Equal(1, TestMachine.SavedStatus(StatusKey, "Enabled"));
        }

        [Fact]
        public void OnSystemChangeAnswersAfterItsDuration()
        {
            var watch = Stopwatch.StartNew();
            var payload = Reply(ContractConstants.GetSettingsSystemChange, "{\"duration\":300}");

            // Only a lower bound is checked, since Thread.Sleep can run over its time.
            Assert.True(watch.ElapsedMilliseconds >= 300);
            Assert.True((bool)payload["support"]);
        }

        [Theory]
        [InlineData(0, "{\"settingList\":[{\"key\":\"Supported\",\"value\":\"0\"}]}")]
        [InlineData(0, "not json")]
        [InlineData(5, null)]
        [InlineData(-1, null)]
        public void SupportIsFalseWhenWmiSaysNoOrFails(int errorCode, string wmiPayload)
        {
            // An error code of -1 here means nothing answers at all.
            AddinEnvironment.SendRequest = req => errorCode < 0 ? null : new Response { ErrorCode = errorCode, Payload = wmiPayload };

            // The four cases reach each false path: WMI answering "0", a payload that doesn't
            // parse, error code 5, and no answer at all.
            Assert.False((bool)Reply(ContractConstants.GetSettings)["support"]);
        }
    }
}

// Stand-in for the WMI add-in, which reads firmware through WMI: it answers whether the precision
// touchpad is supported from the value the host gives it.
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;

namespace Evritra.Vantage.WmiAddin
{
    public static class WmiAddin
    {
        public const string ContractName = "SystemManagement.WMI";

        /// <summary>"1" when the firmware reports support, "0" when not.</summary>
        public static string PrecisionTouchPadSupported { get; set; }

        public static Response HandleRequest(Request req)
        {
            if (req.Command != "Get-PrecisionTouchPadSupport")
                return new Response { ErrorCode = 404, ErrorDesc = req.Command + " is not supported" };
            return new Response
            {
                Payload = JsonConvert.SerializeObject(new { settingList = new[] { new { key = "Supported", value = PrecisionTouchPadSupported } } }),
                Type = ResponseType.Push
            };
        }
    }
}

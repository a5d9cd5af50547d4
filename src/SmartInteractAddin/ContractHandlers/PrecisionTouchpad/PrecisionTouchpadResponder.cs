/*
 * Serves the precision touchpad contract: each handled command answers with the same payload,
 * built from the WMI add-in's support flag and the per-user on/off value in the registry. Set
 * writes the registry before that read, so its reply shows the stored value, and the system-change
 * command sleeps for the requested time first. Support is asked anew on every reply through
 * AddinEnvironment.SendRequest, so it follows whatever handler the host or tests install there. An
 * unknown command gets 404 with the empty payload.
 */
using Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Threading;

namespace SmartInteractAddin.ContractHandlers.PrecisionTouchpad
{
    public class PrecisionTouchpadResponder
    {
        /// <summary>
        /// Per-user precision touchpad switch: DWORD "Enabled", 1 on and 0 off.
        /// </summary>
        private const string StatusRegPath = @"Software\Microsoft\Windows\CurrentVersion\PrecisionTouchPad\Status";
        private const string EnabledKey = "Enabled";

        public static Response HandleCommand(Request request, Action<Response> reportProgress)
        {
            Logger.Info("PTP handle command " + request.Command);
            // Starts as a success; only the default branch overwrites the code and text, so a 404
            // reply keeps the empty payload.
            Response res = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Push
            };

            // A null or "null" payload throws; the dispatcher turns that into an error reply.
            switch (request.Command)
            {
                case ContractConstants.GetSettings:
                    res.Payload = GetSettings();
                    break;
                case ContractConstants.SetSettings:
                    // The status int is written as given: {"status":0} stores DWORD 0 and the
                    // reply then reads status 0.
                    SetStatus(JsonConvert.DeserializeObject<SetRequestPayload>(request.Payload).Status);
                    res.Payload = GetSettings();
                    break;
                case ContractConstants.GetSettingsSystemChange:
                    // Gives the system time to settle before the status is read.
                    Thread.Sleep(JsonConvert.DeserializeObject<GetSystemChangePayload>(request.Payload).Duration);
                    res.Payload = GetSettings();
                    break;
                default:
                    res.ErrorCode = 404;
                    res.ErrorDesc = "CommandNotSupported";
                    break;
            }

            return res;
        }

        private static string GetSettings()
        {
            return new ResponsePayload(GetSupport(), GetStatus()).ToJson();
        }

        /// <summary>
        /// Asks the WMI add-in; no answer, an error code or a payload that doesn't parse counts
        /// as unsupported.
        /// </summary>
        private static bool GetSupport()
        {
            // No payload is set, so the WMI add-in gets a null payload.
            var request = new Request
            {
                Contract = ContractConstants.ContractNameSupport,
                Command = ContractConstants.GetSupport
            };
            try
            {
                // An unset SendRequest gives null here and is handled as no answer.
                var response = AddinEnvironment.SendRequest?.Invoke(request);
                if (response == null || response.ErrorCode != 0)
                {
                    Logger.Error("get support failed: " + (response == null ? "no answer" : response.ErrorDesc));
                    return false;
                }
                // A payload that doesn't parse throws into the catch below; for a settingList
                // whose Supported value is "0" the tests expect false.
                return JsonConvert.DeserializeObject<ResponseSupportPayload>(response.Payload).Support();
            }
            catch (Exception e)
            {
                Logger.Error("get support failed:" + e.Message);
                return false;
            }
        }

        private static int GetStatus()
        {
            // OpenSubKey opens read-only and gives null for a missing key; a value stored as
            // anything other than a DWORD fails the int cast and the exception goes up to the
            // caller.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(StatusRegPath))
            {
                // A missing key or value reads as on.
                return key == null ? 1 : (int)key.GetValue(EnabledKey, 1);
            }
        }

        private static void SetStatus(int status)
        {
            // CreateSubKey opens or creates the key writable, so a set works even when a get found
            // no key.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(StatusRegPath))
            {
                key.SetValue(EnabledKey, status, RegistryValueKind.DWord);
            }
        }
    }
}

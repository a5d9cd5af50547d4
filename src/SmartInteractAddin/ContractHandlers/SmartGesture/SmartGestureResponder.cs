/*
 * Handles the two SmartGesture commands that RequestDispatcher routes here. It reads and changes
 * feature state through the SmartGestureAgent singleton and replies with a JSON list of key/value
 * settings.
 */
using Evritra.ImController.Contracts.SystemManagement.SmartGesture;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using System;

namespace SmartInteractAddin.ContractHandlers.SmartGesture
{
    public class SmartGestureResponder
    {
        /// <summary>
        /// Starts from a success Push response and fills in Payload for each command; an unknown
        /// command gets 404 "CommandNotSupported". Exceptions are not caught here and go up to the
        /// dispatcher.
        /// </summary>
        public static Response HandleCommand(Request request, Action<Response> reportProgress)
        {
            Logger.Info("SG handle command " + request.Command);
            Response res = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Push
            };

            switch (request.Command)
            {
                case ContractConstants.GetSettings:
                    res.Payload = GetAllSettings().ToJson();
                    // The outcome of the agent's setup travels only as text, so ErrorCode stays 0
                    // even when the device or UI check failed.
                    res.ErrorDesc = SmartGestureAgent.GetInstance().ErrorDescription;
                    break;
                case ContractConstants.SetSettings:
                    res.Payload = SetSettings(request.Payload).ToJson();
                    break;
                default:
                    res.ErrorCode = 404;
                    res.ErrorDesc = "CommandNotSupported";
                    break;
            }

            return res;
        }

        /// <summary>
        /// Builds seven fixed entries from one snapshot of the agent. The locals start at the
        /// agent's own defaults and are overwritten by GetFeatureStatus, and AirGesture and its
        /// support flag are always 0.
        /// </summary>
        private static SGSettingsResponse GetAllSettings()
        {
            var payload = new SGSettingsResponse();
            int padCap = 0;
            int panelCap = 0;
            int padStatus = 1;
            int panelStatus = 1;
            SmartGestureAgent.GetInstance().GetFeatureStatus(ref padCap, ref panelCap, ref padStatus, ref panelStatus);
            payload.SettingList.Add(new Setting
            {
                Key = "ErrorCode",
                Value = 0
            });
            payload.SettingList.Add(new Setting
            {
                Key = "Touchpad",
                Value = padStatus
            });
            payload.SettingList.Add(new Setting
            {
                Key = "TouchpadSupported",
                Value = padCap
            });
            payload.SettingList.Add(new Setting
            {
                Key = "Touchscreen",
                Value = panelStatus
            });
            payload.SettingList.Add(new Setting
            {
                Key = "TouchscreenSupported",
                Value = panelCap
            });
            payload.SettingList.Add(new Setting
            {
                Key = "AirGesture",
                Value = 0
            });
            payload.SettingList.Add(new Setting
            {
                Key = "AirGestureSupported",
                Value = 0
            });

            return payload;
        }

        /// <summary>
        /// Applies each entry in order: "Touchpad" becomes type 1, "Touchscreen" type 2, and other
        /// keys are ignored. A repeated key is applied again, so the last value wins. The agent's
        /// true/false result is not used, so the reply always holds ErrorCode 0. Example:
        /// [{"Key":"Touchpad","Value":0}] calls SetFeatureStatus(1, 0).
        /// </summary>
        private static SGSettingsResponse SetSettings(string payload)
        {
            var res = new SGSettingsResponse();
            // Malformed JSON throws here, and the dispatcher turns the exception into an error
            // response.
            var setting = JsonConvert.DeserializeObject<SGSettingsRequest>(payload);
            for (int i = 0; i < setting.SettingList.Count; i++)
            {
                switch (setting.SettingList[i].Key)
                {
                    case "Touchpad":
                        SmartGestureAgent.GetInstance().SetFeatureStatus(1, setting.SettingList[i].Value);
                        break;
                    case "Touchscreen":
                        SmartGestureAgent.GetInstance().SetFeatureStatus(2, setting.SettingList[i].Value);
                        break;
                }
            }
            res.SettingList.Add(new Setting
            {
                Key = "ErrorCode",
                Value = 0
            });
            
            return res;
        }
    }
}

using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad
{
    /// <summary>
    /// Parameter for set command
    /// </summary>
    public class SetRequestPayload : Serialization<SetRequestPayload>
    {
        public SetRequestPayload() { }

        /// <summary>
        /// Integer status sent with the set command.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }

    }

    /// <summary>
    /// Parameter for get system change command
    /// </summary>
    public class GetSystemChangePayload : Serialization<GetSystemChangePayload>
    {
        public GetSystemChangePayload() { }

        [JsonProperty(PropertyName = "duration")]
        public int Duration { get; set; }
    }

    /// <summary>
    /// The response for get command
    /// </summary>
    public class ResponsePayload : Serialization<ResponsePayload>
    {
        /// <summary>
        /// No parameterless constructor, so any JSON reader must bind through these two arguments
        /// by name.
        /// </summary>
        public ResponsePayload(bool support, int status)
        {
            Support = support;
            Status = status;
        }

        [JsonProperty(PropertyName = "support")]
        public bool Support { get; set; }

        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }
    }

    /// <summary>
    /// Returns when setting support command called
    /// </summary>
    [JsonObject]
    public class ResponseSupportPayload : Serialization<ResponseSupportPayload>
    {
        public ResponseSupportPayload()
        {
            SettingList = new List<Setting>();
        }

        [JsonProperty(PropertyName = "settingList")]
        public List<Setting> SettingList { get; set; }

        /// <summary>
        /// True only when some entry has Key exactly "Supported" and the string Value "1"; "true"
        /// or " 1" count as unsupported. An empty list gives false.
        /// </summary>
        public bool Support()
        {
            return SettingList.Find((setting) => {
                // Value is a string here, so the test compares text, not a number.
                return setting.Key == "Supported" && setting.Value == "1";
            }) != null;
        }

    }

    /// <summary>
    /// Separate from the SmartGesture Setting: lower-case JSON names and a string Value.
    /// </summary>
    public class Setting
    {
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Provide contract name and command names
    /// </summary>
    public class ContractConstants
    {
        /// <summary>
        /// Contract name for the precision touchpad addin
        /// </summary>
        public const string ContractName = "SystemManagement.PrecisionTouchPad";

        /// <summary>
        /// Command for get precision touchpad status
        /// </summary>
        public const string GetSettings = "Get-PrecisionTouchPad";

        /// <summary>
        /// Command to set precision touchpad status
        /// </summary>
        public const string SetSettings = "Set-PrecisionTouchPad";

        /// <summary>
        /// Command to get precision touchpad status on system change
        /// </summary>
        public const string GetSettingsSystemChange = "Get-PrecisionTouchPadOnSystemChange";

        /// <summary>
        /// Contract name for the WMIAddin methods
        /// </summary>
        public const string ContractNameSupport = "SystemManagement.WMI";

        /// <summary>
        /// Command to get whether the addin support the functionality
        /// </summary>
        public const string GetSupport = "Get-PrecisionTouchPadSupport";
    }
}

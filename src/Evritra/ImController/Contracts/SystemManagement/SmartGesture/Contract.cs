using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.SystemManagement.SmartGesture
{
    /// <summary>
    /// Provide contract name and command names
    /// </summary>
    public class ContractConstants
    {
        /// <summary>
        /// Contract name for the smart gesture addin
        /// </summary>
        public const string ContractName = "SystemManagement.SmartGesture";

        /// <summary>
        /// Command for get all the settings from smart gesture, including touchpad, touchscreen, airgesture
        /// </summary>
        public const string GetSettings = "Get-AllSettings";

        /// <summary>
        /// Command to set the value of touchpad or touchscreen
        /// </summary>
        public const string SetSettings = "Set-Settings";
    }

    /// <summary>
    /// Parameter for SG SetRequest command
    /// </summary>
    public class SGSettingsRequest : Serialization<SGSettingsRequest>
    {
        /// <summary>
        /// Starts with an empty list, so a payload that omits "settingList" still gives a list
        /// SetSettings can loop over without a null check.
        /// </summary>
        public SGSettingsRequest()
        {
            SettingList = new List<Setting>();
        }

        [JsonProperty(PropertyName = "settingList")]
        public List<Setting> SettingList { get; set; }

    }

    /// <summary>
    /// The setting item which contains Key and Value.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// The wire names here are "Key" and "Value" in capitals, unlike the lower-case
        /// "key"/"value" used by the precision touchpad contract's Setting.
        /// </summary>
        [JsonProperty(PropertyName = "Key")]
        public string Key { get; set; }

        /// <summary>
        /// Setting value as integer type
        /// </summary>
        [JsonProperty(PropertyName = "Value")]
        public int Value { get; set; }
    }

    /// <summary>
    /// Returns when set command called
    /// </summary>
    [JsonObject]
    public class SGSettingsResponse : Serialization<SGSettingsResponse>
    {
        public SGSettingsResponse()
        {
            SettingList = new List<Setting>();
        }

        /// <summary>
        /// Filled by both the get and the set commands; a set reply carries only an "ErrorCode"
        /// entry.
        /// </summary>
        [JsonProperty(PropertyName = "settingList")]
        public List<Setting> SettingList { get; set; }
    }

    public class SGWhiteList
    {
        /// <summary>
        /// Cloud allow-list shape. A null WhiteList is read by IsDeviceMatch as "every device
        /// allowed".
        /// </summary>
        public List<Item> WhiteList;
    }

    public class Item
    {
        public string Segment;
        /// <summary>
        /// Family names that match this device; compared without regard to case.
        /// </summary>
        public List<string> Set;
    }
}

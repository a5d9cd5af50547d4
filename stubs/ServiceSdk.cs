// Stand-in for the device-management service's SDK, which is not available here: only the
// members the add-in and the example host call. The host sets the environment's values.
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Newtonsoft.Json;

namespace Evritra.Vantage.Addin
{
    public interface IAddin
    {
        string Name { get; }
        Response HandleRequest(Request req, Action<Response> progressCallback);
        void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs);
        void OnSessionChange(SessionChangeEventArgs eventArgs);
    }
}

namespace Evritra.VantageService.Utilities.Addin
{
    public abstract class AddinBase : Evritra.Vantage.Addin.IAddin
    {
        public abstract string Name { get; }
        public abstract Response HandleRequest(Request req, Action<Response> progressCallback);
        public abstract void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs);
        public abstract void OnSessionChange(SessionChangeEventArgs eventArgs);
    }

    public static class AddinEnvironment
    {
        /// <summary>Cloud settings by name; a missing name throws.</summary>
        public static Dictionary<string, string> CloudSettings { get; set; } = new Dictionary<string, string>();

        /// <summary>Hands a request to the add-in serving its contract; null when nothing answers.</summary>
        public static Func<Request, Response> SendRequest { get; set; }
    }
}

namespace Evritra.VantageService.Utilities.Contract
{
    public enum ResponseType
    {
        Push
    }

    public class Request
    {
        public string Contract { get; set; }
        public string Command { get; set; }
        public string Payload { get; set; }
    }

    public class Response
    {
        public int ErrorCode { get; set; }
        public string ErrorDesc { get; set; }
        public string Payload { get; set; }
        public ResponseType Type { get; set; }
    }
}

namespace Evritra.VantageService.Utilities.SerializeUtil
{
    public class Serialization<T>
    {
        public string ToJson() => JsonConvert.SerializeObject(this);
        public string ToIntentedJson() => JsonConvert.SerializeObject(this, Formatting.Indented);
    }
}

namespace Evritra.VantageService.Utilities.LogUtil
{
    public static class Logger
    {
        public static void Info(string message) => Console.Error.WriteLine("INFO  " + message);
        public static void Error(string message) => Console.Error.WriteLine("ERROR " + message);
    }
}

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    public enum AppxDeploymentTrigger
    {
        Install,
        Uninstall
    }

    public class AppxDeploymentEventArgs
    {
        public AppxDeploymentTrigger Trigger { get; set; }
        public string AppxPfn { get; set; }
    }

    public enum SessionChangeTrigger
    {
        ConnectionEstablished
    }

    public class SessionChangeEventArgs : SerializeUtil.Serialization<SessionChangeEventArgs>
    {
        public SessionChangeTrigger Trigger { get; set; }
    }
}

namespace Evritra.VantageService.Utilities.DeviceInformation
{
    public static class Device
    {
        public static class Smbios
        {
            /// <summary>The SMBIOS product family of this machine.</summary>
            public static string Family { get; set; }
        }
    }
}

// Example host: does the device-management service's part. It loads the stand-ins' values from a
// machine file, composes the add-in through MEF, connects the session, then reads commands from
// standard input: "<contract> <command> [<payload JSON>]", "install <pfn> <version>",
// "uninstall <pfn>".
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Evritra.Vantage.Addin;
using Evritra.Vantage.Dependency;
using Evritra.Vantage.WmiAddin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Management.Deployment;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// args[0] must be the path of a JSON machine file; without it the first line throws before
        /// anything is set up.
        /// </summary>
        public static void Main(string[] args)
        {
            // Each key read below must be present: a missing cloudSettings, packages or capability
            // makes the conversion throw, while a missing family or precisionTouchPadSupported
            // just leaves null.
            var machine = JObject.Parse(File.ReadAllText(args[0]));
            Device.Smbios.Family = (string)machine["family"];
            AddinEnvironment.CloudSettings = machine["cloudSettings"].ToObject<Dictionary<string, string>>();
            foreach (var package in machine["packages"])
                PackageManager.Installed.Add(new Package((string)package["familyName"], Version.Parse((string)package["version"])));
            SmartGestureWrapper.TouchpadCapability = (int)machine["touchpadCapability"];
            SmartGestureWrapper.TouchscreenCapability = (int)machine["touchscreenCapability"];
            WmiAddin.PrecisionTouchPadSupported = (string)machine["precisionTouchPadSupported"];
            // Only the WMI contract is routed; any other contract gets null, which the precision
            // touchpad responder logs as no answer and reports as unsupported.
            AddinEnvironment.SendRequest = req => req.Contract == WmiAddin.ContractName ? WmiAddin.HandleRequest(req) : null;

            // MEF loads every assembly in the host's folder, and GetExportedValue throws unless
            // exactly one IAddin export is found there.
            var container = new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory));
            var addin = container.GetExportedValue<IAddin>();
            // The session connects once, before any command is read, as TestMachine does; the
            // smart gesture tests show this pushes the saved statuses to the driver and starts its
            // monitor.
            addin.OnSessionChange(new SessionChangeEventArgs { Trigger = SessionChangeTrigger.ConnectionEstablished });

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // At most three pieces, so a payload with spaces stays whole: "C Set {"status":
                // 0}" gives C, Set and the whole JSON; doubled spaces give empty words, and a
                // blank line gives one empty word and is skipped.
                var words = line.Trim().Split(new[] { ' ' }, 3);
                if (words[0] == "install" && words.Length == 3)
                {
                    // The list changes before the event is raised so the add-in's package check
                    // sees the new state; install appends even when that family is already listed.
                    PackageManager.Installed.Add(new Package(words[1], Version.Parse(words[2])));
                    addin.OnAppxDeploymentEvent(new AppxDeploymentEventArgs { Trigger = AppxDeploymentTrigger.Install, AppxPfn = words[1] });
                }
                else if (words[0] == "uninstall" && words.Length == 2)
                {
                    PackageManager.Installed.RemoveAll(p => p.Id.FamilyName == words[1]);
                    addin.OnAppxDeploymentEvent(new AppxDeploymentEventArgs { Trigger = AppxDeploymentTrigger.Uninstall, AppxPfn = words[1] });
                }
                else if (words.Length >= 2)
                {
                    // Any other line of two or more words is a request, so "install x" with no
                    // version reaches the add-in as contract install, command x.
                    var request = new Request { Contract = words[0], Command = words[1], Payload = words.Length == 3 ? words[2] : null };
                    Console.WriteLine(JsonConvert.SerializeObject(addin.HandleRequest(request, null)));
                }
            }
        }
    }
}

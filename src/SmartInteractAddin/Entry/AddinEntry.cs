/*
 * Exposes the addin through MEF and passes requests to RequestDispatcher. It also keeps the
 * gesture agent in step with installs and uninstalls of the UI package and with session
 * connections.
 */
using System;
using System.ComponentModel.Composition;
using Evritra.Vantage.Addin;
using SmartInteractAddin.ContractHandlers.SmartGesture;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;

namespace SmartInteractAddin.Entry
{
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public override string Name => "SmartInteractAddin";
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        /// <summary>
        /// Only events whose package family name equals VantageFamilyName exactly, case included,
        /// have an effect: an install runs the UI check again through Recover, and an uninstall
        /// disables the feature through Reset. If the agent does not exist yet, the event creates
        /// it, so Initialize runs before Recover or Reset.
        /// </summary>
        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                switch (eventArgs.Trigger)
                {
                    case AppxDeploymentTrigger.Install:
                        Logger.Info("OnAppxDeploymentEvent: install");
                        if (eventArgs.AppxPfn == SmartGestureHelper.VantageFamilyName)
                        {
                            SmartGestureAgent.GetInstance().Recover();
                        }
                        break;
                    case AppxDeploymentTrigger.Uninstall:
                        Logger.Info("OnAppxDeploymentEvent: uninstall");
                        if (eventArgs.AppxPfn == SmartGestureHelper.VantageFamilyName)
                        {
                            SmartGestureAgent.GetInstance().Reset();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// On ConnectionEstablished the agent is created if it does not exist yet; later
        /// connections only log.
        /// </summary>
        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            if (null != eventArgs)
            {
                if (SessionChangeTrigger.ConnectionEstablished == eventArgs.Trigger)
                {
                    Logger.Info("sessionChange trigger: " + eventArgs.ToIntentedJson());
                    // The call is made only for its side effect of creating the agent.
                    SmartGestureAgent.GetInstance();
                }
            }
        }
    }
}

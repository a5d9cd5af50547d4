/*
 * Routes each request to a handler by its contract name and then its command name, using a fixed
 * two-level map. A pair with no match gets a 404 response, and any exception becomes an error
 * response carrying the exception's HResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Evritra.VantageService.Utilities.Contract;
using SmartInteractAddin.ContractHandlers.SmartGesture;
using SmartInteractAddin.ContractHandlers.PrecisionTouchpad;

namespace SmartInteractAddin.Entry
{
    public static class RequestDispatcher
    {
        #region delegater
        /// <summary>
        /// Command handler
        /// </summary>
        /// <param name="request">Dispatched request</param>
        /// <param name="progressCallback">Call back to report progress</param>
        /// <returns>The response</returns>
        public delegate Response CommandHandler(Request request, Action<Response> progressCallback = null);

        #endregion
        #region data member

        private static readonly string BaseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        #endregion

        /// <summary>
        /// Keys are the contract name, then the command. Every command of a contract maps to the
        /// same responder, which switches on the command again, so a new command must be added both
        /// here and in the responder. Example: "SystemManagement.SmartGesture" with
        /// "Get-AllSettings" reaches SmartGestureResponder.HandleCommand. The same command text
        /// under two contracts does not clash, because lookup starts at the contract.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>
            {
                 {Evritra.ImController.Contracts.SystemManagement.SmartGesture.ContractConstants.ContractName,
                    new Dictionary<string, CommandHandler>
                    {
                        // SmartGesture
                        { Evritra.ImController.Contracts.SystemManagement.SmartGesture.ContractConstants.GetSettings, SmartGestureResponder.HandleCommand},
                        { Evritra.ImController.Contracts.SystemManagement.SmartGesture.ContractConstants.SetSettings, SmartGestureResponder.HandleCommand},
                    }
                },
                 // precision touchpad
                 {Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad.ContractConstants.ContractName,
                    new Dictionary<string, CommandHandler>
                    {
                        { Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad.ContractConstants.GetSettings, PrecisionTouchpadResponder.HandleCommand},
                        { Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad.ContractConstants.SetSettings, PrecisionTouchpadResponder.HandleCommand},
                        { Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad.ContractConstants.GetSettingsSystemChange, PrecisionTouchpadResponder.HandleCommand},
                    }
                }


            };

        #region methods

        /// <summary>
        /// Dispatch request to different handlers, comparing the command in the request.
        /// </summary>
        /// <param name="req">The request</param>
        /// <param name="progressCallback">The action to call for report progress.</param>
        /// <returns>Response to the request</returns>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            // The try also covers the handler call, so errors thrown inside a responder, such as
            // bad payload JSON, come back as a response rather than an exception. A null Contract
            // or Command makes ContainsKey throw ArgumentNullException, which is handled the same
            // way.
            try
            {
                if (ContractHandlerMap.ContainsKey(req.Contract)
                    && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return ContractHandlerMap[req.Contract][req.Command](req, progressCallback);
                }

                // Example: contract "X" with command "Y" gives ErrorDesc "X-Y is not supported".
                return new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.Push
                };
            }
            catch (Exception e)
            {
                // Unlike the 404 response above, this one leaves Type and Payload at their
                // defaults.
                return new Response { ErrorCode = e.HResult, ErrorDesc = e.Message };
            }
        }
        #endregion
    }
}

/*
 * Supplies the two checks the agent needs before it enables gestures: whether a UI package that
 * qualifies is installed for the current user, and whether this device's SMBIOS family is in the
 * allow list delivered through cloud settings. Both methods catch every exception, log it and
 * return false.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Windows.Management.Deployment;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using Evritra.ImController.Contracts.SystemManagement.SmartGesture;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.DeviceInformation;


namespace SmartInteractAddin.ContractHandlers.SmartGesture
{
    public class SmartGestureHelper
    {
        [DllImport("kernel32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("Wtsapi32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool LookupAccountName(string lpSystemName,
                     string lpAccountName, [MarshalAs(UnmanagedType.LPArray)] byte[] sid,
                     ref uint cbSid, System.Text.StringBuilder referencedDomainName, ref uint cchReferencedDomainName,
                     out SID_NAME_USE peUse);

        [DllImport("wtsapi32.dll", ExactSpelling = true, SetLastError = false)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern void WTSFreeMemory(IntPtr memory);

        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool ConvertSidToStringSid([MarshalAs(UnmanagedType.LPArray)] byte[] pSID,out IntPtr ptrSid);

        [DllImport("kernel32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern IntPtr LocalFree(IntPtr hMem);

        private const Int32 NOERROR = 0;
        private const Int32 ERRORINSUFFICIENTBUFFER = 122;
        private const Int32 ERRORINVALIDFLAGS = 1004;

        private enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }
        private enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo,
            WTSSessionInfoEx,
            WTSConfigInfo,
            WTSValidationInfo,
            WTSSessionAddressV4,
            WTSIsRemoteSession
        }
        /// <summary>
        /// The package family name that install and uninstall events are matched against, and the
        /// only name that gets the version check in UIInstallCheck.
        /// </summary>
        public static string VantageFamilyName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        /// <summary>
        /// Returns true for the first package with this family name whose status verifies as OK
        /// and, for VantageFamilyName only, whose version passes the check below. Packages that
        /// fail are skipped, and any other name accepts the first package that is OK. Returns false
        /// when no package qualifies or the query throws.
        /// </summary>
        public static bool UIInstallCheck(string packageName)
        {
            try
            {
                var pm = new PackageManager();
                var packages = pm.FindPackagesForUser(string.Empty, packageName);
                foreach (var package in packages)
                {
                    if (package.Status.VerifyIsOK())
                    {
                        Logger.Info(string.Format("Current UI version: {0}.{1}.{2}", package.Id.Version.Major, package.Id.Version.Minor, package.Id.Version.Build));
                        if (string.Compare(packageName, VantageFamilyName) == 0)
                        {
                            var major = package.Id.Version.Major;
                            var minor = package.Id.Version.Minor;
                            // The major number must be from 10 to 20 and the minor at least 2202:
                            // 10.2203 passes, while 10.2201 and 21.2300 are skipped and the loop
                            // moves on.
                            if (major < 10 || major > 20 || minor < 2202)
                                continue;
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info("UIInstallCheck failed:" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Reads the "SmartGesture" cloud setting as JSON holding a WhiteList of items, each with a
        /// Set of family names. A null WhiteList matches every device; otherwise the family must
        /// appear in the Set of some item, compared without case using the current culture.
        /// Example: family "abc" matches an item whose Set holds "ABC".
        /// </summary>
        public static bool IsDeviceMatch()
        {
            try
            {
                var deviceFamilyName = Device.Smbios.Family;
                Logger.Info("Family name is " + deviceFamilyName);
                var cloudSettings = AddinEnvironment.CloudSettings;
                string whitelist = cloudSettings["SmartGesture"];
                var setting = JsonConvert.DeserializeObject<SGWhiteList>(whitelist);
                if (null != setting.WhiteList)
                {
                    foreach (var item in setting.WhiteList)
                    {
                        // An item with a null Set throws here, and the whole check returns false
                        // even if a later item would have matched.
                        if (item.Set.Contains(deviceFamilyName, StringComparer.CurrentCultureIgnoreCase))
                            return true;
                    }
                }
                else
                {
                    return true;
                }

            }
            catch(Exception e)
            {
                Logger.Error("IsDeviceMatch failed:" + e.Message);
            }
            
            // Reached when no item matched, or when any step above threw, for example because the
            // setting is missing.
            return false;
        }
    }
}

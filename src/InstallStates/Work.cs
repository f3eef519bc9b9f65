/*
 * Reports a single install, upgrade or uninstall event per machine to two analytics back ends. Do
 * reads the action, user id, versions and a report flag from the 32-bit local-machine registry and
 * stops early if the flag is already set. Otherwise it sends a GA event and then a BigData event,
 * waiting at most ten seconds for each and only printing any failure. After both attempts it
 * writes the flag as 1, whatever their outcome, so a later run does not send again. Both senders
 * return without sending when the user id is blank, and they print an unsupported action instead
 * of sending it.
 */
using Ixtelin.GoogleAnalytics;
using Ixtelin.GoogleAnalytics.Core;
using MelraZo.AppEventDefinition;
using MelraZo.InstallStats.BigData;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace MelraZo.InstallStates
{
    public class Work
    {
        /// <summary>
        /// ReadRegistry trims and lower-cases this value, so a stored " Install " still matches the
        /// switch cases in both senders.
        /// </summary>
        private string _actionType; // install/upgrade/uninstall
        private string _uuid;
        private string _oldVersion;
        private string _currentVersion;
        /// <summary>
        /// True only when the stored ReportStatus value's string form is exactly "1"; stays false
        /// when the registry key is missing.
        /// </summary>
        private bool _reportStatus;

        public void Do()
        {
            // If the key is missing, every field stays null or false; both senders then return on
            // the blank id, and the status is still written afterwards.
            ReadRegistry();
            Console.WriteLine($"Read registry: action={_actionType},user-id={_uuid},old-ver={_oldVersion},new-ver={_currentVersion},status={_reportStatus}");
            if (_reportStatus)
            {
                Console.WriteLine("Already reported.");
                return;
            }
            try
            {
                // Wait with a timeout returns false when time runs out, without cancelling, and
                // the result is ignored; a task that faults within the window rethrows as an
                // AggregateException, which the catch prints.
                SendGAReport().Wait(10000);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Report GA failed.");
                Console.WriteLine(ex);
            }

            try
            {
                SendBigData().Wait(10000);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Report BigData failed.");
                Console.WriteLine(ex);
            }

            Console.WriteLine("Write ReportStatus: 1");
            // Reached after both attempts whether they succeeded, timed out or failed, because
            // each attempt catches its own exceptions.
            WriteReportStatus(1);
        }

        private async Task SendGAReport()
        {
            // Checked before any tracker is created, so a blank id sends nothing and also leaves
            // the stored client id untouched.
            if (string.IsNullOrWhiteSpace(_uuid))
            {
                Console.WriteLine("GA: UUID is empty.");
                return;
            }

            var cid = DataAcquisitionHelper.GetGAClientId();
            var ga = new GAHitsTracker("UA-00000000-0", cid, DataAcquisitionHelper.GAAppName, _uuid, _currentVersion, new GALogger());
            Console.WriteLine("Init GA");

            Console.WriteLine("Report GA: " + _actionType);
            var category = EventNameAttribute.GetEnumName(EventCategories.Configuration);
            SendingHitResult result = null;
            switch (_actionType)
            {
                case "install":
                    var installAction = EventNameAttribute.GetEnumName(EventRetentionActions.Install);
                    result = await ga.SendEventAsync(category, installAction);
                    break;
                case "upgrade":
                    var upgradeAction = EventNameAttribute.GetEnumName(EventRetentionActions.Upgrade);
                    // The upgrade event carries the old version as an extra value keyed by the
                    // byte value of EventDimensions.OldVersion; the BigData path sends the same
                    // byte as a decimal string key.
                    var additionInfo = new Dictionary<byte, string>() { { (byte)EventDimensions.OldVersion, _oldVersion } };
                    result = await ga.SendEventAsync(category, upgradeAction, null, null, additionInfo);
                    break;
                case "uninstall":
                    var uninstallAction = EventNameAttribute.GetEnumName(EventRetentionActions.Uninstall);
                    result = await ga.SendEventAsync(category, uninstallAction);
                    break;
                default:
                    Console.WriteLine("Not supported action: " + _actionType);
                    break;
            }
            // result stays null for an unsupported action, so nothing is printed then; only a send
            // that reports failure prints its exception.
            if (result != null && !result.Success)
            {
                Console.WriteLine(result.Exception);
            }
        }

        private async Task SendBigData()
        {
            if (string.IsNullOrWhiteSpace(_uuid))
            {
                Console.WriteLine("BigData: UUID is empty.");
                return;
            }

            Console.WriteLine("Init BigData");
            var bigData = new BigDataService();
            // The device fingerprint passed here is a fixed string rather than a value read from
            // the machine.
            bigData.Init(_uuid, _currentVersion, "Unkown");
            Console.WriteLine("Report BigData: " + _actionType);
            var category = EventNameAttribute.GetEnumName(EventCategories.Configuration);
            // Mirrors the GA switch case for case; PushEvent catches its own send errors, so these
            // awaits normally complete even when a post fails.
            switch (_actionType)
            {
                case "install":
                    var installAction = EventNameAttribute.GetEnumName(EventRetentionActions.Install);
                    await bigData.PushEvent(category, installAction);
                    break;
                case "upgrade":
                    var upgradeAction = EventNameAttribute.GetEnumName(EventRetentionActions.Upgrade);
                    var additionInfo = new Dictionary<EventDimensions, string>() { { EventDimensions.OldVersion, _oldVersion } };
                    await bigData.PushEvent(category, upgradeAction, dimensions: additionInfo);
                    break;
                case "uninstall":
                    var uninstallAction = EventNameAttribute.GetEnumName(EventRetentionActions.Uninstall);
                    await bigData.PushEvent(category, uninstallAction);
                    break;
                default:
                    Console.WriteLine("Not supported action: " + _actionType);
                    break;
            }
        }

        private void SendIxtelinData()
        {
            if (string.IsNullOrWhiteSpace(_uuid))
            {
                Console.WriteLine("IxtelinData: UUID is empty.");
                return;
            }
            Console.WriteLine("Report IxtelinData: " + _actionType);
            var uri = $"https://stats.example/installstat?action={_actionType}&oldversion={_oldVersion}&version={_currentVersion}&uuid={_uuid}";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // Generate auth header
                    var key = "<hmac-key>";
                    using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
                    {
                        byte[] sha256 = hmac.ComputeHash(Encoding.UTF8.GetBytes(uri));
                        StringBuilder sBuilder = new StringBuilder();
                        for (int i = 0; i < sha256.Length; i++)
                        {
                            sBuilder.Append(sha256[i].ToString("x2"));
                        }
                        client.DefaultRequestHeaders.Authorization = System.Net.Http.Headers.AuthenticationHeaderValue.Parse(sBuilder.ToString());
                        client.GetStringAsync(uri).Wait(5000);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SendStatsRequest failed.");
                Console.WriteLine(ex);
            }
        }

        private void ReadRegistry()
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (var subKey = baseKey.OpenSubKey(@"SOFTWARE\Ixtelin\MelraZo", false))
                {
                    if (subKey != null)
                    {
                        // GetValue returns string.Empty when a value is absent, so ToString never
                        // sees null here; non-string values such as DWORDs are turned into their
                        // text form.
                        _actionType = subKey.GetValue("ActionType", string.Empty).ToString().Trim().ToLower();
                        _uuid = subKey.GetValue("UUID", string.Empty).ToString().ToLower();
                        _oldVersion = subKey.GetValue("OldVersion", string.Empty).ToString();
                        _currentVersion = subKey.GetValue("CurrentVersion", string.Empty).ToString();
                        // The default 0 and a stored DWORD are both compared as text: DWORD 1 or
                        // string "1" gives true, while 0, 2 or "01" gives false.
                        _reportStatus = subKey.GetValue("ReportStatus", 0).ToString() == "1";
                    }
                }
            }
        }

        private void WriteReportStatus(int value)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // CreateSubKey with writable true also creates the key when it is missing, so the
                // status can be written even if ReadRegistry found nothing.
                using (var subKey = baseKey.CreateSubKey(@"SOFTWARE\Ixtelin\MelraZo", true))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue("ReportStatus", value);
                    }
                }
            }
        }
    }
}

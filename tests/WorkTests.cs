/*
 * Drives Work.Do and DataAcquisitionHelper.GetGAClientId end to end: each test seeds values under
 * one registry key, runs the code, then checks the requests the local listener caught and the
 * values written back. The constructor starts a fresh listener on a free port and points both
 * service URLs at it; Dispose closes it and deletes the key, so no stored value carries into the
 * next test. Environment variables and the registry folder are shared by the whole process, and
 * the assembly attribute below keeps the tests from running in parallel over them.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelraZo.InstallStates.Tests
{
    /// <summary>
    /// Runs Work as the program does, with HKLM in a folder of the tests' own and both services
    /// pointed at an HttpListener that records each request as "path body".
    /// </summary>
    public class WorkTests : IDisposable
    {
        /// <summary>
        /// Every helper here opens this key in the 32-bit registry view.
        /// </summary>
        private const string Key = @"SOFTWARE\Ixtelin\MelraZo";
        /// <summary>
        /// Stored in upper case; the tests expect it in lower case in both services' requests.
        /// </summary>
        private const string Uuid = "6F9619FF-8B86-D011-B42D-00C04FC964FF";
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _received = new List<string>();

        static WorkTests()
        {
            // Mono reads it once, at the first registry use.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "installstates-tests-" + Guid.NewGuid()));
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own listener and port.
        /// The URLs are set here, before Work runs, because the service clients read GA_COLLECT_URL
        /// and BIGDATA_URL in their field initializers.
        /// </summary>
        public WorkTests()
        {
            var url = $"http://localhost:{FreePort()}/";
            _listener.Prefixes.Add(url);
            _listener.Start();
            Task.Run(Listen);
            PointServicesAt(url);
        }

        public void Dispose()
        {
            // Closing makes the pending GetContextAsync throw, which ends Listen.
            _listener.Close();
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // Passing false lets the delete pass quietly when a test never created the key.
                baseKey.DeleteSubKeyTree(Key, false);
            }
        }

        [Theory]
        [InlineData(" Install ", "Install")]
        [InlineData("UNINSTALL", "Uninstall")]
        [InlineData("upgrade", "Upgrade")]
        public void Do_ReportsTheActionOnceToEachServiceAndMarksItReported(string actionType, string action)
        {
            // The inputs show ActionType is matched after trimming and regardless of case: "
            // Install " and "UNINSTALL" map to Install and Uninstall.
            SetValues("ActionType", actionType, "UUID", Uuid, "OldVersion", "1.0", "CurrentVersion", "1.1");

            new Work().Do();

            // Counting right after Do returns works because Listen records each request before
            // closing its response.
            Assert.Equal(2, _received.Count);
            var ga = _received.Single(r => r.StartsWith("/collect "));
            var bigData = _received.Single(r => r.StartsWith("/bigdata "));
            Assert.Contains("&ec=Configuration&ea=" + action, ga);
            Assert.Contains("&uid=" + Uuid.ToLower() + "&", ga);
            // cid must equal the ClientID that Work stored in the registry during this run.
            Assert.Contains("cid=" + GetValue("ClientID") + "&", ga);
            Assert.Contains("\"EventCategory\":\"Configuration\"", bigData);
            Assert.Contains("\"EventAction\":\"" + action + "\"", bigData);
            Assert.Contains("\"UUID\":\"" + Uuid.ToLower() + "\"", bigData);
            var upgrade = action == "Upgrade";
            // Only Upgrade carries the OldVersion dimension, index 1: GA gets cd1=1.0, last in the
            // form because the tracker adds custom dimensions after the fixed fields, and BigData
            // gets key "1"; other actions send an empty map.
            Assert.Equal(upgrade, ga.EndsWith("&cd1=1.0"));
            Assert.Contains(upgrade ? "\"EventDimensions\":{\"1\":\"1.0\"}" : "\"EventDimensions\":{}", bigData);
            // Compared as a boxed int, so ReportStatus must end up a DWORD 1, not the string "1".
            Assert.Equal(1, GetValue("ReportStatus"));
        }

        [Theory]
        [InlineData("1")]
        [InlineData(1)]
        public void Do_AlreadyReported_SendsAndWritesNothing(object status)
        {
            // SetValue stores "1" as REG_SZ and 1 as REG_DWORD; both must count as already
            // reported.
            SetValues("ActionType", "install", "UUID", Uuid, "ReportStatus", status);

            new Work().Do();

            Assert.Empty(_received);
            Assert.Equal(status, GetValue("ReportStatus"));
            // No ClientID is created, so the reported check comes before any client id is made.
            Assert.Null(GetValue("ClientID"));
        }

        [Theory]
        [InlineData("", "install", true)]
        [InlineData(Uuid, "repair", true)]
        [InlineData(Uuid, "install", false)]
        public void Do_WhenNothingReachesAServer_StillMarksItReported(string uuid, string actionType, bool listening)
        {
            // Three cases record nothing: an empty UUID, an action outside Install, Upgrade and
            // Uninstall, and a port where no server answers.
            SetValues("ActionType", actionType, "UUID", uuid, "CurrentVersion", "1.1");
            if (!listening)
            {
                // FreePort stops its own listener before returning, so nothing listens on this new
                // port.
                PointServicesAt($"http://localhost:{FreePort()}/");
            }

            new Work().Do();

            Assert.Empty(_received);
            // ReportStatus is still set to 1 in each case, so a later run counts as already
            // reported.
            Assert.Equal(1, GetValue("ReportStatus"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData(" ")]
        public void GetGAClientId_MakesAGuidWhenNoneIsStoredAndKeepsIt(string stored)
        {
            // With null the key is absent altogether, since Dispose deleted it after the previous
            // test; " " stores a blank value that is replaced like a missing one.
            if (stored != null)
            {
                SetValues("ClientID", stored);
            }

            var id = DataAcquisitionHelper.GetGAClientId();

            Assert.True(Guid.TryParse(id, out _));
            Assert.Equal(id, GetValue("ClientID"));
            // The second call returns the stored value instead of making a new GUID.
            Assert.Equal(id, DataAcquisitionHelper.GetGAClientId());
        }

        private static void PointServicesAt(string url)
        {
            Environment.SetEnvironmentVariable("GA_COLLECT_URL", url + "collect");
            Environment.SetEnvironmentVariable("BIGDATA_URL", url + "bigdata");
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port; it is read back and released for the
            // caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // Throws once Dispose closes the listener; returning then ends the loop.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    lock (_received)
                    {
                        // Only path and body are kept, for example "/bigdata {...}" for a BigData
                        // post.
                        _received.Add(context.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                    }
                }
                // The response goes out with HttpListener's default 200 status and no body.
                context.Response.Close();
            }
        }

        private static void SetValues(params object[] namesAndValues)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = baseKey.CreateSubKey(Key))
            {
                // Takes name, value pairs, so the argument count must be even.
                for (var i = 0; i < namesAndValues.Length; i += 2)
                {
                    // The value's runtime type picks the registry kind: strings become REG_SZ,
                    // ints REG_DWORD.
                    key.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }

        private static object GetValue(string name)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = baseKey.OpenSubKey(Key))
            {
                // Null both when the key is missing and when the value is.
                return key?.GetValue(name);
            }
        }
    }
}

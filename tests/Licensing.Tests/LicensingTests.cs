using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Licensing;
using Xunit;

namespace Licensing.Tests
{
    /// <summary>
    /// The licence logic as the hosts use it through LicenseManagerStatic. One class, so the tests
    /// that share the static facade run one after another.
    /// </summary>
    public class LicensingTests
    {
        static readonly Version HostVersion = new Version(1, 0, 0, 0);

        static bool FreshMachine()
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\OPC Expert"))
                return key == null;
        }

        [Fact]
        public void FreshMachineStartsInDemoModeAndTheDemoTimeOutRuns()
        {
            Assert.True(FreshMachine(), "a licence key is stored in this machine's registry");
            var expired = new ManualResetEventSlim();
            LicenseManagerStatic.demoexpiredhandler handler = (s, e) => expired.Set();
            LicenseManagerStatic.DemoExpired += handler;
            try
            {
                LicenseManagerStatic.Initialize(500, new LicenseManager.InformationPack(), HostVersion);

                Assert.False(LicenseManagerStatic.Licensed);
                Assert.False(LicenseManagerStatic.LicenseExpired);
                Assert.True(expired.Wait(TimeSpan.FromSeconds(30)), "DemoExpired was not raised");
                Assert.True(LicenseManagerStatic.LicenseExpired);
                Assert.False(LicenseManagerStatic.Licensed);
            }
            finally
            {
                LicenseManagerStatic.DemoExpired -= handler;
            }
        }

        [Fact]
        public void InitializeRefusesToRunWithoutADemoExpiredHandler()
        {
            Assert.Throws<ArgumentNullException>(() => LicenseManagerStatic.Initialize(500, new LicenseManager.InformationPack(), HostVersion));
        }

        [Theory]
        // Not hex.
        [InlineData("NOT-A-KEY")]
        // An odd number of digits.
        [InlineData("0200090")]
        // Well formed: decodes to 20991231 and the hardware id DEADBEEF, which is not this machine's.
        [InlineData("0200-0909-0102-0301-0D0E-0A0D-0B0E-0E0F")]
        public void AMalformedOrWrongKeyIsRefusedAndLeavesTheStateUnlicensed(string key)
        {
            var pack = new LicenseManager.InformationPack() { LicenseKey = key };
            LicenseManagerStatic.Information = pack;

            bool licensed = LicenseManagerStatic.ForceLicenseCheck(out string info, out bool suggestReboot);

            Assert.False(licensed);
            Assert.False(LicenseManagerStatic.Licensed);
            Assert.False(LicenseManagerStatic.Information.Licensed);
            Assert.False(string.IsNullOrEmpty(info));
        }

        [Fact]
        public void TheWrongKeyIsWellFormedAndFailsOnlyOnTheHardwareId()
        {
            string key = "0200-0909-0102-0301-0D0E-0A0D-0B0E-0E0F";
            var manager = new LicenseManager(0, new LicenseManager.InformationPack(), HostVersion);
            Assert.True(manager.IsValidKey(key.Replace("-", "")));
            Assert.Equal("20991231DEADBEEF", LicenseManagerStatic.ReviewValue(key.Replace("-", "")));

            LicenseManagerStatic.Information = new LicenseManager.InformationPack() { LicenseKey = key };
            LicenseManagerStatic.ForceLicenseCheck(out string info, out bool suggestReboot);

            Assert.False(LicenseManagerStatic.Licensed);
            Assert.False(LicenseManagerStatic.LicensedDateExpired);
            Assert.False(LicenseManagerStatic.MaintenanceExpired);
            Assert.Equal(LicenseManager.eLicenseType.Single, LicenseManagerStatic.LicenseType);
            Assert.Equal("OPC Expert could not verify the license.", info);
        }

        [Fact]
        public void TheDatapoolPluginIdIsNoKeyButTheFlexPluginIdIs()
        {
            var datapool = new LicenseManager(0, new LicenseManager.InformationPack() { LicenseKey = "0E72A95A-E04C-4A09-9735-8EB44662D43A" }, HostVersion);
            Assert.False(datapool.ForceLicenseCheck(out string info, out bool reboot));

            var flex = new LicenseManager(0, new LicenseManager.InformationPack() { LicenseKey = "4CFC70E9-9E82-4E1E-AA2F-87EBCC199415" }, HostVersion);
            Assert.True(flex.ForceLicenseCheck(out info, out reboot));
            Assert.Equal(LicenseManager.eLicenseType.Plugin, flex.LicenseType);
        }

        [Fact]
        public void AnActivationRequestIsProducedWithThisMachinesIdentity()
        {
            string eaf = LicenseManagerStatic.SetActivationInformation("Ann Lee", "Acme", "5550100", "ann@acme.example", "1.0", false, null, null);

            var manager = new LicenseManager(0, new LicenseManager.InformationPack(), HostVersion);
            Assert.True(manager.IsValidEAF(eaf));
            string text = Decode(eaf);
            LicenseManagerStatic.GetHardDriveInfo(out string serial, out string deviceId, out string mac, out bool? found, null, false, out bool reboot);
            Assert.False(string.IsNullOrEmpty(serial), "no hardware identity could be read");
            Assert.Contains("Serial Number: " + serial + "\r\n", text);
            Assert.Contains("Computer Name: " + Environment.MachineName + "\r\n", text);
            Assert.Contains("Name: Ann Lee\r\n", text);
            Assert.Contains("Company: Acme\r\n", text);

            // The QR path puts the current contact details into the existing request.
            string edited = LicenseManagerStatic.SetActivationInformationWithExisitingEAF("Bo Lee", "Acme", "5550100", "bo@acme.example", eaf);
            Assert.True(manager.IsValidEAF(edited));
            Assert.Contains("Name: Bo Lee\r\n", Decode(edited));
            Assert.Contains("Serial Number: " + serial + "\r\n", Decode(edited));
            Assert.StartsWith(ActivationAPI.BaseUri + "?eaf=" + edited + "&code=", ActivationAPI.CreateEafSubmissionUri(edited));
        }

        [Fact]
        public void ASiteLicenceCheckAgainstARefusingServerLeavesTheClientUnlicensed()
        {
            // The site-licence server of the key is this machine; it accepts the connection and drops it.
            using (var server = new RefusingListener(57888))
            {
                LicenseManagerStatic.demoexpiredhandler handler = (s, e) => { };
                LicenseManagerStatic.DemoExpired += handler;
                try
                {
                    LicenseManagerStatic.Initialize(60000, new LicenseManager.InformationPack() { LicenseKey = "SiteServer:localhost" }, HostVersion);

                    Assert.False(LicenseManagerStatic.Licensed);
                    Assert.Equal(LicenseManager.eLicenseType.SiteClient, LicenseManagerStatic.LicenseType);
                    Assert.Equal("localhost", LicenseManagerStatic.SiteLicenseHost);
                    Assert.False(LicenseManagerStatic.Information.LicenseKey.EndsWith("\r\n\r\n"), "the key was marked verified");
                }
                finally
                {
                    LicenseManagerStatic.DemoExpired -= handler;
                }
            }
        }

        [Fact]
        public void AnOnlineLicenceCheckAgainstARefusingLicenceServerLeavesTheStateUnlicensed()
        {
            using (var server = new RefusingListener(0))
            {
                var pack = new LicenseManager.InformationPack()
                {
                    Name = "Ann Lee",
                    RestApiServer = "http://localhost:" + server.Port,
                    LicenseType = LicenseManager.eLicenseType.RestApiSiteServer,
                    PurchaseCode = "P-1",
                };
                LicenseManagerStatic.Information = pack;

                Assert.False(LicenseManagerStatic.CheckOnlineLicense(null, null));
                Assert.False(LicenseManagerStatic.Licensed);
                Assert.True(string.IsNullOrEmpty(LicenseManagerStatic.Information.LicenseKey));
                Assert.Equal(LicenseManager.eLicenseType.RestApiSiteServer, LicenseManagerStatic.Information.LicenseType);
                Assert.True(server.Connections > 0, "the licence server was not asked");
            }
        }

        [Fact]
        public void ASiteServerGivesNoMoreSeatsThanItsLimit()
        {
            // A site key for two workstations of another machine (hardware id DEADBEEF): refused,
            // but it names its limit.
            var site = new SiteLicenseManager(new LicenseManager.InformationPack() { LicenseKey = "0200-0909-0102-0301-0A0A-0A0A-0A0A-0A0A-0000-0000-0000-0000-0002-0D0E-0A0D-0B0E-0E0F" });
            Assert.False(site.Information.Licensed);
            Assert.Equal(LicenseManager.eLicenseType.SiteServer, site.Information.LicenseType);
            Assert.Equal(2, site.Information.LicenseLimit);

            var first = new SiteLicenseManager.LicensedComputer() { MacAddress = "00155D010201", LastContact = DateTime.UtcNow };
            var second = new SiteLicenseManager.LicensedComputer() { MacAddress = "00155D010202", LastContact = DateTime.UtcNow };
            var third = new SiteLicenseManager.LicensedComputer() { MacAddress = "00155D010203", LastContact = DateTime.UtcNow };
            Assert.True(site.AddToLicensedComputers(first));
            Assert.True(site.CheckIfLicensed(second));
            // A computer that holds a seat keeps it; a third one finds none free.
            Assert.True(site.CheckIfLicensed(new SiteLicenseManager.LicensedComputer() { MacAddress = "00155d010201", LastContact = DateTime.UtcNow }));
            Assert.False(site.CheckIfLicensed(third));
            Assert.Equal(2, site.ActiveLicenses);

            Assert.True(site.RemoveFromLicensedComputers(first));
            Assert.False(site.RemoveFromLicensedComputers(first));
            Assert.True(site.AddToLicensedComputers(third));
            Assert.Equal(2, site.ActiveLicenses);
        }

        static string Decode(string eaf)
        {
            var text = new StringBuilder();
            for (int i = 0; i < eaf.Length; i += 2)
            {
                int c = Convert.ToInt32(eaf.Substring(i, 2), 16);
                text.Append(c == 218 ? "\r\n" : ((char)c).ToString());
            }
            return text.ToString();
        }

        /// <summary>
        /// A licence server on this machine that refuses: it takes each connection and closes it.
        /// </summary>
        sealed class RefusingListener : IDisposable
        {
            readonly TcpListener m_listener;
            int m_connections;
            public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;
            public int Connections => m_connections;

            public RefusingListener(int port)
            {
                m_listener = new TcpListener(IPAddress.Loopback, port);
                m_listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            using (TcpClient client = m_listener.AcceptTcpClient())
                                Interlocked.Increment(ref m_connections);
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => m_listener.Stop();
        }
    }
}

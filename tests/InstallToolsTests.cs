/*
 * Tests the install tools against a temporary copy of the build output, which InstallerFolder
 * makes the current directory so relative names such as "test.log" and "InstallData.xml" land
 * inside it. One test sets the condition lists of SystemChecksManager one after another and asks
 * after each change whether the running system counts as supported, blocked or minimum-only. The
 * other writes install data in two steps, reads the XML file back directly, then deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.InstallTools.CSI;
using Xunit;

namespace IXVEVO.InstallManager.Tests
{
    public class InstallToolsTests
    {
        [Fact]
        public void SystemConditionsByPlatformAndVersionRange()
        {
            using (new InstallerFolder())
            {
                Version os = Environment.OSVersion.Version;
                string platform = Environment.OSVersion.Platform.ToString();
                // Picks a platform name that is sure to differ from the current one, so a
                // condition can be built that must not match.
                string other = platform == "Unix" ? "Win32NT" : "Unix";
                // Builds a one-item condition list; a null platform or version leaves that part
                // unset.
                Func<string, string, string, List<SystemConditionItem>> one = (p, min, max) =>
                    new List<SystemConditionItem> { new SystemConditionItem { Name = "c", Platform = p, MinOSVersion = min, MaxOSVersion = max } };
                var checks = new SystemChecksManager(new Logger("test.log"));

                checks.SupportedConditions = one(platform, null, null);
                Assert.True(checks.IsCurrentSystemSupported());
                checks.SupportedConditions = one(other, null, null);
                Assert.False(checks.IsCurrentSystemSupported());
                // AddRange appends to the list set just above, so the list now holds the
                // non-matching item plus one with no platform; the test expects one matching item
                // to be enough.
                checks.SupportedConditions.AddRange(one(null, "1.0", null));
                Assert.True(checks.IsCurrentSystemSupported());

                // Min and max both equal the running major.minor, for example "5.15" on 5.15, so
                // the range bounds are expected to be inclusive.
                checks.BlockCondtions = one(platform, os.Major + "." + os.Minor, os.Major + "." + os.Minor);
                Assert.True(checks.IsCurrentSystemBlocked());
                // For major 5 the range starts at "6.0", above the running version.
                checks.BlockCondtions = one(platform, (os.Major + 1) + ".0", null);
                Assert.False(checks.IsCurrentSystemBlocked());
                // For major 5 the range ends at "4.99", below the running version.
                checks.BlockCondtions = one(platform, "1.0", (os.Major - 1) + ".99");
                Assert.False(checks.IsCurrentSystemBlocked());

                // No minimum-only conditions are set yet, so the test expects false.
                Assert.False(checks.IsCurrentSystemMinimumOnly());
                // An empty platform is expected to match like a missing one.
                checks.MinimumOnlyCondtions = one("", "1.0", (os.Major + 1) + ".0");
                Assert.True(checks.IsCurrentSystemMinimumOnly());
            }
        }

        [Fact]
        public void InstallDataRoundTripAndDelete()
        {
            using (var folder = new InstallerFolder())
            {
                var data = new InstallData(new Logger("test.log"), "InstallData.xml");
                Assert.False(data.Exists());

                var printer = new Installer_NetworkPrinter { ModelName = "IXVEVO LaserJet 1000w", IPv4Address = "192.168.1.20", HostName = "ixv1000" };
                // CreateData records the connection, device and USB port; Store then adds driver,
                // port and friendly name to the same data.
                data.CreateData(DeviceConnectionType.LAN, printer, "USB001", "Office printer");
                data.Store("IXVEVO LaserJet 1000 PCL6", "IP_192.168.1.20", "Office printer 2");
                Assert.True(data.Exists());

                // Reads the file directly to check its layout: the values are attributes on the
                // root, and the printer's address and host name sit on a NetworkPrinter child
                // element.
                XElement root = XElement.Load(Path.Combine(folder.Path, "InstallData.xml"));
                Assert.Equal("LAN", (string)root.Attribute("Connection"));
                Assert.Equal("USB001", (string)root.Attribute("UsbPortName"));
                Assert.Equal("Office printer", (string)root.Attribute("PrinterFriendlyName"));
                Assert.Equal("192.168.1.20", (string)root.Element("NetworkPrinter").Attribute("IPv4Address"));
                Assert.Equal("ixv1000", (string)root.Element("NetworkPrinter").Attribute("HostName"));
                Assert.Equal("IXVEVO LaserJet 1000 PCL6", (string)root.Attribute("DriverModelName"));
                Assert.Equal("IP_192.168.1.20", (string)root.Attribute("PortName"));
                Assert.Equal("Office printer 2", (string)root.Attribute("FriendlyName"));

                data.Delete();
                Assert.False(data.Exists());
            }
        }
    }
}

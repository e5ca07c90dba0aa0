/*
 * Covers the configuration side of the installer without running any step: InstallerConfig parsing
 * with localized names from StringLookup, file validation that reports changed or absent files,
 * InstallOptions switch parsing, locale fallback in StringLookup, and the order in which
 * UserErrors returns its text. Tests that read files do so inside a using block on
 * InstallerFolder, which is disposed when the test ends. Each builds its StringLookup first,
 * because InstallerConfig and UserErrors take it in their constructors.
 */
using System.IO;
using System.Linq;
using IXVEVO.CommonTools.CSI;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.InstallConfig.CSI;
using Xunit;

namespace IXVEVO.InstallManager.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ReadsTheShippedConfig()
        {
            using (var folder = new InstallerFolder())
            {
                var strings = new StringLookup("Strings.xml");
                // The locale is set before the config is built because the English names checked
                // below are expected straight after construction.
                strings.NewLocale = "en-us";
                var config = new InstallerConfig(new Logger("test.log"), strings, "InstallerConfig.xml");

                Assert.Equal("IXV1000", config.ProductInfo.InstanceID);
                Assert.True(config.ProductInfo.SupportsSmartInstall);
                Assert.Equal(new[] { "03F0:1234", "03F0:1235" }, config.ProductInfo.Models.Select(m => m.UsbID));
                Assert.Equal(900, config.InstallationInfo.InstallThreadTimeoutSeconds);
                Assert.Equal("Help/troubleshooting.html", config.InstallationInfo.HelpLaunchItems.Single().Target);
                Assert.Equal("Troubleshooting", config.InstallationInfo.HelpLaunchItems.Single().LocalizedName);
                Assert.Equal(new[] { "Welcome", "Connect your printer" }, config.NavPageItems.Select(p => p.LocalizedName));
                Assert.Equal(new[] { "USB", "LAN" }, config.ConnectionItems.Select(c => c.ConnectionType.ToString()));
                Assert.Equal("InstallPDUEngine", config.PDUEngineItems.Single().ClassName);

                var driver = config.PDUItems.Single(p => p.PDUName == "PrintDriver");
                Assert.True(driver.IsCritical);
                Assert.Equal("Printer driver", driver.LocalizedName);
                Assert.Equal("Drivers/ixvevo1000.inf", driver.DriverInf);
                Assert.Equal("Actions/record.sh", driver.InstallAction.FileName);
                // Placeholders such as {Model} and {Port} are kept verbatim here; they are only
                // filled in when an action runs.
                Assert.Equal("0 removequeue {Model} {Port}", driver.UninstallPrintQueueAction.Arguments);
                Assert.Empty(driver.DependentUponPDU);
                Assert.Empty(driver.PostInstallActions);
                Assert.Equal("0 cleanup PrintDriver", driver.CleanupAction.Arguments);
                // This one dependency is why installing Toolbox also runs ToolboxRuntime in the
                // install tests.
                Assert.Equal(new[] { "ToolboxRuntime" }, config.PDUItems.Single(p => p.PDUName == "Toolbox").DependentUponPDU);
                // A PDU may have no install action at all.
                Assert.Null(config.PDUItems.Single(p => p.PDUName == "Toolbar").InstallAction);
                var registration = config.PDUItems.Single(p => p.PDUName == "ProductRegistration");
                // This flag is what keeps ProductRegistration as the only post-install step on a
                // wireless reconfiguration.
                Assert.True(registration.PostInstallActions.Single().VisibleOnReconfig);
                Assert.Equal("Product registration", registration.LocalizedName);
                
                // The two items are the Windows9x block condition and the AnyUnix supported
                // condition read back below; BlockCondtions is used with its spelling as declared.
                Assert.Equal(2, config.SystemConditionItems.Count);
                Assert.Equal("Windows9x", config.SystemCheckConditions.BlockCondtions.Single().Name);
                Assert.Equal("AnyUnix", config.SystemCheckConditions.SupportedConditions.Single().Name);
                Assert.Empty(config.SystemCheckConditions.MinimumOnlyConditions);
                // Null means every file the config lists was found unchanged.
                Assert.Null(config.ValidationErrorMessage);

                strings.NewLocale = "de-de";
                // Setting NewLocale alone leaves already-built names as they were;
                // UpdateLocStrings re-reads them so the German text appears.
                config.UpdateLocStrings();
                Assert.Equal("Willkommen", config.NavPageItems[0].LocalizedName);
                Assert.Equal("Fehlerbehebung", config.InstallationInfo.HelpLaunchItems[0].LocalizedName);
            }
        }

        [Fact]
        public void ValidationNamesAMissingOrChangedFile()
        {
            using (var folder = new InstallerFolder())
            {
                var logger = new Logger("test.log");
                var strings = new StringLookup("Strings.xml");
                string inf = Path.Combine(folder.Path, "Drivers", "ixvevo1000.inf");

                // Appending keeps the file present but changes its contents, and the message is
                // expected to name it by its relative path.
                File.AppendAllText(inf, "; changed\n");
                Assert.Contains("Drivers/ixvevo1000.inf", new InstallerConfig(logger, strings, "InstallerConfig.xml").ValidationErrorMessage);

                File.Delete(inf);
                // This config is opened by full path rather than the relative name above; after
                // deletion the message must name the file and say it is missing.
                string missing = new InstallerConfig(logger, strings, Path.Combine(folder.Path, "InstallerConfig.xml")).ValidationErrorMessage;
                Assert.Contains("Drivers/ixvevo1000.inf", missing);
                Assert.Contains("missing", missing);
            }
        }

        [Fact]
        public void ParsesOptions()
        {
            var options = new InstallOptions(new[] { "/Uninstall", "/hwfirstport=USB001", "NetworkLogger" });

            // A switch given without '=' yields an empty string, not null, and names compare
            // case-insensitively.
            Assert.Equal(string.Empty, options.GetOption("uninstall"));
            Assert.True(options.CheckOption("UNINSTALL"));
            Assert.Equal("USB001", options.GetOption("HWFirstPort"));
            // Names must match whole: HWFirst is only a prefix of a given switch and still yields
            // null. Without a leading slash, NetworkLogger is not taken as a switch.
            Assert.Null(options.GetOption("HWFirst"));
            Assert.False(options.CheckOption("NetworkLogger"));
        }

        [Fact]
        public void LooksUpStringsInTheLocaleThenEnUs()
        {
            using (new InstallerFolder())
            {
                var strings = new StringLookup("Strings.xml");
                // Locale names compare case-insensitively, so DE-de selects the German strings.
                strings.NewLocale = "DE-de";

                Assert.Equal("Willkommen", strings.GetString("strPageWelcome"));
                // A key with no German entry falls back to en-us, and a key absent from both
                // yields null.
                Assert.Equal("The installer files are damaged or incomplete.", strings.GetString("InvalidInstaller"));
                Assert.Null(strings.GetString("strNoSuchKey"));

                strings.NewLocale = "fr-fr";
                Assert.Equal("Welcome", strings.GetString("strPageWelcome"));
            }
        }

        [Fact]
        public void UserErrorsGiveTitleMessagesThenDetails()
        {
            using (new InstallerFolder())
            {
                var strings = new StringLookup("Strings.xml");
                strings.NewLocale = "en-us";
                var errors = new UserErrors(strings);
                Assert.False(errors.IsUserErrorPresent);

                // The detail may be a string key, which is resolved through the lookup, or plain
                // text, which passes through as written.
                errors.SetError(UserError.ERR_PDU_WARNING, "strErrorDetailClickCancelToCancel");
                errors.SetError(UserError.InvalidInstaller, "The file X is missing.");
                errors.SetError(UserError.ERR_NOT_INITIALIZED);

                Assert.True(errors.IsUserErrorPresent);
                Assert.Equal("The installation has a problem", errors.GetErrorTitle());
                // The expected order is every message in SetError order, then the details in the
                // same order; an error set without a detail adds only its message.
                Assert.Equal(new[]
                {
                    "A component could not be prepared for installation.",
                    "The installer files are damaged or incomplete.",
                    "The installer could not be initialized.",
                    "Click Cancel to leave the installer.",
                    "The file X is missing."
                }, errors.GetErrorStrings());

                errors.ClearErrors();
                Assert.False(errors.IsUserErrorPresent);
                Assert.Empty(errors.GetErrorStrings());
            }
        }
    }
}

/*
 * Drives the InstallManager returned by ClientMain.CreateInstallManager through each installer
 * step. Each outcome is checked by return status, properties, user error strings and the files the
 * steps leave behind. Config-driven actions log their arguments, minus the leading number, as one
 * line in actions.log, so Actions reads back which PDUs ran and in what order. Tests that chain
 * steps skip the lines that earlier steps wrote. Threaded steps are awaited through their
 * completion events, and variant cases change the folder's files with folder.Edit before Start
 * initializes the manager.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using IXVEVO.CommonTypes.CSI;
using IXVEVO.DeviceCommunication.CSI;
using Xunit;
using IM = IXVEVO.InstallManager.CSI;

namespace IXVEVO.InstallManager.Tests
{
    /// <summary>
    /// What the installer does, through the InstallManager as ClientMain wires it, on a fresh installer folder.
    /// </summary>
    public class InstallManagerTests
    {
        /// <summary>
        /// This is the model name the printer actions receive for {Model}; it appears in the logged
        /// install and remove-queue lines and in InstallData.xml.
        /// </summary>
        private const string Driver = "IXVEVO LaserJet 1000 PCL6";

        [Fact]
        public void StartHostsTheInstallManagerAsAWebServiceUntilOK()
        {
            using (var folder = new InstallerFolder())
            {
                // The wrapped manager is not yet initialized; the SOAP Initialize call below does
                // that.
                var service = new IM.IMService(IM.ClientMain.CreateInstallManager(folder.Path, new string[0]));
                int result = -1;
                // Start blocks until the service ends, so it runs on its own thread and its return
                // value is captured for the final check.
                var thread = new Thread(() => result = service.Start());
                thread.Start();

                // Soap retries until the service listens, so no separate wait for startup is
                // needed.
                Assert.Contains("<InitializeResult>ReturnPass</InitializeResult>", Soap("Initialize"));

                Form box = null;
                // The dialog may open after Initialize returns, so open forms are polled every 100
                // ms for up to about 10 seconds.
                for (int i = 0; i < 100 && box == null; i++, Thread.Sleep(100))
                {
                    box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "IMService is active!");
                }
                Assert.NotNull(box);
                // The form belongs to another thread, so it is closed through Invoke; closing it
                // lets Start return, and its result is expected to be 0.
                box.Invoke(new Action(box.Close));
                Assert.True(thread.Join(10000));
                Assert.Equal(0, result);
            }
        }

        [Fact]
        public void InitializeReadsTheConfiguration()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                // ToolboxRuntime is not offered as a feature even though Toolbox depends on it.
                Assert.Equal(new[] { "PrintDriver", "Toolbox" }, im.InstallFeaturesAvailable.Select(f => f.Name));
                Assert.Equal(new[] { "Toolbar", "ProductRegistration" }, im.PostInstallFeaturesAvailable.Select(f => f.Name));
                // Connection types keep config order, and having LAN as well as USB makes
                // HasOnlyUSBConnection false.
                Assert.Equal(new[] { DeviceConnectionType.USB, DeviceConnectionType.LAN }, im.ConnectionsSupported.ToArray());
                Assert.True(im.HasConnections);
                Assert.False(im.HasOnlyUSBConnection);
                Assert.Equal(new[] { "Welcome", "Connection" }, im.NavigationPages.Select(p => p.Name));
                // The network model names are joined with '|' into one filter string.
                Assert.Equal("IXVEVO LaserJet 1000|IXVEVO LaserJet 1000w", im.NetworkModelFilter);
            }
            using (var folder = new InstallerFolder())
            {
                // An engine with no PDUs of its type is dropped; the others initialize and the startup switches apply.
                folder.Edit("InstallerConfig.xml", "</PDUEngines>",
                            "<PDUEngineItem Name=\"ScannerEngine\" ClassName=\"InstallPDUEngine\" PDUTypeID=\"Scanner\" DateCode=\"20260801\" /></PDUEngines>");
                // The added ScannerEngine finds no Scanner PDUs and is dropped, so the features
                // are unchanged and Initialize still passes.
                IM.InstallManager im = Start(folder, "/HWFirst=true");
                Assert.Equal(new[] { "PrintDriver", "Toolbox" }, im.InstallFeaturesAvailable.Select(f => f.Name));
                Assert.True(im.IsHWFirst);
            }
            using (var folder = new InstallerFolder())
            {
                // With a class name the manager does not know, Initialize is expected to fail and
                // leave exactly the not-initialized message.
                folder.Edit("InstallerConfig.xml", "ClassName=\"InstallPDUEngine\"", "ClassName=\"UnknownEngine\"");
                IM.InstallManager im = IM.ClientMain.CreateInstallManager(folder.Path, new string[0]);
                Assert.Equal(ReturnStatusType.ReturnFailure, im.Initialize());
                Assert.Equal(new[] { "The installer could not be initialized." }, im.GetUserErrors());
            }
        }

        [Fact]
        public void SystemChecksClassifyTheSystem()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                Assert.Equal(ReturnStatusType.ReturnPass, im.RunSystemChecks(false));
                // Called with false, the result is the return value; with true, the test waits for
                // SystemChecksComplete instead.
                Assert.Equal(new[] { SystemCheckClassificationType.Supported }, im.SystemChecks.ToArray());
                Assert.Equal(ReturnStatusType.ReturnPass, Await(h => im.SystemChecksComplete += h, () => im.RunSystemChecks(true)).Status);
            }
            using (var folder = new InstallerFolder())
            {
                // This machine matches AnyUnix, the supported condition; listing it as a block
                // condition turns the classification to Blocked and the checks to failure.
                folder.Edit("InstallerConfig.xml", "<BlockCondition Name=\"Windows9x\" />", "<BlockCondition Name=\"AnyUnix\" />");
                IM.InstallManager im = Start(folder);
                Assert.Equal(ReturnStatusType.ReturnFailure, im.RunSystemChecks(false));
                Assert.Contains(SystemCheckClassificationType.Blocked, im.SystemChecks);
            }
            using (var folder = new InstallerFolder())
            {
                // A changed INF fails the checks through file validation, which is reported as the
                // damaged-installer message.
                folder.Edit("Drivers/ixvevo1000.inf", "[Version]", "[Version] ; changed");
                IM.InstallManager im = Start(folder);
                Assert.Equal(ReturnStatusType.ReturnFailure, im.RunSystemChecks(false));
                Assert.Contains("The installer files are damaged or incomplete.", im.GetUserErrors());
            }
            using (var folder = new InstallerFolder())
            {
                // A matching minimum-only condition still passes but forces a minimum install,
                // which narrows the offer to the critical PrintDriver.
                folder.Edit("InstallerConfig.xml", "</SystemCheckConditions>", "<MinimumOnlyCondition Name=\"AnyUnix\" /></SystemCheckConditions>");
                IM.InstallManager im = Start(folder);
                Assert.Equal(ReturnStatusType.ReturnPass, im.RunSystemChecks(false));
                Assert.True(im.IsForcedMinimumInstall);
                Assert.Equal(new[] { "PrintDriver" }, im.InstallFeaturesAvailable.Select(f => f.Name));
            }
            using (var folder = new InstallerFolder())
            {
                folder.Edit("InstallerConfig.xml", "</SystemCheckConditions>", "<MinimumOnlyCondition Name=\"AnyUnix\" /></SystemCheckConditions>");
                // PrintDriver is now unselected by default; the forced minimum install still
                // offers it but does not select it.
                folder.Edit("InstallerConfig.xml", "IsCritical=\"true\" IsCustomerVisibleAtInstall=\"true\" IsSelected=\"true\"",
                            "IsCritical=\"true\" IsCustomerVisibleAtInstall=\"true\" IsSelected=\"false\"");
                IM.InstallManager im = Start(folder);
                im.RunSystemChecks(false);
                Assert.Equal(new[] { "PrintDriver" }, im.InstallFeaturesAvailable.Select(f => f.Name));
                Assert.Empty(im.InstallFeaturesSelected);
            }
        }

        [Fact]
        public void SelectedFeaturesAndTheirDependenciesAreInstalled()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                // With no connection chosen, the port placeholder contributes nothing and the
                // connection is logged as None.
                im.InstallFeaturesSelected = im.InstallFeaturesAvailable.Where(f => f.Name == "PrintDriver").ToList();
                Assert.Equal(ReturnStatusType.ReturnPass, im.Install(false, null));
                Assert.Equal(new[] { "install PrintDriver " + Driver + " None" }, Actions(folder));

                im.InstallFeaturesSelected = im.InstallFeaturesAvailable.ToList();
                Assert.Equal(ReturnStatusType.ReturnPass, im.Install(false, null));
                // The log now holds four lines: PrintDriver from the first run, PrintDriver again,
                // then ToolboxRuntime and Toolbox. Skip(2) therefore leaves the dependency ahead
                // of the feature that needs it.
                Assert.Equal(new[] { "install ToolboxRuntime", "install Toolbox" }, Actions(folder).Skip(2));

                // IsMinimumInstall limits the run to PrintDriver even with every feature selected,
                // so Skip(4) leaves only the fifth line.
                im.IsMinimumInstall = true;
                im.InstallFeaturesSelected = im.InstallFeaturesAvailable.ToList();
                Assert.Equal(ReturnStatusType.ReturnPass, im.Install(false, null));
                Assert.Equal(new[] { "install PrintDriver " + Driver + " None" }, Actions(folder).Skip(4));
            }
        }

        [Fact]
        public void PrepareToInstallReportsEachPDUAndFailsOnAMissingDriver()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                var steps = new System.Collections.Generic.List<string>();
                // Status events may arrive on the worker thread, so the list is locked. Only OK
                // PrepareToInstall events are kept, and their Text names the PDU.
                im.StatusEvent += (s, e) =>
                {
                    var data = (StatusEventData)e;
                    if (data.EventType == StatusEventType.PrepareToInstall && data.CurrentStatus == ReturnStatusType.OK)
                    {
                        lock (steps) { steps.Add(data.Text); }
                    }
                };
                Assert.Equal(ReturnStatusType.ReturnPass, Await(h => im.PrepareToInstallComplete += h, () => im.PrepareToInstall(true)).Status);
                // Every PDU, including the post-install ones, is prepared once, with
                // ToolboxRuntime ahead of Toolbox.
                Assert.Equal(new[] { "PrintDriver", "ToolboxRuntime", "Toolbox", "Toolbar", "ProductRegistration" }, steps);
                Assert.Equal(100, im.PrepareToInstallPercentComplete);
            }
            using (var folder = new InstallerFolder())
            {
                File.Delete(Path.Combine(folder.Path, "Drivers", "ixvevo1000.inf"));
                IM.InstallManager im = Start(folder);
                // Without the driver INF, preparing fails and reports the PDU warning with the
                // click-Cancel detail, message first and then detail.
                Assert.Equal(ReturnStatusType.ReturnFailure, im.PrepareToInstall(false));
                Assert.Equal(new[] { "A component could not be prepared for installation.", "Click Cancel to leave the installer." }, im.GetUserErrors());
            }
        }

        [Fact]
        public void UsbPrinterConnectsAndItsEndPointsAreRemoved()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                bool started = false;
                im.PnPConnectStart += (s, e) => started = true;
                CompletionEventData complete = null;
                im.PnPConnectComplete += (s, e) => complete = (CompletionEventData)e;
                CompletionEventData disconnect = null;
                im.PnPDisconnect += (s, e) => disconnect = (CompletionEventData)e;

                // Both the start and complete handlers have already run by the time
                // ListenForPnPEvents returns.
                Assert.Equal(ReturnStatusType.ReturnPass, im.ListenForPnPEvents());
                Assert.True(started);
                Assert.Equal(ReturnStatusType.ReturnPass, complete.Status);
                Assert.True(im.IsPnPComplete);
                Assert.True(im.IsSupportedDeviceConnectedOnUSB());
                // A connected USB device selects USB as the connection and sets IsReLaunch.
                Assert.Equal(DeviceConnectionType.USB, im.ConnectionSelection);
                Assert.True(im.IsReLaunch);

                Assert.Equal(ReturnStatusType.ReturnPass, im.RemoveAllUSBEndPoints());
                Assert.NotNull(disconnect);
            }
        }

        [Fact]
        public void NetworkDiscoveryFindsTheProductsPrintersAndBuildsThePrintPath()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                // Broadcast discovery is awaited through its completion event and is expected to
                // find three printers.
                CompletionEventData done = Await(h => im.NetworkDeviceDiscoveryComplete += h,
                                                 () => im.StartNetworkDeviceDiscovery("", "", DeviceDiscoveryType.Broadcast));
                Assert.Equal(ReturnStatusType.ReturnPass, done.Status);
                Assert.Equal(new[] { "192.0.2.10", "192.0.2.11", "192.0.2.12" }, im.GetDiscoveredNetworkDevices().Select(d => d.IPv4Address));

                // A direct discovery with the second argument set replaces the earlier results
                // with the single matching printer.
                Await(h => im.NetworkDeviceDiscoveryComplete += h, () => im.StartNetworkDeviceDiscovery("", "NPI000011", DeviceDiscoveryType.Direct));
                Installer_NetworkPrinter printer = im.GetDiscoveredNetworkDevices().Single();
                Assert.Equal("192.0.2.11", printer.IPv4Address);

                Assert.True(im.IsValidIPAddress("192.0.2.11"));
                // An octet above 255 is rejected, and a MAC address with only five groups is
                // rejected as well.
                Assert.False(im.IsValidIPAddress("192.0.2.300"));
                Assert.True(im.IsValidMACAddress("00-00-5E-00-53-11"));
                Assert.False(im.IsValidMACAddress("00-00-5E-00-53"));
                Assert.Equal(ReturnStatusType.ReturnPass, im.BuildNetworkPrintPath(printer));
                // The port name is the printer's IPv4 address with an IP_ prefix.
                Assert.Equal("IP_192.0.2.11", im.CurrentNetworkPrinterPort.PortName);
                Assert.Equal(ReturnStatusType.ReturnFailure, im.BuildNetworkPrintPath(new Installer_NetworkPrinter { IPv4Address = "192.0.2.300" }));
            }
        }

        [Fact]
        public void InstallRunsCriticalThenOptionalPDUsAndStoresWhatWasInstalled()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                // Listening first makes USB the connection, so PrintDriver and Toolbox both
                // receive the USB port.
                im.ListenForPnPEvents();
                Assert.Equal(ReturnStatusType.ReturnPass, im.Install(false, null));
                Assert.Equal(new[] { "install PrintDriver USB001 " + Driver + " USB", "install ToolboxRuntime", "install Toolbox USB001" }, Actions(folder));
                Assert.True(im.IsInstallComplete);
                // Install records the driver name in InstallData.xml as the printer's friendly
                // name.
                Assert.Contains("PrinterFriendlyName=\"" + Driver + "\"", folder.Read("InstallData.xml"));
                Assert.False(im.IsRebootNeeded);
            }
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                im.ConnectionSelection = DeviceConnectionType.LAN;
                var printer = new Installer_NetworkPrinter { IPv4Address = "192.0.2.10" };
                // For LAN, the printer passed to Install supplies the port, and Install also fills
                // in the printer's domain name.
                Assert.Equal(ReturnStatusType.ReturnPass, Await(h => im.InstallComplete += h, () => im.Install(true, printer)).Status);
                Assert.Equal("install PrintDriver IP_192.0.2.10 " + Driver + " LAN", Actions(folder)[0]);
                Assert.Equal("office.example", printer.DomainName);
                // The optional PDUs still run, so three lines are logged, as over USB.
                Assert.Equal(3, Actions(folder).Length);
            }
            using (var folder = new InstallerFolder())
            {
                // Changing the leading argument from 0 to 1 is expected to make the PrintDriver
                // action fail. Because the PDU is critical, the install stops after that one
                // logged line, with no relaunch.
                folder.Edit("InstallerConfig.xml", "\"0 install PrintDriver", "\"1 install PrintDriver");
                IM.InstallManager im = Start(folder);
                Assert.Equal(ReturnStatusType.ReturnFailure, im.Install(false, null));
                Assert.Single(Actions(folder));
                Assert.Contains("A required component could not be installed.", im.GetUserErrors());
                Assert.False(im.IsReLaunch);
            }
        }

        [Fact]
        public void PostInstallRunsTheSelectedFeaturesOfWhatWasInstalled()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                // PrepareToInstall logs nothing and Install writes three lines, so Skip(3) leaves
                // only the post-install ones.
                im.PrepareToInstall(false);
                im.Install(false, null);
                Assert.Equal(ReturnStatusType.ReturnPass, im.PostInstall(false));
                Assert.Equal(new[] { "postinstall Toolbar", "postinstall ProductRegistration NotSet" }, Actions(folder).Skip(3));
                Assert.True(im.IsPostInstallComplete);

                // On a wireless reconfiguration only ProductRegistration runs again; Skip(5) drops
                // the three install lines and the two earlier post-install lines.
                im.IsWirelessReConfig = true;
                im.PostInstall(false);
                Assert.Equal(new[] { "postinstall ProductRegistration NotSet" }, Actions(folder).Skip(5));
            }
            using (var folder = new InstallerFolder())
            {
                // ProductRegistration now depends on Toolbox, so with only PrintDriver installed
                // it drops out of the post-install offer.
                folder.Edit("InstallerConfig.xml", "<DependentUponPDU Name=\"PrintDriver\" />", "<DependentUponPDU Name=\"Toolbox\" />");
                IM.InstallManager im = Start(folder);
                im.InstallFeaturesSelected = im.InstallFeaturesAvailable.Where(f => f.Name == "PrintDriver").ToList();
                im.Install(false, null);
                Assert.DoesNotContain("ProductRegistration", im.PostInstallFeaturesAvailable.Select(f => f.Name));
            }
        }

        [Fact]
        public void CleanupRunsTheCleanupActions()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                // Only PrintDriver has a cleanup action, so one line is logged, and progress ends
                // at 100.
                Assert.Equal(ReturnStatusType.ReturnPass, Await(h => im.CleanupComplete += h, () => im.Cleanup(false)).Status);
                Assert.Equal(new[] { "cleanup PrintDriver" }, Actions(folder));
                Assert.Equal(100, im.CleanupPercentComplete);
            }
            using (var folder = new InstallerFolder())
            {
                // No engine has PDUs of its type: nothing to clean up.
                folder.Edit("InstallerConfig.xml", "PDUTypeID=\"Printer\" DateCode", "PDUTypeID=\"Scanner\" DateCode");
                IM.InstallManager im = Start(folder);
                // With no engine owning a PDU, Cleanup still passes and reports 100 percent.
                Assert.Equal(ReturnStatusType.ReturnPass, im.Cleanup(false));
                Assert.Equal(100, im.CleanupPercentComplete);
            }
        }

        [Fact]
        public void UninstallRemovesThePDUsAndPrintQueues()
        {
            using (var folder = new InstallerFolder())
            {
                // /Uninstall sets IsUninstall only; a forced uninstall needs its own switch, which
                // is checked at the end.
                IM.InstallManager im = Start(folder, "/Uninstall");
                Assert.True(im.IsUninstall);
                Assert.False(im.IsForcedUninstall);
                // Install writes three lines first, and these are skipped below.
                im.Install(false, null);

                Assert.Equal(ReturnStatusType.ReturnPass, im.UninstallPrintQueues());
                // The driver package was never staged, so removing it fails; the actions run all the same.
                Assert.Equal(ReturnStatusType.ReturnFailure, im.Uninstall(false));
                // The remove-queue action gets the model with no port, and all three uninstall
                // actions run after it.
                Assert.Equal(new[] { "removequeue " + Driver, "uninstall PrintDriver", "uninstall ToolboxRuntime", "uninstall Toolbox" }, Actions(folder).Skip(3));
                Assert.False(im.IsReLaunch);
                Assert.True(im.IsUninstallComplete);
                Assert.True(IM.ClientMain.CreateInstallManager(folder.Path, new[] { "/forceduninstall" }).IsForcedUninstall);
            }
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder, "/Uninstall");
                // The threaded uninstall reports the same failure through UninstallComplete.
                Assert.Equal(ReturnStatusType.ReturnFailure, Await(h => im.UninstallComplete += h, () => im.Uninstall(true)).Status);
            }
        }

        [Fact]
        public void WirelessSetupAssociatesThePrinterWithAnAccessPoint()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                Assert.True(im.DoesDeviceHaveWireless);
                Assert.Equal(ReturnStatusType.ReturnPass, im.TurnOnRadio());
                Assert.Equal(3, im.GetDiscoveredWifiNetworks().Count);
                WiFiNetworkArchitecture office = im.GetWifiNetworksWithSSID("StandInOffice").Single();

                // Without a passphrase, association fails and the device stays unassociated.
                Assert.Equal(ReturnStatusType.ReturnFailure, im.AssociateWithANetwork(office));
                Assert.False(im.IsDeviceAssociatedWithWifiNetwork);
                office.Passphrase = "secret phrase";
                Assert.Equal(ReturnStatusType.ReturnPass, im.AssociateWithANetwork(office));
                // SetCurrentWiFiNetwork makes the associated network the current one.
                im.SetCurrentWiFiNetwork();
                Assert.Equal("StandInOffice", im.CurrentWiFiNetwork.SSID);
                Assert.True(im.IsDeviceAssociatedWithWifiNetwork);
                Assert.Equal("Wrong passphrase", im.GetVSACodes().Single(c => c.Code == "21").Description);
            }
        }

        [Fact]
        public void UserErrorsAreShownUntilCleared()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                Assert.False(im.IsUserErrorPresent);
                // A single error with no detail gives exactly one line.
                im.SetUserError(UserError.ThreadTimeout);
                Assert.True(im.IsUserErrorPresent);
                Assert.Equal("The installation has a problem", im.GetUserErrorTitle());
                Assert.Equal(new[] { "The installation took too long and was stopped." }, im.GetUserErrors());
                im.ClearUserErrors();
                Assert.False(im.IsUserErrorPresent);
                Assert.Empty(im.GetUserErrors());
            }
        }

        [Fact]
        public void LocaleSwitchRenamesFeaturesAndPages()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                // Setting CurrentLocale renames features and pages at once, with no refresh call;
                // a name with no German entry stays in English.
                im.CurrentLocale = "de-DE";
                Assert.Equal(new[] { "Druckertreiber", "Drucker-Toolbox" }, im.InstallFeaturesAvailable.Select(f => f.LocalizedName));
                Assert.Equal("Product registration", im.PostInstallFeaturesAvailable[1].LocalizedName);
                Assert.Equal("Willkommen", im.NavigationPages[0].LocalizedName);
                Assert.Equal("Bei der Installation ist ein Problem aufgetreten", im.GetUserErrorTitle());
            }
        }

        [Fact]
        public void SmartInstallDeviceIsSwitchedOutOfSmartInstallMode()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                Assert.True(im.IsSmartInstallSupported);
                // Only the call with true is expected to change its answer once the device has
                // been switched.
                Assert.True(im.IsSmartInstallDeviceConnected(false));
                Assert.True(im.SwitchConnectedSmartInstallDevice());
                Assert.True(im.IsSmartInstallDeviceConnected(false));
                Assert.False(im.IsSmartInstallDeviceConnected(true));
            }
        }

        [Fact]
        public void CancelAndTheWatchdogStopAThreadedInstall()
        {
            using (var folder = new InstallerFolder())
            {
                // The PrintDriver action becomes a five-second sleep, so the threaded install is
                // still running when Cancel is called one second later.
                folder.Edit("InstallerConfig.xml", "FileName=\"Actions/record.sh\" Arguments=\"0 install PrintDriver {Port} {Model} {Connection}\"",
                            "FileName=\"/bin/sleep\" Arguments=\"5\"");
                IM.InstallManager im = Start(folder);
                CompletionEventData cancelled = Await(h => im.InstallComplete += h, () =>
                {
                    im.Install(true, null);
                    Thread.Sleep(1000);
                    Assert.Equal(ReturnStatusType.ReturnPass, im.Cancel());
                });
                Assert.Equal(ReturnStatusType.CommandCancel, cancelled.Status);
            }
            using (var folder = new InstallerFolder())
            {
                // The placeholders are removed first so the next edit can match the whole FileName
                // and Arguments pair. A one-second watchdog then stops the five-second sleep.
                folder.Edit("InstallerConfig.xml", "Arguments=\"0 install PrintDriver {Port} {Model} {Connection}\"", "Arguments=\"0 install PrintDriver\"");
                folder.Edit("InstallerConfig.xml", "FileName=\"Actions/record.sh\" Arguments=\"0 install PrintDriver\"", "FileName=\"/bin/sleep\" Arguments=\"5\"");
                folder.Edit("InstallerConfig.xml", "InstallThreadTimeoutSeconds=\"900\"", "InstallThreadTimeoutSeconds=\"1\"");
                IM.InstallManager im = Start(folder);
                Assert.Equal(ReturnStatusType.ReturnFailure, Await(h => im.InstallComplete += h, () => im.Install(true, null)).Status);
                Assert.Equal(new[] { "The installation took too long and was stopped.", "Restart the computer, then run the installer again." }, im.GetUserErrors());
            }
        }

        [Fact]
        public void RebootRequestPassesTheDelayToShutDown()
        {
            using (var folder = new InstallerFolder())
            {
                IM.InstallManager im = Start(folder);
                // The delay reaches the logged shutdown arguments as /t 30; the log may be written
                // after RebootNow returns, so it is polled for up to about 5 seconds.
                Assert.Equal(ReturnStatusType.ReturnPass, im.RebootNow(30));
                for (int i = 0; i < 50 && folder.Read("ShutDown.log") == string.Empty; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal("/r /d p:4:2 /t 30\n", folder.Read("ShutDown.log"));
            }
        }

        [Fact]
        public void HelpItemsAreFoundByName()
        {
            using (var folder = new InstallerFolder())
            {
                // Help lookup needs no Initialize; names match case-insensitively, and an absent
                // name gives null.
                IM.InstallManager im = IM.ClientMain.CreateInstallManager(folder.Path, new string[0]);
                Assert.Equal("Help/troubleshooting.html", im.GetHelpItem("TROUBLESHOOTING").Target);
                Assert.Null(im.GetHelpItem("Registration"));
            }
        }

        [Fact]
        public void DriverPackagesAreStagedAndRemovedThroughTheServiceMarshaller()
        {
            using (var folder = new InstallerFolder())
            {
                // PreInstall in ServiceMarshaller stores the INF by file name in a DriverStore
                // folder under its working directory.
                string stored = Path.Combine(folder.Path, "DriverStore", "ixvevo1000.inf");
                IM.InstallManager im = Start(folder);
                Assert.Equal(ReturnStatusType.ReturnPass, im.PrepareToInstall(false));
                Assert.True(File.Exists(stored));
                // ServiceMarshaller ends on ShutdownService or once its parent process is gone,
                // and it is expected to be gone after each step.
                Assert.True(InstallerFolder.WaitForHelperToEnd());

                // Unlike the uninstall test, the package was staged here, so removal passes and
                // deletes the stored copy.
                Assert.Equal(ReturnStatusType.ReturnPass, im.Uninstall(false));
                Assert.False(File.Exists(stored));
                Assert.True(InstallerFolder.WaitForHelperToEnd());
            }
        }

        private static IM.InstallManager Start(InstallerFolder folder, params string[] args)
        {
            IM.InstallManager im = IM.ClientMain.CreateInstallManager(folder.Path, args);
            // Every test using Start needs Initialize to pass before it checks anything.
            Assert.Equal(ReturnStatusType.ReturnPass, im.Initialize());
            return im;
        }

        private static string[] Actions(InstallerFolder folder)
        {
            // Empty entries are dropped so the trailing newline adds no element.
            return folder.Read("actions.log").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Subscribe to a completion event, start the step and wait for the event.
        /// </summary>
        private static CompletionEventData Await(Action<EventHandler> subscribe, Action start)
        {
            CompletionEventData data = null;
            var done = new ManualResetEvent(false);
            // The handler is attached before start because a step may raise its event before
            // returning; data is assigned before the signal, so it is ready after WaitOne.
            subscribe((s, e) =>
            {
                data = (CompletionEventData)e;
                done.Set();
            });
            start();
            Assert.True(done.WaitOne(30000), "the completion event was not raised");
            return data;
        }

        /// <summary>
        /// Call an operation of the IMService over HTTP, as soon as the service listens.
        /// </summary>
        private static string Soap(string operation)
        {
            // A failed request is retried 50 times, 200 ms apart, while the service starts; on the
            // 51st failure the filter is false and the WebException escapes.
            for (int attempt = 0; ; attempt++)
            {
                using (var client = new WebClient())
                {
                    client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                    client.Headers["SOAPAction"] = "\"http://tempuri.org/InstallManager/" + operation + "\"";
                    try
                    {
                        return client.UploadString("http://localhost:8080/IMService",
                            "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + operation +
                            " xmlns=\"http://tempuri.org/\"/></s:Body></s:Envelope>");
                    }
                    catch (WebException) when (attempt < 50)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
        }
    }
}

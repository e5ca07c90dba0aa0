/*
 * Builds the install manager's whole object graph from files in the installer's own folder, then
 * hosts it as a web service. Main hands the folder and command-line arguments to
 * CreateInstallManager. CreateInstallManager constructs one logger, string table, configuration
 * and DIFx client, and passes those same instances to every object that needs them. The finished
 * InstallManager goes to IMService, whose Start blocks until the user closes its dialog.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceProcess;
using IXVEVO.CommonTools.CSI;
using IXVEVO.ConnectManager.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.InstallTools.CSI;
using IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallManager.CSI
{
  class ClientMain
  {

  public ClientMain()
    {

    }

    /// <summary>
    /// Start the installer from its folder and host its InstallManager as a web service until OK is pressed.
    /// </summary>
    static int Main(string[] args)
    {
      // BaseDirectory is the folder the executable was loaded from, so the log and XML files are
      // read and written next to the program, whatever the current working directory is.
      InstallManager installManager = CreateInstallManager(AppDomain.CurrentDomain.BaseDirectory, args);
      // Start returns only after the hosting dialog is dismissed, and its value becomes the
      // process exit code.
      return new IMService(installManager).Start();
    }

    /// <summary>
    /// Create the InstallManager and every object it works through, wired as the program runs.
    /// </summary>
    internal static InstallManager CreateInstallManager(string installerFolder, string[] args)
    {
      // The logger is built first because every later object takes it; in the same way,
      // stringLookup must exist before installerConfig and userErrors.
      ILogger logger = new Logger(Path.Combine(installerFolder, "InstallManager.log"));
      IInstallOptions installOptions = new InstallOptions(args);
      IStringLookup stringLookup = new StringLookup(Path.Combine(installerFolder, "Strings.xml"));
      IInstallerConfig installerConfig = new InstallerConfig(logger, stringLookup, Path.Combine(installerFolder, "InstallerConfig.xml"));
      IUserErrors userErrors = new UserErrors(stringLookup);
      // One DIFx client instance is shared: the engine factory below captures it and
      // InstallManager receives it too, so both drive the same marshaller process and pipe.
      IDIFxServiceClient difxServiceClient = new DIFxServiceClient(logger, new ServiceMarshallerProcessManager(logger));

      var diContainer = new DIContainer();
      // A delegate is registered rather than an instance, so an InstallPDUEngine is created only
      // when the delegate runs, and each run creates a new one using the objects captured above.
      diContainer.Register<IPDUEngine>("InstallPDUEngine", () => new InstallPDUEngine(logger, installerConfig, difxServiceClient));
      IPDUManager pduManager = new PDUManager(logger, installerConfig, userErrors,
                                              new PDUEngineProvider(logger, diContainer, installerConfig), stringLookup);

      // The same devices file path is given to ConnectionManager, DeviceSwitchMarshaller and
      // ServiceManipulator.
      string devicesFile = Path.Combine(installerFolder, "StandInDevices.xml");
      return new InstallManager(logger,
                                installerConfig,
                                new CreateInstallerEvent(logger, installerConfig),
                                pduManager,
                                new ConnectionManager(logger, installerConfig, devicesFile),
                                new DiskSpace(logger),
                                userErrors,
                                new SystemChecksManager(logger),
                                difxServiceClient,
                                stringLookup,
                                new ConnectionState(logger, Path.Combine(installerFolder, "ConnectionState.txt")),
                                installOptions,
                                new InstallData(logger, Path.Combine(installerFolder, "InstallData.xml")),
                                new DeviceSwitchMarshaller(logger, devicesFile),
                                new ServiceManipulator(logger, devicesFile),
                                new FileManipulator(logger));
    }
  }
}

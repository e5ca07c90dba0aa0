using System.Security.Principal;
using System.ServiceModel;
using System.ServiceProcess;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallConfig.CSI;

namespace IXVEVO.InstallManager.CSI
{
  class ClientMain
  {

  public ClientMain()
    {

    }

    static int Main(string[] args)
    {
      return 0;
    }

  }
}

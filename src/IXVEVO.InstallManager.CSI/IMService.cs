/*
 * Hosts one existing InstallManager instance as a SOAP web service over HTTP on the local machine,
 * with its metadata published, for as long as a message box stays open.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Windows.Forms;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallManager.CSI
{
  public class IMService : IUserInterface
  {
    readonly InstallManager m_installManager;

    public IMService(InstallManager im)
    {
      m_installManager = im;
    }

    /// <summary>
    /// Blocks the calling thread: the host serves requests only while the dialog is shown, then it
    /// is closed and 0 is returned.
    /// </summary>
    public int Start()
    {
      // create the ServiceHost
      ServiceHost host = new ServiceHost(
        m_installManager,
        new Uri[] { new Uri("http://localhost:8080/") });

      // HttpGetEnabled lets clients fetch the service description with an HTTP GET on the base
      // address; the MEX endpoint below offers the same metadata through WS-MetadataExchange.
      ServiceMetadataBehavior metadataBehavior = new ServiceMetadataBehavior();
      metadataBehavior.HttpGetEnabled = true;
      host.Description.Behaviors.Add(metadataBehavior);

      // The InstallManager class itself serves as the contract type, exposed at the relative
      // address IMService.
      host.AddServiceEndpoint(typeof(InstallManager), new BasicHttpBinding(), "IMService");

      host.AddServiceEndpoint(typeof(IMetadataExchange),
                              new BasicHttpBinding(),
                              "MEX");
      host.Open();
      MessageBox.Show("Click OK to terminate.", "IMService is active!", MessageBoxButtons.OK,
                                 MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
      host.Close();
      return (0);
    }

    public string Name
    {
      get
      {
        // IMService does not override ToString, so this returns the class's full type name.
        return (this.ToString());
      }
    }
  }
}

using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace WindowsServiceHost
{
    /// <summary>
    /// Registers the service with Windows (installutil), under the name the online program looks for.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = "syvoZo Probe Monitoring Service", StartType = ServiceStartMode.Automatic });
        }
    }
}

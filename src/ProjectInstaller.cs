using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace PelvaRix
{
    /// <summary>
    /// The installer that ManagedInstallerClass.InstallHelper finds in this assembly: it installs the
    /// update service UpdatePelvaRix, whose program starts it with /service.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller
            {
                ServiceName = "UpdateinterfacePelvaRix",
                StartType = ServiceStartMode.Automatic,
            });
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            // The service's command line: Main takes the service branch only with /service.
            Context.Parameters["assemblypath"] = "\"" + Context.Parameters["assemblypath"] + "\" /service";
            base.OnBeforeInstall(savedState);
        }
    }
}

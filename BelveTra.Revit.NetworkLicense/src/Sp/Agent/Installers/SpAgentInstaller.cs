/*
 * Hooks into installer runs so that, after the standard install steps, shared license storage is
 * initialized.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Runtime.InteropServices;

namespace Sp.Agent.Installers
{
    /// <summary>
    /// RunInstaller(true) lets installer tools discover and run this class.
    /// </summary>
    [RunInstaller(true)]
    [ComVisible(false)]
    public class SpAgentInstaller : Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            SpAgent.Configuration.InitializeSharedLicenseStorage();
        }
    }
}

/*
 * Installer that install tools invoke, configured by its designer-generated component setup.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace SpyManager
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}

using System.IO;
using Microsoft.Win32;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// Lets the user pick a demo recording from the "Demo" folder of the installation named in
    /// the registry (local machine, 32-bit view, value "Installation Path").
    /// </summary>
    public class DemoLocatorWrapper
    {
        private readonly string registryKey;

        public DemoLocatorWrapper(string registryKey)
        {
            this.registryKey = registryKey;
        }

        /// <summary>
        /// The chosen file, or null when there is no demo folder or the user cancels.
        /// </summary>
        public string GetFileToOpen()
        {
            string demoFolder = null;
            using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey installation = localMachineKey.OpenSubKey(registryKey))
            {
                string installationPath = installation == null ? null : installation.GetValue("Installation Path") as string;
                if (installationPath != null)
                    demoFolder = Path.Combine(installationPath, "Demo");
            }
            if (demoFolder == null || !Directory.Exists(demoFolder))
                return null;

            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Open a demo recording",
                InitialDirectory = demoFolder,
                DefaultExt = ".is",
                Filter = "Recordings (*.is)|*.is"
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}

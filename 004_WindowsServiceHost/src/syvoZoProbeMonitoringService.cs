using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceModel;
using System.ServiceProcess;

namespace WindowsServiceHost
{
    /// <summary>
    /// Windows service for the device management middleware.
    /// </summary>
    public class syvoZoProbeMonitoringService : ServiceBase
    {
        /// <summary>
        /// Service host for the device management library.
        /// </summary>
        ServiceHost host;

        private IContainer components = null;

        /// <summary>
        /// Constructor for the device management service.
        /// </summary>
        public syvoZoProbeMonitoringService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event handler for starting the device management service.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // A failure to open the host is passed on, so the service does not report as started
            // when no endpoint is listening.
            // Closing a leftover host is wrapped separately so that a failure to close it does
            // not prevent a new host from being created and opened.
            try
            {
                if (host != null)
                {
                    host.Close();
                    host = null;
                }
            }
            catch
            {
            }
            // The host is rebuilt rather than reopened because a closed ServiceHost cannot be
            // opened again; a fresh instance takes its endpoints from the application
            // configuration for DevicesManager.
            this.host = new ServiceHost(typeof(DeviceManagmentLibrary.Classes.DevicesManager));
            this.host.Open();
        }

        /// <summary>
        /// Event handler for continuing the device management service.
        /// </summary>
        protected override void OnContinue()
        {
            try
            {
                try
                {
                    if (host != null)
                    {
                        host.Close();
                        host = null;
                    }
                }
                catch
                {
                }
                // Continue repeats the start steps because pausing discards the host, so resuming
                // needs a new instance.
                this.host = new ServiceHost(typeof(DeviceManagmentLibrary.Classes.DevicesManager));
                this.host.Open();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Event handler for pausing the device management service.
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                if (host != null)
                {
                    // Close waits for in-flight calls to finish; setting the field to null
                    // afterwards lets a later start or continue build a new host.
                    host.Close();
                    host = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Event handler for stopping the device management service.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                if (host != null)
                {
                    host.Close();
                    host = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "syvoZo Probe Monitoring Service";
        }
    }
}

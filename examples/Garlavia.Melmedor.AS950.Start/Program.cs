using System;
using System.Windows;
using Garlavia.Melmedor.Infrastructure.Hosting;
using Modbus.Garlavia.AS950.Simulation;

namespace Garlavia.Melmedor.AS950.Start
{
    /// <summary>
    /// A short host: composes the module with the host stand-in, initializes it, plugs a
    /// simulated AS950 in at COM3 and shows the module's views.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // The Application comes first: the module reads a pack:// image while initializing.
            var app = new Application();
            using (var bootstrapper = new HostBootstrapper(typeof(AS950Module).Assembly))
            {
                bootstrapper.InitializeModules();
                SimulatedAS950.Plug("COM3");
                app.Run(new MainWindow(bootstrapper.ServiceLocator));
            }
        }
    }
}

/*
 * Registers the AS950 instrument driver with the application when the Prism module loads. It
 * migrates user settings when flagged, builds a DriverInformation record naming the driver's
 * views, file filter and image, and hands it to the shared IAvailableDrivers service. Dependencies
 * come from the global ServiceLocator, which must be configured before Initialize runs.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Garlavia.Melmedor.AS950.Properties;
using Garlavia.Melmedor.Infrastructure;
using Garlavia.Melmedor.Infrastructure.Services.DriverInfo;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using CommonServiceLocator;
using System.ComponentModel.Composition;

namespace Garlavia.Melmedor.AS950
{
	/// <summary>
	/// The Shared creation policy makes MEF supply a single instance of this module.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared), ModuleExport(typeof(AS950Module))]
	public class AS950Module : IModule
	{
		private ILoggerFacade _logger;
        public void Initialize()
		{
            _logger = ServiceLocator.Current.GetInstance<ILoggerFacade>();
            // Upgrade copies settings saved under an earlier assembly build; clearing the flag and
            // saving stops this from repeating on later starts.
            if (Settings.Default.NeedsUpgrade)
            {
                 Settings.Default.Upgrade();
                Settings.Default.NeedsUpgrade = false;
                Settings.Default.Save();
            }

            // The pack URI loads the image from the Infrastructure assembly's resources, not from
            // this assembly.
            var instrumentImage = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Garlavia.Melmedor.Infrastructure;component/Resources/AS950Image.png"))};
            // DriverName uses the assembly's full name, which includes its version and culture,
            // not just its short name.
            var AS950DriverInformation = new DriverInformation{DriverName = typeof(AS950Module).Assembly.FullName,
                DefaultView = "MainView_Data",
                ProgramEditorViewName = "AS950_ProgramEditorView",
                ConnectDialogViewName = "Connect_AS950_Dialog_View",
                InstrumentViewName = "AS950_InstrumentView",
                InstrumentToolsViewName = "AS950_InstrumentToolsView",
                InstrumentTypeName = "Garlavia AS950",
                ImportFromUsbViewName = "AS950ImportFromUsbView",
                SiteFileFilter = "AS950|*.as9",
                ExportToFSDATAFileFilter = string.Empty,
                InstrumentImage = instrumentImage,
                IsImportFromUsbViewSupported = true
            };

            ServiceLocator.Current.GetInstance<IAvailableDrivers>().AddDriverInformation(AS950DriverInformation);
            _logger.Log("AS950 module initialized", Category.Info, Priority.None);

		}
	}
}

/*
 * Exercises USB import against folders written by a simulated instrument's ExportToUsb, each test
 * using a fresh temp directory. The first test points UsbManager at a disks root through its
 * environment variable, resolves the import view model from the shared container and checks which
 * download folders it lists. The second test loads an info file directly and checks its CRC
 * handling. The instrument is only plugged, not connected.
 */
using System;
using System.IO;
using System.Linq;
using Garlavia.Melmedor.AS950.USBImport;
using Garlavia.Melmedor.AS950.ViewModels;
using iTuner;
using Modbus.Garlavia.AS950.Simulation;
using Xunit;

namespace Garlavia.Melmedor.AS950.Tests
{
    [Collection("Instrument")]
    public class UsbImportTests
    {
        [Fact]
        public void TheImportViewListsTheDownloadsOnTheStickAndSkipsFoldersThatAreNotTimes()
        {
            var disks = Path.Combine(Path.GetTempPath(), "as950-usb-" + Guid.NewGuid().ToString("N"));
            var stick = Path.Combine(disks, "STICK");
            var instrument = SimulatedAS950.Plug("COM31");
            try
            {
                // ExportToUsb returns the download folder it wrote, and that folder holds
                // AS950INF.bin.
                var first = instrument.ExportToUsb(stick, 600000000);
                instrument.ExportToUsb(stick, 600003600);
                // A sibling folder named notes gets a copy of a valid info file, so only its name,
                // which is not a time, can keep it out of the list.
                var notATime = Path.Combine(Path.GetDirectoryName(first), "notes");
                Directory.CreateDirectory(notATime);
                File.Copy(Path.Combine(first, "AS950INF.bin"), Path.Combine(notATime, "AS950INF.bin"));
                // Set before the view model is resolved from the container.
                Environment.SetEnvironmentVariable(UsbManager.DisksRootVariable, disks);

                var bootstrapper = Host.Bootstrapper;
                var viewModel = bootstrapper.Container.GetExportedValue<AS950ImportFromUsbViewModel>();

                // Sorted by time because the listing order is not asserted.
                var found = viewModel.SelectedFolderInformation.OrderBy(f => f.DownloadTime).ToList();
                Assert.Equal(2, found.Count);
                Assert.All(found, f => Assert.Equal(instrument.SerialNumber, f.InstrumentSerialNumber));
                // The export argument is seconds after 2000-01-01, so the second folder is 3600 s,
                // one hour, after the first.
                Assert.Equal(new DateTime(2000, 1, 1).AddSeconds(600000000), found[0].DownloadTime);
                Assert.Equal(new DateTime(2000, 1, 1).AddSeconds(600003600), found[1].DownloadTime);
                Assert.True(viewModel.IsEnableControls);
            }
            finally
            {
                // Cleared in finally so that later tests do not see this test's disks root.
                Environment.SetEnvironmentVariable(UsbManager.DisksRootVariable, null);
                SimulatedAS950.Unplug("COM31");
            }
        }

        [Fact]
        public void AnInfoFileReadsItsSectionCrcsAndIsRefusedWhenItsCrcDoesNotMatch()
        {
            var stick = Path.Combine(Path.GetTempPath(), "as950-inf-" + Guid.NewGuid().ToString("N"));
            var instrument = SimulatedAS950.Plug("COM32");
            try
            {
                var info = Path.Combine(instrument.ExportToUsb(stick, 600000000), "AS950INF.bin");
                var infFile = new InfFile();
                infFile.LoadFromFile(info);
                Assert.Equal(instrument.SerialNumber, infFile.InstDesc.SerialNumber);
                // The info file stores the program settings' body CRC, which must equal the
                // simulator's own.
                Assert.Equal(instrument.ProgramSettings.BodyCrc, infFile.PgmSettingsCrc);

                var bytes = File.ReadAllBytes(info);
                // Inverts every bit of the fourth byte; the loader's CRC check must then reject
                // the file with FileFormatException.
                bytes[3] ^= 0xFF;
                File.WriteAllBytes(info, bytes);
                Assert.Throws<FileFormatException>(() => new InfFile().LoadFromFile(info));
            }
            finally
            {
                SimulatedAS950.Unplug("COM32");
            }
        }
    }
}

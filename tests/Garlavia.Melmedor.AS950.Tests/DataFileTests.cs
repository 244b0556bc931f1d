/*
 * Covers the AS9 site file and the parsing of firmware file names. The first test downloads from a
 * simulated instrument, saves the payload's site file under the per-process Home folder, loads it
 * into a new SiteFile and compares record counts with the simulator. The second test needs no
 * instrument.
 */
using System;
using System.IO;
using Garlavia.Melmedor.AS950.FirmwareUpdate;
using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.SiteFile;
using Xunit;

namespace Garlavia.Melmedor.AS950.Tests
{
    /// <summary>
    /// Shares the Instrument collection, so it never runs alongside other tests that use the single
    /// connection.
    /// </summary>
    [Collection("Instrument")]
    public class DataFileTests
    {
        [Fact]
        public void ADownloadSavedAsAnAs9FileReadsBackWithTheInstrumentsRecords()
        {
            var instrument = Sim.PlugAndConnect("COM33");
            try
            {
                var payload = Sim.Download();
                Assert.Null(payload.Exception);
                var fileName = Path.Combine(Host.Home, "download.as9");
                payload.SiteFileContents.SaveFile(fileName);

                // Loading into a new SiteFile shows that the records come from disk and not from
                // the payload held in memory.
                var loaded = new SiteFile();
                loaded.LoadFile(fileName);
                Assert.Equal(instrument.SiteId, loaded.InstrumentDescriptor.SiteId);
                Assert.Equal(instrument.DataLog.RecordCount, loaded.DataLog.RecordCount);
                Assert.Equal(instrument.EventLog.RecordCount, loaded.EventLog.RecordCount);
                Assert.Equal(instrument.AlarmLog.RecordCount, loaded.AlarmLog.RecordCount);
                Assert.Equal(instrument.SampleLog.RecordCount, loaded.SampleLog.RecordCount);
                Assert.Equal(instrument.FileLog.RecordCount, loaded.FileLog.RecordCount);
            }
            finally
            {
                Sim.Finish("COM33");
            }
        }

        [Fact]
        public void AFirmwareFileTakesItsVersionAndDeviceFromItsName()
        {
            var sampler = new FirmwareFile(Path.Combine("fw", "AS950_0_133_P01_AC_V1_23.bin"));
            // V1_23 in the name parses to 1.23, compared to three decimal places; the AS950 prefix
            // sets the device type.
            Assert.Equal(1.23f, sampler.Version, 3);
            Assert.Equal(SensorType.AS950, sampler.DeviceType);

            // A name without that pattern yields version 0 and device NotSet rather than an
            // exception.
            var unnamed = new FirmwareFile("readme.bin");
            Assert.Equal(0f, unnamed.Version);
            Assert.Equal(SensorType.NotSet, unnamed.DeviceType);
        }
    }
}

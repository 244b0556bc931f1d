using System;
using System.IO;
using System.Linq;
using Garlavia.Melmedor.AS950.Communications.Payloads;
using Garlavia.Melmedor.AS950.Communications.Progress;
using Garlavia.Melmedor.AS950.DownloadData;
using Garlavia.Melmedor.AS950.FirmwareUpdate;
using Garlavia.Melmedor.Infrastructure.Comparables;
using Garlavia.Melmedor.Infrastructure.Communications;
using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.Simulation;
using Modbus.Garlavia.AS950.SiteFile;
using Xunit;

namespace Garlavia.Melmedor.AS950.Tests
{
    [Collection("Instrument")]
    public class DataFileTests
    {
        [Fact]
        public void ADownloadSavedAsAnAs9FileReadsBackWithTheInstrumentsRecords()
        {
            var instrument = SimulatedAS950.Plug("COM33");
            try
            {
                Host.Connection.SelectedPort = new CommunicationsPortComparable("COM33", true, instrument.DeviceDescription);
                Host.Connection.Connect();
                Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Connected);

                var payload = Host.Complete<DownloadDataPayload>(status => Host.Connection.DownloadData(DownloadType.DownloadAll, status, new Progress<FileTransferProgress>()));
                Assert.Null(payload.Exception);
                var fileName = Path.Combine(Host.Home, "download.as9");
                payload.SiteFileContents.SaveFile(fileName);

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
                Host.Connection.Disconnect();
                Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Disconnected);
                SimulatedAS950.Unplug("COM33");
            }
        }

        [Fact]
        public void AFirmwareFileTakesItsVersionAndDeviceFromItsName()
        {
            var sampler = new FirmwareFile(Path.Combine("fw", "AS950_0_133_P01_AC_V1_23.bin"));
            Assert.Equal(1.23f, sampler.Version, 3);
            Assert.Equal(SensorType.AS950, sampler.DeviceType);

            var unnamed = new FirmwareFile("readme.bin");
            Assert.Equal(0f, unnamed.Version);
            Assert.Equal(SensorType.NotSet, unnamed.DeviceType);
        }
    }
}

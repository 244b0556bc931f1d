/*
 * Drives the module's AS950 connection against simulated instruments, each test plugging one on
 * its own port, running one operation through Host.Complete and then checking the simulator's
 * state. Host.Complete blocks until the completion payload arrives, and each test checks the
 * payload's Exception first. Recorder gathers progress reports so tests can inspect them after, or
 * while, an operation runs. Sim wraps plugging, connecting, finishing and a full download. Every
 * test pairs PlugAndConnect with Finish in a finally block, so the one shared connection is
 * disconnected before the next test in the collection.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Garlavia.Melmedor.AS950.ClearData;
using Garlavia.Melmedor.AS950.Communications;
using Garlavia.Melmedor.AS950.Communications.Payloads;
using Garlavia.Melmedor.AS950.Communications.Progress;
using Garlavia.Melmedor.AS950.DownloadData;
using Garlavia.Melmedor.AS950.FirmwareUpdate;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Comparables;
using Modbus;
using Modbus.Garlavia.AS950;
using Modbus.Garlavia.AS950.Simulation;
using Xunit;
using GeneralSettings = Modbus.Garlavia.AS950.GeneralSettings.GeneralSettings;
using ProgramSettings = Modbus.Garlavia.AS950.ProgramSettings.ProgramSettings;

namespace Garlavia.Melmedor.AS950.Tests
{
    /// <summary>Records progress reports as they come, from any thread.</summary>
    public class Recorder<T> : IProgress<T>
    {
        /// <summary>
        /// Concurrent queue, so reports enqueued on other threads can be read by the test while the
        /// operation may still be reporting; a Count taken from it is a snapshot.
        /// </summary>
        public readonly ConcurrentQueue<T> Reports = new ConcurrentQueue<T>();

        /// <summary>
        /// Appends each report in arrival order and keeps duplicates.
        /// </summary>
        public void Report(T value)
        {
            Reports.Enqueue(value);
        }
    }

    /// <summary>Plugs an instrument, connects to it through the module, and takes it away again.</summary>
    public static class Sim
    {
        /// <summary>
        /// Plugs a simulated instrument on the port, selects that port on the shared connection and
        /// connects. It then waits, up to WaitUntil's default 30 s, until the connection is
        /// Connected and reports this instrument's own site ID, so the test starts only once the
        /// connection has read this instrument.
        /// </summary>
        public static SimulatedAS950 PlugAndConnect(string port)
        {
            var bootstrapper = Host.Bootstrapper;
            var instrument = SimulatedAS950.Plug(port);
            // The port entry is built from the instrument's own device description.
            Host.Connection.SelectedPort = new CommunicationsPortComparable(port, true, instrument.DeviceDescription);
            Host.Connection.Connect();
            Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Connected && Host.Connection.SiteId == instrument.SiteId);
            return instrument;
        }

        /// <summary>
        /// Unplugs first, then disconnects and waits for Disconnected, leaving the connection idle
        /// for the next test.
        /// </summary>
        public static void Finish(string port)
        {
            SimulatedAS950.Unplug(port);
            Host.Connection.Disconnect();
            Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Disconnected);
        }

        /// <summary>
        /// Serializes a section to bytes, so settings can be compared by content with Assert.Equal
        /// rather than by reference.
        /// </summary>
        public static byte[] Bytes(FileSection section)
        {
            var stream = new MemoryStream();
            section.SaveToStream(stream, 1);
            return stream.ToArray();
        }

        /// <summary>
        /// Runs a DownloadAll and returns its payload; when the caller passes no recorder a fresh
        /// one is used, so the operation always receives a non-null progress sink.
        /// </summary>
        public static DownloadDataPayload Download(IProgress<FileTransferProgress> progress = null)
        {
            return Host.Complete<DownloadDataPayload>(s => Host.Connection.DownloadData(DownloadType.DownloadAll, s, progress ?? new Recorder<FileTransferProgress>()));
        }
    }

    [Collection("Instrument")]
    public class ConnectionOperationTests
    {
        [Fact]
        public void DownloadReturnsWhatTheInstrumentHeldAndReportsProgress()
        {
            var instrument = Sim.PlugAndConnect("COM41");
            try
            {
                // Moves the simulated clock five hours away from the PC's before downloading; the
                // time check below compares against instrument.Clock.
                instrument.ClockOffset = TimeSpan.FromHours(-5);
                var progress = new Recorder<FileTransferProgress>();
                var payload = Sim.Download(progress);

                Assert.Null(payload.Exception);
                var site = payload.SiteFileContents;
                Assert.Equal(instrument.SerialNumber, site.InstrumentDescriptor.SerialNumber);
                Assert.Equal(instrument.SiteId, site.InstrumentDescriptor.SiteId);
                Assert.Equal(instrument.SiteId, site.GeneralSettings.SiteId);
                Assert.Equal(instrument.SerialNumber, site.MfgSettings.SerialNumber);
                Assert.Equal(Sim.Bytes(instrument.ProgramSettings), Sim.Bytes(site.ProgramSettings));
                Assert.Equal(instrument.DataLog.RecordCount, site.DataLog.RecordCount);
                Assert.Equal(instrument.EventLog.RecordCount, site.EventLog.RecordCount);
                Assert.Equal(instrument.FileLog.RecordCount, site.FileLog.RecordCount);
                Assert.Equal(instrument.AlarmLog.RecordCount, site.AlarmLog.RecordCount);
                Assert.Equal(instrument.SampleLog.RecordCount, site.SampleLog.RecordCount);
                // The payload's instrument time was read during the download, so it must be at or
                // before the simulator's clock now and at most 10 s earlier; a read 3 s ago, for
                // example, gives -3.
                Assert.InRange((payload.InstrumentTime - instrument.Clock).TotalSeconds, -10, 0);

                // Exactly nine reports carry a status message, so adding or dropping a status step
                // in the download changes this count and fails the test.
                Assert.Equal(9, progress.Reports.Count(r => r.IsStatusMessageSet));
                // At least one byte report must reach its nonzero total, meaning the transfer
                // reported completion.
                Assert.Contains(progress.Reports, r => r.IsBytesTransferredSet && r.TotalBytesToTransfer > 0 && r.BytesTransferred == r.TotalBytesToTransfer);
            }
            finally
            {
                Sim.Finish("COM41");
            }
        }

        [Fact]
        public void EachClearEmptiesItsLogAndLeavesTheOthers()
        {
            var instrument = Sim.PlugAndConnect("COM42");
            try
            {
                // Pairs each clear type with a live count of the simulator log it should empty,
                // with SensorDiagnosticData emptying FileLog. The order matters because the logs
                // after the current one are checked to still hold records.
                var logs = new Tuple<ClearDataType, Func<int>>[]
                {
                    Tuple.Create<ClearDataType, Func<int>>(ClearDataType.MeasurementData, () => instrument.DataLog.RecordCount),
                    Tuple.Create<ClearDataType, Func<int>>(ClearDataType.AlarmData, () => instrument.AlarmLog.RecordCount),
                    Tuple.Create<ClearDataType, Func<int>>(ClearDataType.EventData, () => instrument.EventLog.RecordCount),
                    Tuple.Create<ClearDataType, Func<int>>(ClearDataType.SampleData, () => instrument.SampleLog.RecordCount),
                    Tuple.Create<ClearDataType, Func<int>>(ClearDataType.SensorDiagnosticData, () => instrument.FileLog.RecordCount)
                };
                for (int i = 0; i < logs.Length; i++)
                {
                    // The lambda captures the loop variable i; that holds because Complete invokes
                    // it synchronously, before the loop advances.
                    var payload = Host.Complete<ClearDataPayload>(s => Host.Connection.ClearData(logs[i].Item1, s));

                    Assert.Null(payload.Exception);
                    Assert.Equal(logs[i].Item1, payload.ClearDataType);
                    Assert.Equal(0, logs[i].Item2());
                    // Clears accumulate, so only logs later in the array are expected to be
                    // non-empty; this relies on the simulator starting with records in every log.
                    Assert.All(logs.Skip(i + 1), log => Assert.NotEqual(0, log.Item2()));
                }
            }
            finally
            {
                Sim.Finish("COM42");
            }
        }

        [Fact]
        public void RestoreFactoryDefaultsResetsTheSettingsAndReconnectsAfterTheReboot()
        {
            var instrument = Sim.PlugAndConnect("COM43");
            try
            {
                // The first read after the reboot fails; the next attempt reconnects.
                instrument.FailNext(1, ModbusErrors.ModbusErrorCodes.Timeout, SimulatedOperation.ReadInstrumentDescriptor);
                // Recorded so the reboot step can be confirmed below.
                var progress = new Recorder<RestoreFactoryDefaultsProgress>();
                var payload = Host.Complete<AS950ConnectionPayloadBase>(s => Host.Connection.RestoreFactoryDefaults(s, progress));

                Assert.Null(payload.Exception);
                // One restore gives one reboot; the second half then waits for this count to reach
                // 2.
                Assert.Equal(1, instrument.RebootCount);
                // A default-constructed ProgramSettings is the expected factory image, compared
                // byte for byte.
                Assert.Equal(Sim.Bytes(new ProgramSettings()), Sim.Bytes(instrument.ProgramSettings));
                Assert.Equal(new GeneralSettings().SiteId, instrument.SiteId);
                // The reconnect after the reboot may still be running when completion is reported,
                // so the test polls for it instead of asserting once.
                Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Connected && Host.Connection.SiteId == instrument.SiteId);
                Assert.Contains(progress.Reports, r => r.ConnectionTaskType == ConnectionTaskType.RebootingLogger);

                // When the instrument is gone after the reboot, the failure is reported and the
                // progress stops.
                progress = new Recorder<RestoreFactoryDefaultsProgress>();
                // Runs beside the blocking Complete: once the second restore has rebooted the
                // simulator, it unplugs the port so the reconnect cannot succeed.
                Task.Run(() =>
                {
                    Host.WaitUntil(() => instrument.RebootCount == 2);
                    SimulatedAS950.Unplug("COM43");
                });
                // The 400 s timeout leaves room for the reconnect attempts to run out before the
                // failure payload arrives.
                payload = Host.Complete<AS950ConnectionPayloadBase>(s => Host.Connection.RestoreFactoryDefaults(s, progress), 400000);
                Assert.NotNull(payload.Exception);
                // Gives in-flight reports 1.5 s to land, then takes a count and checks that 2.5 s
                // later it has not grown, meaning nothing keeps reporting after the failure.
                Thread.Sleep(1500);
                var reports = progress.Reports.Count;
                Thread.Sleep(2500);
                Assert.Equal(reports, progress.Reports.Count);
            }
            finally
            {
                Sim.Finish("COM43");
            }
        }

        [Fact]
        public void FirmwareUpdateInstallsTheFilesVersionAndWritesTheSettingsBack()
        {
            var instrument = Sim.PlugAndConnect("COM44");
            // Firmware files go under the per-process Home folder that Host creates.
            var folder = Path.Combine(Host.Home, "firmware");
            try
            {
                Directory.CreateDirectory(folder);
                // The name carries version 1.35 and the content's VERSION line matches it, so this
                // update is expected to succeed.
                File.WriteAllText(Path.Combine(folder, "AS950_0_133_P01_AC_V1_35.bin"), "VERSION=1.35\nimage");
                // Single fails the test unless exactly one file in the folder matches the pattern;
                // this runs before the second file is written below.
                var file = Directory.GetFiles(folder, "*_0_133_P??_AC_V*.bin").Select(f => new FirmwareFile(f)).Single();
                // Site ID and program settings are captured now, to show afterwards that the
                // update wrote them back.
                var siteId = instrument.SiteId;
                var programSettings = Sim.Bytes(instrument.ProgramSettings);

                var progress = new Recorder<UpdateFirmwareProgress>();
                var payload = Host.Complete<AS950ConnectionPayloadBase>(s => Host.Connection.UpdateFirmware(file, true, s, progress), 400000);

                Assert.Null(payload.Exception);
                // The installed version comes from the image, 1.35, which matches the file name.
                Assert.Equal(1.35f, instrument.ApplicationFirmwareVersion);
                Assert.Equal(siteId, instrument.SiteId);
                Assert.Equal(programSettings, Sim.Bytes(instrument.ProgramSettings));
                // The firmware-write step must report 100 percent at least once.
                Assert.Contains(progress.Reports, r => r.ConnectionTaskType == ConnectionTaskType.WritingFirmwareToLogger && r.PercentComplete == 100f);
                Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Connected && Host.Connection.SiteId == siteId);

                // An image that leaves the logger older than the file's version fails the update.
                File.WriteAllText(Path.Combine(folder, "AS950_0_133_P01_AC_V1_40.bin"), "VERSION=1.35\nimage");
                // The file is named V1_40 but its image still says 1.35, so after flashing the
                // logger reads 1.35, which is below 1.40, and the version stays 1.35.
                file = new FirmwareFile(Path.Combine(folder, "AS950_0_133_P01_AC_V1_40.bin"));
                payload = Host.Complete<AS950ConnectionPayloadBase>(s => Host.Connection.UpdateFirmware(file, false, s, progress), 400000);
                Assert.NotNull(payload.Exception);
                Assert.Equal(1.35f, instrument.ApplicationFirmwareVersion);
            }
            finally
            {
                Sim.Finish("COM44");
            }
        }

        [Fact]
        public void ProgramTemplateAndDescriptorHoldTheInstrumentsSettingsAndDescriptor()
        {
            var instrument = Sim.PlugAndConnect("COM45");
            try
            {
                // Both reads run one after the other on the same connection, each waiting for its
                // own completion.
                var template = Host.Complete<ReadProgramTemplatePayload>(s => Host.Connection.ReadProgramTemplate(s));
                var descriptor = Host.Complete<ReadInstrumentDescriptorPayload>(s => Host.Connection.ReadInstrumentDescriptor(s));

                Assert.Null(template.Exception);
                // InstProgramSettings is cast to ProgramSettings so it can be serialized; the cast
                // throws InvalidCastException if the template holds another type.
                Assert.Equal(Sim.Bytes(instrument.ProgramSettings), Sim.Bytes((ProgramSettings)template.InstProgramSettings));
                Assert.Null(descriptor.Exception);
                // Descriptor() supplies the simulator's own descriptor as the expected values,
                // while InstrumentId is checked against the simulator's constant instead.
                var expected = instrument.Descriptor();
                Assert.Equal(SimulatedAS950.AS950InstrumentId, descriptor.InstrumentDescriptor.InstrumentId);
                Assert.Equal(expected.SerialNumber, descriptor.InstrumentDescriptor.SerialNumber);
                Assert.Equal(expected.SiteId, descriptor.InstrumentDescriptor.SiteId);
                Assert.Equal(expected.ApplicationFirmwareVersion, descriptor.InstrumentDescriptor.ApplicationFirmwareVersion);
                Assert.Equal(expected.PortSensors, descriptor.InstrumentDescriptor.PortSensors);
            }
            finally
            {
                Sim.Finish("COM45");
            }
        }
    }
}

/*
 * Tests how connection operations report failures in their payloads. Each test plugs and connects
 * a simulated instrument on its own COM port and injects a fault: an unplug, a Modbus timeout on
 * file reads, or a failing program sequence. It then runs an operation through Host.Complete or
 * Sim.Download and checks for an AS950Exception with the expected message and no returned or
 * changed data. Sim.Finish in finally cleans up the port even when an assert fails.
 */
using Garlavia.Melmedor.AS950.ClearData;
using Garlavia.Melmedor.AS950.Communications.Payloads;
using Garlavia.Melmedor.AS950.Communications.Progress;
using Garlavia.Melmedor.AS950.Exceptions;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Properties;
using Modbus;
using Modbus.Garlavia.AS950.Simulation;
using Xunit;

namespace Garlavia.Melmedor.AS950.Tests
{
    [Collection("Instrument")]
    public class ConnectionErrorTests
    {
        [Fact]
        public void AnOperationAfterTheInstrumentIsUnpluggedReportsNoConnection()
        {
            Sim.PlugAndConnect("COM51");
            try
            {
                // The test unplugs after the connection is up and waits for Disconnected, so the
                // read below starts with no connection.
                SimulatedAS950.Unplug("COM51");
                Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Disconnected);
                var payload = Host.Complete<ReadProgramTemplatePayload>(s => Host.Connection.ReadProgramTemplate(s));

                Assert.IsType<AS950Exception>(payload.Exception);
                // Besides the exception type, the message must be this exact resource text.
                Assert.Equal(Resources.AS950_Communications_AS950Connection_ReadProgramSettings_Error_NoConnectionDuringReadProgramSettings, payload.Exception.Message);
                // A failed read gives back no program settings.
                Assert.Null(payload.InstProgramSettings);
            }
            finally
            {
                Sim.Finish("COM51");
            }
        }

        [Fact]
        public void AModbusErrorDuringADownloadIsReportedAndTheNextDownloadWorks()
        {
            var instrument = Sim.PlugAndConnect("COM52");
            try
            {
                // The fault is injected on file reads only. The second download at the end checks
                // that it does not carry over to later transfers.
                instrument.FailNext(1, ModbusErrors.ModbusErrorCodes.Timeout, SimulatedOperation.ReadFile);
                var failed = Sim.Download();

                var exception = Assert.IsType<AS950Exception>(failed.Exception);
                // The Modbus error name is checked in DiagnosticMessage, not in Message.
                Assert.Contains("Timeout", exception.DiagnosticMessage);
                // A failed download gives back no partial site file.
                Assert.Null(failed.SiteFileContents);
                Assert.Null(Sim.Download().Exception);
            }
            finally
            {
                Sim.Finish("COM52");
            }
        }

        [Fact]
        public void AFailedClearSequenceReportsClearDataFailedAndKeepsTheLog()
        {
            var instrument = Sim.PlugAndConnect("COM53");
            try
            {
                // The record count is taken before the fault is injected, so it can be compared
                // after the failed clear.
                int records = instrument.DataLog.RecordCount;
                // The sequence and step arguments are used as they stand.
                instrument.FailProgramSequence(32775, 3);
                var payload = Host.Complete<ClearDataPayload>(s => Host.Connection.ClearData(ClearDataType.MeasurementData, s));

                Assert.IsType<AS950Exception>(payload.Exception);
                Assert.Equal(Resources.AS950_Communications_AS950Connection_ClearData_Error_ClearDataFailed, payload.Exception.Message);
                // An unchanged count shows that the failed clear deleted no records.
                Assert.Equal(records, instrument.DataLog.RecordCount);
            }
            finally
            {
                Sim.Finish("COM53");
            }
        }

        [Fact]
        public void ADownloadWhoseFileTransferModeFailsReadsNoFile()
        {
            var instrument = Sim.PlugAndConnect("COM54");
            try
            {
                instrument.FailProgramSequence(32779, 0);
                // The recorder collects every progress report so the test can check that none was
                // made.
                var progress = new Recorder<FileTransferProgress>();
                var payload = Sim.Download(progress);

                var exception = Assert.IsType<AS950Exception>(payload.Exception);
                Assert.Contains("file transfer mode", exception.DiagnosticMessage);
                Assert.Null(payload.SiteFileContents);
                // No progress is reported because the transfer never started once the mode switch
                // failed.
                Assert.Empty(progress.Reports);
            }
            finally
            {
                Sim.Finish("COM54");
            }
        }
    }
}

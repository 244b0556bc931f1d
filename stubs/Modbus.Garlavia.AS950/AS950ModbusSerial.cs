// Stand-in for the maker's AS950 serial Modbus link (Modbus.Garlavia.AS950); talks to the simulated AS950, not to a port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IODevice.IOSerial;
using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.InstrumentDescriptor;
using Modbus.Garlavia.AS950.Simulation;

namespace Modbus.Garlavia.AS950
{
    /// <summary>
    /// The serial link. Ports are the simulated instruments plugged in (SimulatedAS950.Plug); the link
    /// drops (Connected false, OnConnectedChangeEvent) when its instrument is unplugged or reboots.
    /// </summary>
    public class AS950ModbusSerial : IDisposable
    {
        private readonly object _connectedLock = new object();
        private string _serialPortName = string.Empty;
        private string _openPortName;

        public AS950ModbusSerial()
        {
            AS950Modbus = new ModbusGarlaviaAS950Master(this);
            SimulatedAS950.PortsChanged += OnPortsChanged;
        }

        public event EventHandler OnConnectedChangeEvent;

        public event EventHandler OnPortListChangedEvent;

        public uint ReadTimeout { get; set; }
        public uint WriteTimeout { get; set; }
        public eParity SerialParity { get; set; }
        public eStopBits SerialStopBits { get; set; }
        public int SerialDataBits { get; set; }
        public bool SerialDtrEnable { get; set; }
        public bool SerialRtsEnable { get; set; }
        public bool SerialDiscardNull { get; set; }
        public int NumRetries { get; set; }
        public int SerialBaudRate { get; set; }

        public ModbusGarlaviaAS950Master AS950Modbus { get; private set; }

        public bool Connected { get; private set; }

        /// <summary>Choosing another port closes an open one.</summary>
        public string SerialPortName
        {
            get { return _serialPortName; }
            set
            {
                if (value != _serialPortName && Connected)
                {
                    SerialClose();
                }
                _serialPortName = value ?? string.Empty;
            }
        }

        public List<PortInfo> PortList
        {
            get { return SimulatedAS950.Ports; }
        }

        /// <summary>Opens SerialPortName; false (and closed) when no instrument answers there.</summary>
        public bool SerialOpen()
        {
            string portName = SerialPortName;
            bool open = SimulatedAS950.Responding(portName) != null;
            if (open)
            {
                _openPortName = portName;
            }
            SetConnected(open);
            return open;
        }

        public void SerialClose()
        {
            SetConnected(false);
        }

        public void Dispose()
        {
            SimulatedAS950.PortsChanged -= OnPortsChanged;
            SerialClose();
        }

        /// <summary>The instrument at the open port, null when closed or when it does not answer.</summary>
        internal SimulatedAS950 Instrument
        {
            get { return Connected ? SimulatedAS950.Responding(_openPortName) : null; }
        }

        private void SetConnected(bool connected)
        {
            lock (_connectedLock)
            {
                if (Connected == connected)
                {
                    return;
                }
                Connected = connected;
            }
            var handler = OnConnectedChangeEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnPortsChanged(object sender, EventArgs e)
        {
            if (Connected && SimulatedAS950.Responding(_openPortName) == null)
            {
                SetConnected(false);
            }
            var handler = OnPortListChangedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The Modbus master of the link. A call on a closed link gives PortNotOpen; a call the instrument
    /// does not answer waits ReadTimeout and gives Timeout. Files move in blocks of VarBlockSize bytes,
    /// each raising OnXferProgressEvent with the bytes moved so far and the file size.
    /// </summary>
    public class ModbusGarlaviaAS950Master
    {
        private readonly AS950ModbusSerial _serial;

        internal ModbusGarlaviaAS950Master(AS950ModbusSerial serial)
        {
            _serial = serial;
        }

        public event XferProgressEventHandler OnXferProgressEvent;

        public bool UseModbusProtocolExtensions { get; set; }
        public bool AutoResizeBuffer { get; set; }
        public int CommandDelay { get; set; }
        public int FileXferCommandDelay { get; set; }
        public int RetryDelay { get; set; }
        public int VarBlockSize { get; set; }

        public ModbusErrors.ModbusErrorCodes ReadInstrumentDescriptor(ushort deviceAddress, out IInstrumentDescriptor instrumentDescriptor)
        {
            IInstrumentDescriptor descriptor = null;
            var error = Call(SimulatedOperation.ReadInstrumentDescriptor, i => { descriptor = i.AnswerDescriptor(); return ModbusErrors.ModbusErrorCodes.NoErr; });
            instrumentDescriptor = descriptor;
            return error;
        }

        /// <summary>The instrument clock, as local time or (utc true) as UTC.</summary>
        public ModbusErrors.ModbusErrorCodes ReadTime(ushort deviceAddress, Registers register, bool utc, ref DateTime time)
        {
            DateTime clock = DateTime.MinValue;
            var error = Call(SimulatedOperation.ReadTime, i => { clock = utc ? i.Clock.ToUniversalTime() : i.Clock; return ModbusErrors.ModbusErrorCodes.NoErr; });
            if (error == ModbusErrors.ModbusErrorCodes.NoErr)
            {
                time = clock;
            }
            return error;
        }

        /// <summary>Appends the file (FileType) to the stream (a new MemoryStream if null).</summary>
        public ModbusErrors.ModbusErrorCodes ReadFile(ushort deviceAddress, ushort fileType, bool hashRequired, ref Stream stream)
        {
            byte[] data = null;
            var error = Call(SimulatedOperation.ReadFile, i => i.AnswerReadFile((FileType)fileType, out data));
            if (error == ModbusErrors.ModbusErrorCodes.NoErr)
            {
                if (stream == null)
                {
                    stream = new MemoryStream();
                }
                Transfer(data, stream);
            }
            return error;
        }

        /// <summary>Sends the stream from its position to its end as the file (FileType).</summary>
        public ModbusErrors.ModbusErrorCodes WriteFile(ushort deviceAddress, ushort fileType, bool hashRequired, Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            byte[] bytes = data.ToArray();
            return Call(SimulatedOperation.WriteFile, i => { Transfer(bytes, null); return i.AnswerWriteFile((FileType)fileType, bytes); });
        }

        public ModbusErrors.ModbusErrorCodes WriteFile(ushort deviceAddress, ushort fileType, bool hashRequired, string filename)
        {
            using (var stream = File.OpenRead(filename))
            {
                return WriteFile(deviceAddress, fileType, hashRequired, stream);
            }
        }

        /// <summary>Runs (or polls) a program sequence; the timeout is the longest the sequence call may take.</summary>
        public ModbusErrors.ModbusErrorCodes RunProgramSequence(ushort deviceAddress, ushort programSequenceCode, ushort parameter, ulong timeout, out ushort result)
        {
            ushort sequenceResult = 0;
            var error = Call(SimulatedOperation.RunProgramSequence, i => i.AnswerProgramSequence(programSequenceCode, parameter, out sequenceResult));
            result = sequenceResult;
            return error;
        }

        private ModbusErrors.ModbusErrorCodes Call(SimulatedOperation operation, Func<SimulatedAS950, ModbusErrors.ModbusErrorCodes> answer)
        {
            if (CommandDelay > 0)
            {
                Thread.Sleep(CommandDelay);
            }
            if (!_serial.Connected)
            {
                return ModbusErrors.ModbusErrorCodes.PortNotOpen;
            }
            var instrument = _serial.Instrument;
            if (instrument == null)
            {
                Thread.Sleep((int)Math.Min(_serial.ReadTimeout, 5000));
                return ModbusErrors.ModbusErrorCodes.Timeout;
            }
            return instrument.Answer(operation, answer);
        }

        private void Transfer(byte[] data, Stream target)
        {
            int blockSize = Math.Max(1, VarBlockSize);
            for (int done = 0; done < data.Length;)
            {
                int count = Math.Min(blockSize, data.Length - done);
                if (target != null)
                {
                    target.Write(data, done, count);
                }
                done += count;
                if (FileXferCommandDelay > 0)
                {
                    Thread.Sleep(FileXferCommandDelay);
                }
                var handler = OnXferProgressEvent;
                if (handler != null)
                {
                    handler(this, done < data.Length ? FileTransferState.InProgress : FileTransferState.Complete, (ulong)done, (ulong)data.Length);
                }
            }
        }
    }
}

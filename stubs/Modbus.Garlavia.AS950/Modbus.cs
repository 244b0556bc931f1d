// Stand-in for the maker's Modbus/IODevice library (Modbus.Garlavia.AS950): core types; not the real one.
using System;

namespace Modbus
{
    public static class ModbusErrors
    {
        public enum ModbusErrorCodes
        {
            NoErr = 0,
            PortNotOpen,
            Timeout,
            IllegalDataValue,
            FileXfrTxFail,
            BufSizeTxTooBig
        }
    }

    public static class ModbusChecksum
    {
        /// <summary>Modbus CRC-16 (polynomial 0xA001 reflected, initial value 0xFFFF).</summary>
        public static ushort CalculateCrc(byte[] data, int offset, uint length)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        public static ushort CalculateCrc(byte[] data)
        {
            return CalculateCrc(data, 0, (uint)data.Length);
        }
    }
}

namespace Modbus.ModbusMaster
{
    public enum ModbusMode
    {
        Modbus,
        ModBusTCP
    }

    public static class IOSerial
    {
        public enum eParity
        {
            NONE,
            Odd,
            Even
        }
    }
}

namespace Modbus.Garlavia.NBL
{
    public enum eCommProtocol
    {
        Modbus,
        Modbus_IP
    }

    public enum eCommParity
    {
        None,
        Odd,
        Even
    }
}

namespace Modbus.Garlavia
{
    /// <summary>File numbers of flash images; AppFlash equals FileType.Firmware.</summary>
    public enum FileID
    {
        AppFlash = 9,
        SmartSensor = 10
    }

    public enum FileTransferState
    {
        InProgress,
        Complete
    }

    public delegate void XferProgressEventHandler(object sender, FileTransferState state, ulong bytes, ulong maxBytes);
}

namespace IODevice.IOSerial
{
    public enum eParity
    {
        None
    }

    public enum eStopBits
    {
        One
    }

    public class PortInfo
    {
        public PortInfo(string portName, string deviceDesc, bool isUsbSer)
        {
            PortName = portName;
            DeviceDesc = deviceDesc;
            IsUSBSER = isUsbSer;
        }

        public string PortName { get; private set; }
        public string DeviceDesc { get; private set; }
        public bool IsUSBSER { get; private set; }
    }
}

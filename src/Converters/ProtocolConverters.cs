/*
 * Maps the communication protocol enum to ModbusMode and back, where only plain Modbus maps to
 * Modbus and every other value is treated as TCP.
 */
using IODevice;
using Modbus.Garlavia.NBL;
using Modbus.ModbusMaster;

namespace Garlavia.Melmedor.AS950.Converters
{
    public static class ProtocolConverters
    {
        public static ModbusMode GetProtocolType(eCommProtocol protocol)
        {
            switch (protocol)
            {
                case eCommProtocol.Modbus:
                    return ModbusMode.Modbus;
                // Modbus_IP and any unlisted value default to ModBusTCP.
                case eCommProtocol.Modbus_IP:
                default:
                    return ModbusMode.ModBusTCP;
            }
        }

        public static eCommProtocol GetProtocolType(ModbusMode protocol)
        {
            switch (protocol)
            {
                case ModbusMode.Modbus:
                    return eCommProtocol.Modbus;
                // Any mode other than Modbus, TCP included, comes back as Modbus_IP.
                case ModbusMode.ModBusTCP:
                default:
                    return eCommProtocol.Modbus_IP;
            }
        }
    }
}

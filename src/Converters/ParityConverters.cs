/*
 * Converts serial parity settings both ways between eCommParity and IOSerial.eParity, with Even
 * and Odd mapping directly, so those two values come back unchanged after a round trip.
 */
using IODevice;
using Modbus.Garlavia.NBL;
using Modbus.ModbusMaster;

namespace Garlavia.Melmedor.AS950.Converters
{
    public static class ParityConverters
    {
        public static IOSerial.eParity GetParityType(eCommParity parity)
        {
            switch (parity)
            {
                case eCommParity.Even:
                    return IOSerial.eParity.Even;
                case eCommParity.Odd:
                    return IOSerial.eParity.Odd;
                // None and any unlisted value fall back to NONE, so an unknown setting gives no
                // parity instead of an exception.
                case eCommParity.None:
                default:
                    return IOSerial.eParity.NONE;
            }
        }

        public static eCommParity GetParityType(IOSerial.eParity parity)
        {
            switch (parity)
            {
                case IOSerial.eParity.Even:
                    return eCommParity.Even;
                case IOSerial.eParity.Odd:
                    return eCommParity.Odd;
                // Same fallback in reverse: anything other than Even or Odd becomes None.
                case IOSerial.eParity.NONE:
                default:
                    return eCommParity.None;
            }
        }
    }
}

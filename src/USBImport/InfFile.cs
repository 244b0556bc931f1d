/*
 * Loads an AS950 INF file from a file or stream. The whole content is first checked against a CRC
 * stored in its last two bytes. The stream is then rewound and parsed as an instrument descriptor,
 * a version byte and, for version 1, eight 16-bit CRCs for the instrument's logs and settings
 * sections. Clear runs at the start of each load, so values from an earlier load do not carry
 * over.
 */
using System;
using System.IO;
using Modbus.Garlavia.AS950.InstrumentDescriptor;

namespace Garlavia.Melmedor.AS950.USBImport
{
    public class InfFile
    {
        #region Constructors

        public InfFile()
        {
            Clear();
        }

        #endregion

        #region Properties

        /// <summary>
        /// These stay zero until a version 1 body has been read.
        /// </summary>
        public ushort DataLogCrc { get; private set; }
        public ushort MfgSettingsCrc { get; private set; }
        public ushort GenSettingsCrc { get; private set; }
        public ushort FileLogCrc { get; private set; }
        public ushort PgmSettingsCrc { get; private set; }
        public ushort SampleLogCrc { get; private set; }
        public ushort AlarmLogCrc { get; private set; }
        public ushort EventLogCrc { get; private set; }
        public InstrumentDescriptor InstDesc { get; private set; }

        #endregion
        
        #region Functions

        private void Clear()
        {
            AlarmLogCrc = 0;
            DataLogCrc = 0;
            EventLogCrc = 0;
            FileLogCrc = 0;
            GenSettingsCrc = 0;
            MfgSettingsCrc = 0;
            PgmSettingsCrc = 0;
            SampleLogCrc = 0;
            InstDesc = null;
        }

        static UInt16 ReverseBytes(UInt16 value)
        {
            // Swaps the two bytes, e.g. 0x1234 becomes 0x3412.
            return (UInt16)(((value & 0xFFU) << 8) | ((value & 0xFF00U) >> 8));
        }

        public void LoadFromFile(string fileName)
        {
            FileStream fs;

            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception e)
            {
                // Open failures surface as InvalidOperationException naming the file, with the
                // cause as the inner exception.
                throw new InvalidOperationException(string.Format("Error loading AS950 INF File settings from file: '{0}'.", fileName), e);
            }

            using (fs)
            {
                // The whole file length is taken as the span that the CRC check covers.
                LoadFromStream(fs, (Int32) fs.Length);
            }
        }

        public void LoadFromStream(Stream stream, int totalSize)
        {
            Clear();
            
            // Remembered so that, after the full span is read for the CRC check, parsing can
            // restart from here; the stream must therefore support seeking.
            long instDescStart = stream.Position;

            // Check integrity of the file.
            var data = new Byte[totalSize];
            try
            {
                // A stream may return fewer bytes than asked for, so reading goes on until all
                // are in or the stream ends.
                int offset = 0;
                int count;
                // Stops early at end of stream, leaving any unread bytes zero for the CRC check
                // below.
                while (offset < totalSize && (count = stream.Read(data, offset, totalSize - offset)) > 0)
                {
                    offset += count;
                }
            }
            catch (Exception)
            {
                throw new FileFormatException("950InfoFile");
            }
            // The last two bytes are the stored CRC, byte-swapped; the CRC is computed over
            // everything before them. Example: totalSize 100 checks bytes 0–97 against bytes
            // 98–99. A totalSize below 2 gives a negative index, which BitConverter rejects.
            UInt16 storedCrc = ReverseBytes(BitConverter.ToUInt16(data, totalSize - 2));
            UInt16 calculatedCrc = Modbus.ModbusChecksum.CalculateCrc(data, 0, (UInt32) (totalSize - 2));
            if (storedCrc != calculatedCrc)
            {
                throw new FileFormatException("950InfoFile");
            }

            // Load the instrument descriptor.
            InstDesc = new InstrumentDescriptor();
            stream.Position = instDescStart;
            try
            {
                // The descriptor read leaves the stream positioned at the version byte that
                // follows it.
                InstDesc.LoadFromStream(stream);
            }
            catch (Exception)
            {
                throw new FileFormatException("Instrument Descriptor");
            }

            // Read the version.
            Int32 version;
            try
            {
                // ReadByte returns -1 at end of stream, which then falls through to the
                // unsupported-version error.
                version = stream.ReadByte();
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Could not read the INF File version.", e);
            }

            // Check the version and delegate output.
            if (version == 1)
            {
                LoadFromStreamVersion1(stream);
                return;
            }

            throw new InvalidOperationException(string.Format("INF File version '{0}' is not supported.", version));
        }

        private void LoadFromStreamVersion1(Stream stream)
        {
            // Sixteen bytes hold eight consecutive 2-byte CRCs.
            var data = new Byte[16];
            try
            {
                stream.Read(data, 0, 16);
            }
            catch (Exception)
            {
                throw new FileFormatException("Could not read the AS950 Info from stream");
            }

            // Offsets 0 to 14 in steps of 2 map to data, manufacturing, general, file, program,
            // sample, alarm and event CRCs, each byte-swapped like the file CRC.
            DataLogCrc = ReverseBytes(BitConverter.ToUInt16(data, 0));
            MfgSettingsCrc = ReverseBytes(BitConverter.ToUInt16(data, 2));
            GenSettingsCrc = ReverseBytes(BitConverter.ToUInt16(data, 4));
            FileLogCrc = ReverseBytes(BitConverter.ToUInt16(data, 6));
            PgmSettingsCrc = ReverseBytes(BitConverter.ToUInt16(data, 8));
            SampleLogCrc = ReverseBytes(BitConverter.ToUInt16(data, 10));
            AlarmLogCrc = ReverseBytes(BitConverter.ToUInt16(data, 12));
            EventLogCrc = ReverseBytes(BitConverter.ToUInt16(data, 14));
        }

        #endregion
    }
}

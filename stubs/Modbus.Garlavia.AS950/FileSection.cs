// Stand-in for the maker's AS950 device library (Modbus.Garlavia.AS950): file sections; not the real one.
using System;
using System.IO;
using Modbus.Garlavia.AS950.Enumerations;

namespace Modbus.Garlavia.AS950
{
    /// <summary>
    /// A file as the instrument transfers it and as a site file stores it (the stand-in's own layout):
    /// "AS" (2 bytes), section tag (1 byte, FileSectionType), body length (Int32), format version
    /// (UInt16), body. All numbers little-endian. BodyCrc is the Modbus CRC of the body bytes.
    /// </summary>
    public abstract class FileSection
    {
        private const ushort Magic = 0x5341;

        protected FileSection(FileSectionType sectionType, ushort formatVersion)
        {
            SectionType = sectionType;
            FormatVersion = formatVersion;
        }

        public FileSectionType SectionType { get; private set; }

        public ushort FormatVersion { get; private set; }

        public ushort BodyCrc { get; private set; }

        public void LoadFromStream(Stream stream)
        {
            var reader = new BinaryReader(stream);
            FileSectionType type;
            int length = ReadHeader(reader, out type);
            if (type != SectionType)
            {
                throw new InvalidDataException(string.Format("Section {0} expected, {1} found.", SectionType, type));
            }
            FormatVersion = reader.ReadUInt16();
            byte[] body = reader.ReadBytes(length);
            if (body.Length != length)
            {
                throw new EndOfStreamException(string.Format("Section {0} is truncated.", SectionType));
            }
            ReadBody(new BinaryReader(new MemoryStream(body)));
            BodyCrc = ModbusChecksum.CalculateCrc(body);
        }

        public void SaveToStream(Stream stream)
        {
            SaveToStream(stream, FormatVersion);
        }

        public void SaveToStream(Stream stream, ushort version)
        {
            var body = new MemoryStream();
            WriteBody(new BinaryWriter(body));
            byte[] bytes = body.ToArray();
            var writer = new BinaryWriter(stream);
            writer.Write(Magic);
            writer.Write((byte)SectionType);
            writer.Write(bytes.Length);
            writer.Write(version);
            writer.Write(bytes);
            writer.Flush();
            FormatVersion = version;
            BodyCrc = ModbusChecksum.CalculateCrc(bytes);
        }

        public byte[] ToBytes()
        {
            var stream = new MemoryStream();
            SaveToStream(stream);
            return stream.ToArray();
        }

        internal static T Load<T>(Stream stream) where T : FileSection, new()
        {
            var section = new T();
            section.LoadFromStream(stream);
            return section;
        }

        /// <summary>Reads magic, tag and length; the version follows.</summary>
        internal static int ReadHeader(BinaryReader reader, out FileSectionType type)
        {
            if (reader.ReadUInt16() != Magic)
            {
                throw new InvalidDataException("Not an AS950 file section.");
            }
            type = (FileSectionType)reader.ReadByte();
            int length = reader.ReadInt32();
            if (length < 0)
            {
                throw new InvalidDataException("Invalid AS950 file section length.");
            }
            return length;
        }

        protected abstract void WriteBody(BinaryWriter writer);

        protected abstract void ReadBody(BinaryReader reader);
    }

    /// <summary>Instrument times are counted in seconds from 2000-01-01 00:00:00.</summary>
    public static class Y2KTime
    {
        private static readonly DateTime Epoch = new DateTime(2000, 1, 1);

        public static DateTime TimeFromSeconds(uint seconds)
        {
            return Epoch.AddSeconds(seconds);
        }

        public static uint SecondsFromTime(DateTime time)
        {
            return (uint)(time - Epoch).TotalSeconds;
        }
    }

    public interface IChannelInformation
    {
        ChannelSourceType ChannelSource { get; }
        ChannelType ChannelParameter { get; }
        /// <summary>Unknown, or the parameter an O2-corrected average was made from.</summary>
        ChannelType ChannelParameterOriginal { get; }
        UnitType BaseUnit { get; }
        UnitType UserUnit { get; }
    }

    public class ChannelInformation : IChannelInformation
    {
        public ChannelSourceType ChannelSource { get; set; }
        public ChannelType ChannelParameter { get; set; }
        public ChannelType ChannelParameterOriginal { get; set; }
        public UnitType BaseUnit { get; set; }
        public UnitType UserUnit { get; set; }

        internal void Write(BinaryWriter writer)
        {
            writer.Write((byte)ChannelSource);
            writer.Write((short)ChannelParameter);
            writer.Write((short)ChannelParameterOriginal);
            writer.Write((short)BaseUnit);
            writer.Write((short)UserUnit);
        }

        internal void Read(BinaryReader reader)
        {
            ChannelSource = (ChannelSourceType)reader.ReadByte();
            ChannelParameter = (ChannelType)reader.ReadInt16();
            ChannelParameterOriginal = (ChannelType)reader.ReadInt16();
            BaseUnit = (UnitType)reader.ReadInt16();
            UserUnit = (UnitType)reader.ReadInt16();
        }
    }

    public class MfgSettings : FileSection
    {
        public MfgSettings() : base(FileSectionType.MfgSett, 1)
        {
            SerialNumber = string.Empty;
        }

        public string SerialNumber { get; set; }

        protected override void WriteBody(BinaryWriter writer)
        {
            writer.Write(SerialNumber);
        }

        protected override void ReadBody(BinaryReader reader)
        {
            SerialNumber = reader.ReadString();
        }
    }
}

using System;
using System.Globalization;
using System.IO;
using Modbus.Garlavia;
using Modbus.Garlavia.AS950.Enumerations;

namespace Garlavia.Melmedor.AS950.FirmwareUpdate
{
    /// <summary>
    /// Represents a device firmware file.
    /// </summary>
    public class FirmwareFile : IComparable, IComparable<FirmwareFile>
    {
        #region Constants

        /// <summary>
        /// DeviceIdentifier for AS950 version 4.
        /// </summary>
        private const int DevIdAs950 = 133;

        /// <summary>
        /// DeviceIdentifier for AV9000 version 1.
        /// </summary>
        private const int DevIdAv9000 = 128;

        #endregion

        #region Fields

        /// <summary>
        /// The nullable fields mark values not yet computed, so each name is parsed at most once
        /// per instance.
        /// </summary>
        private readonly CultureInfo _enUsCulture;
        private float? _version;
        private SensorType? _deviceType;
        private short? _fileNumber;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of a FirmwareFile.
        /// </summary>
        public FirmwareFile(string fileName)
        {
            FileName = fileName;
           // en-US keeps '.' as the decimal separator, so versions parse the same whatever the
           // machine's culture.
           _enUsCulture = CultureInfo.GetCultureInfo("en-US");
        }

        #endregion

        #region Properties

        /// <summary>
        /// The filename of the firmware update file.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// The version of the firmware update file.
        /// </summary>
        public float Version
        {
            get
            {
                // The parse result is cached, including failure. A file whose name cannot be
                // parsed stays at version 0 and never retries.
                if (!_version.HasValue)
                {
                    try
                    {
                        _version = FlashVerFromFilename(FileName);
                    }
                    catch
                    {
                        // Version 0 sorts below every file with a parsed version above zero.
                        _version = 0;
                    }
                }

                return _version.Value;
            }
        }

        /// <summary>
        /// The version text of the firmware update file for display purposes.
        /// </summary>
        public string VersionDisplayText
        {
            get
            {
                // "F2" formats with the current culture, e.g. 1.9 shows as "1.90", or "1,90" under
                // a comma-decimal culture.
                return Version.ToString("F2");
            }
        }

        /// <summary>
        /// The device type the firmware is intended for.
        /// </summary>
        public SensorType? DeviceType
        {
            get
            {
                if (!_deviceType.HasValue)
                {
                    try
                    {
                        _deviceType = DevTypeFromFilename(FileName);
                    }
                    catch
                    {
                        // Failures cache NotSet rather than null, so once read this property never
                        // returns null.
                        _deviceType = SensorType.NotSet;
                    }
                }

                return _deviceType.Value;
            }
        }

        /// <summary>
        /// The file number to send to the device to update.
        /// </summary>
        public short FileNumber
        {
            get
            {
                if (!_fileNumber.HasValue)
                {
                    // NotSet and any other device type map to file number 0.
                    switch (DeviceType)
                    {
                        case SensorType.AS950:
                            _fileNumber = (short)FileID.AppFlash;
                            break;
                        case SensorType.AV9000:
                            _fileNumber = (short)FileID.SmartSensor;
                            break;
                        default:
                            _fileNumber = 0;
                            break;
                    }
                }

                return _fileNumber.Value;
            }
        }

        #endregion

        /// <summary>
        /// Given a flash update file name, parse the flash version.
        /// </summary>
        /// <param name="filename">The flash update file name.</param>
        /// <returns>The version number.</returns>
        private float FlashVerFromFilename(string filename)
        {
            var fileName = Path.GetFileName(filename);
            // Path.GetFileName drops any directory part. A null name gives null and fails here,
            // and the property getters turn that into their fallback values.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Invalid flash filename.", "filename");
            }

            // Find the version number in the name, if present.
            const string verStr = "_V";
            // Ordinal match, so "_v" is not found. Only the first "_V" counts. E.g.
            // "as_us_133_V1_90.hex" leaves "1_90.hex", then "1_90", then "1.90", which gives 1.9f.
            var posn = fileName.IndexOf(verStr, StringComparison.Ordinal);
            if (posn < 0)
            {
                throw new ArgumentException("Could not find version information.", "filename");
            }

            fileName = fileName.Substring(posn + verStr.Length);

            // Remove anything at and after the first '.',
            // such as ".hex"
            posn = fileName.IndexOf('.');
            // The text is only cut when something comes before the '.'. A '.' at index 0 leaves
            // the whole remainder to the conversion.
            if (posn > 0)
            {
                fileName = fileName.Remove(posn);
            }

            // A remainder such as "1_9_0" becomes "1.9.0", which the conversion rejects.
            var ver = fileName.Replace('_', '.');
            try
            {
                return Convert.ToSingle(ver, _enUsCulture);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid version information.", "filename", ex);
            }
        }

        /// <summary>
        /// The third '_'-separated chunk of the name is the device identifier, e.g.
        /// "as_us_133_1_9_0" splits to chunks[2] = "133", giving AS950. Fewer than three chunks, a
        /// non-numeric chunk or an unknown id all end as ArgumentException.
        /// </summary>
        private SensorType DevTypeFromFilename(string filename)
        {
            var fileName = Path.GetFileName(filename);
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Invalid flash filename.", "filename");
            }

            try
            {
                // Format: <id>_<us | ss>_<device identifier>_..._..._.. (e.g. as_us_133_1_9_0)
                // 'device identifier' represents the SensorType.
                var chunks = fileName.Split('_');

                var devId = Convert.ToInt32(chunks[2], _enUsCulture);

                switch (devId)
                {
                    case DevIdAs950:
                        return SensorType.AS950;

                    case DevIdAv9000:
                        return SensorType.AV9000;
                    default:
                        break;
                }

                // Thrown inside the try, so the catch below rewraps it and callers only ever see
                // ArgumentException.
                throw new InvalidOperationException(string.Format("DeviceId: '{0}' is not supported.", devId));
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid version information.", "filename", ex);
            }
        }

        #region ICompareable

        /// <summary>
        /// Returns a value that indicates the relative order of the objects being compared.
        /// </summary>
        /// <returns>
        /// Less than zero if this is less than <paramref name="obj"/>.-or- Zero if this equals
        /// <paramref name="obj"/>.-or- Greater than zero if this is greater than <paramref name="obj"/>.
        /// </returns>
        /// <param name="obj">An object to compare with this instance.</param>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                // Null sorts before any instance.
                return 1;
            }

            var other = obj as FirmwareFile;
            if (other == null)
            {
                // Comparing with a non-FirmwareFile is an error rather than an ordering.
                throw new ArgumentException("A FirmwareFile object is required for comparison.", "obj");
            }

            return CompareTo(other);
        }

        /// <summary>
        /// Returns a value that indicates the relative order of the objects being compared.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the FirmwareFile
        /// parameter.
        /// </returns>
        public int CompareTo(FirmwareFile other)
        {
            if (ReferenceEquals(other, null))
            {
                return 1;
            }

            // Ordering uses Version only. Files for different devices, or with different names,
            // compare equal when their versions match.
            if (Version > other.Version)
            {
                return 1;
            }

            if (Version < other.Version)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Returns a value that indicates the relative order of the objects being compared.
        /// </summary>
        /// <param name="first">The first FirmwareFile to compare.</param>
        /// <param name="second">The second FirmwareFile to compare.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the FirmwareFile
        /// parameter.
        /// </returns>
        public static int Compare(FirmwareFile first, FirmwareFile second)
        {
            // This covers both being null (0). A null first sorts lowest, and a null second is
            // handled by CompareTo returning 1.
            if (ReferenceEquals(first, second))
            {
                return 0;
            }

            if (ReferenceEquals(first, null))
            {
                return -1;
            }

            return first.CompareTo(second);
        }

        #endregion

        #region Object Overrides

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            var other = obj as FirmwareFile;
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Equality follows CompareTo, so it is version equality.
            return CompareTo(other) == 0;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current Object.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashing only Version keeps it consistent with Equals, which also looks at nothing
            // else.
            return Version.GetHashCode();
        }

        #endregion

        #region Operators

        /// <summary>
        /// Determines whether the first FirmwareFile is equal to the second.
        /// </summary>
        /// <returns>
        /// true if the first instance is equal to the second; otherwise, false.
        /// </returns>
        /// <param name="first">The first FirmwareFile.</param>
        /// <param name="second">The second FirmwareFile.</param>
        public static bool operator ==(FirmwareFile first, FirmwareFile second)
        {
            // ReferenceEquals is used because == here would call this operator again.
            if (ReferenceEquals(first, null))
            {
                return ReferenceEquals(second, null);
            }

            return first.Equals(second);
        }

        /// <summary>
        /// Determines whether the first FirmwareFile is not equal to the second.
        /// </summary>
        /// <returns>
        /// true if the first instance is not equal to the second; otherwise, false.
        /// </returns>
        /// <param name="first">The first FirmwareFile.</param>
        /// <param name="second">The second FirmwareFile.</param>
        public static bool operator !=(FirmwareFile first, FirmwareFile second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Determines whether the first FirmwareFile is less than to the second.
        /// </summary>
        /// <returns>
        /// true if the first instance is less than the second; otherwise, false.
        /// </returns>
        /// <param name="first">The first FirmwareFile.</param>
        /// <param name="second">The second FirmwareFile.</param>
        public static bool operator <(FirmwareFile first, FirmwareFile second)
        {
            return Compare(first, second) < 0;
        }

        /// <summary>
        /// Determines whether the first FirmwareFile is greater than to the second.
        /// </summary>
        /// <returns>
        /// true if the first instance is greater than the second; otherwise, false.
        /// </returns>
        /// <param name="first">The first FirmwareFile.</param>
        /// <param name="second">The second FirmwareFile.</param>
        public static bool operator >(FirmwareFile first, FirmwareFile second)
        {
            return Compare(first, second) > 0;
        }

        #endregion
    }
}

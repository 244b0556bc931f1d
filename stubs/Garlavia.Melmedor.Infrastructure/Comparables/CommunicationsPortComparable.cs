// Stand-in for the host program's CommunicationsPortComparable (Garlavia.Melmedor.Infrastructure); not the real one.
using System;

namespace Garlavia.Melmedor.Infrastructure.Comparables
{
    /// <summary>
    /// A serial port offered for connecting. Two ports are equal when their names are equal,
    /// ignoring case as Windows does.
    /// </summary>
    public class CommunicationsPortComparable : IEquatable<CommunicationsPortComparable>
    {
        public CommunicationsPortComparable(string portName, bool isUsbSerial, string description)
        {
            PortName = portName ?? string.Empty;
            IsUsbSerial = isUsbSerial;
            DisplayName = string.IsNullOrEmpty(description) ? PortName : string.Format("{0} ({1})", PortName, description);
        }

        public string PortName { get; private set; }

        public bool IsUsbSerial { get; private set; }

        public string DisplayName { get; private set; }

        public bool Equals(CommunicationsPortComparable other)
        {
            return !ReferenceEquals(other, null) && string.Equals(PortName, other.PortName, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CommunicationsPortComparable);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(PortName);
        }

        public static bool operator ==(CommunicationsPortComparable left, CommunicationsPortComparable right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(CommunicationsPortComparable left, CommunicationsPortComparable right)
        {
            return !(left == right);
        }
    }
}

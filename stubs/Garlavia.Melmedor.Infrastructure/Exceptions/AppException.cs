// Stand-in for the host program's AppException (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.Runtime.Serialization;

namespace Garlavia.Melmedor.Infrastructure.Exceptions
{
    /// <summary>
    /// Message is meant for the user; DiagnosticMessage holds the detail for the log.
    /// </summary>
    [Serializable]
    public class AppException : Exception
    {
        public AppException(string message, string diagnosticMessage)
            : base(message)
        {
            DiagnosticMessage = diagnosticMessage;
        }

        public AppException(string message, string diagnosticMessage, Exception innerException)
            : base(message, innerException)
        {
            DiagnosticMessage = diagnosticMessage;
        }

        protected AppException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DiagnosticMessage = info.GetString("DiagnosticMessage");
        }

        public string DiagnosticMessage { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("DiagnosticMessage", DiagnosticMessage);
        }

        /// <summary>
        /// Adds the diagnostic message to the standard text, so logs carry it.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}{1}Diagnostic: {2}", base.ToString(), Environment.NewLine, DiagnosticMessage);
        }
    }
}

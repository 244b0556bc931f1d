/*
 * Defines the AS950 instrument exception, which passes a user-facing message and a separate
 * diagnostic message to AppException; the protected constructor restores it from
 * SerializationInfo.
 */
using System;
using System.Runtime.Serialization;
using Garlavia.Melmedor.Infrastructure.Exceptions;
using Garlavia.Melmedor.Infrastructure.Properties;

namespace Garlavia.Melmedor.AS950.Exceptions
{
  [Serializable]
  public class AS950Exception : AppException
  {
    /// <summary>
    /// Takes the user-facing text from a resource and pairs it with fixed English diagnostic text.
    /// </summary>
    public AS950Exception()
      : base(Resources.AS950_Exceptions_AS950Exception_Error_DefaultMessage, "AS950 instrument general exception.")
    {
    }

    public AS950Exception(string message, string diagnosticMessage)
      : base(message, diagnosticMessage)
    {
    }

    public AS950Exception(string message, string diagnosticMessage, Exception innerException)
      : base(message, diagnosticMessage, innerException)
    {
    }

    protected AS950Exception(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}

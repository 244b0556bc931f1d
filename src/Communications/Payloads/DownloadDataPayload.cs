/*
 * Result of a data download, holding the parsed site file and the time read from the instrument.
 */
using System;
using Modbus.Garlavia.AS950.SiteFile;

namespace Garlavia.Melmedor.AS950.Communications.Payloads
{
    public class DownloadDataPayload : AS950ConnectionPayloadBase
    {
	    public DateTime InstrumentTime { get; set; }
	    public ISiteFile SiteFileContents { get; set; }
    }
}

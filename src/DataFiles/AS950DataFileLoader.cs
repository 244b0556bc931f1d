/*
 * Imports an AS950 site file into the repository. It resets the repository manager, parses the
 * file into a SiteFile, and finds or creates the matching AS950 Site by site ID and serial number.
 * It then copies the instrument metadata, measurement data, event, alarm and sample logs and
 * sensor diagnostics onto that Site, in that order. Each log loader builds entity records from the
 * file, limits the site's existing records to the file's time span, and adds only those records
 * that the matching comparer finds absent. Any failure surfaces as an AS950Exception, and a
 * RepositoryChangedEvent for "Sites" is published whether the import succeeds or fails.
 */
namespace Garlavia.Melmedor.AS950.DataFiles
{
    #region Using Directives
    using System;
    using System.Globalization;
    using System.Linq;

    using Garlavia.Melmedor.AS950.Converters;
    using Garlavia.Melmedor.AS950.Exceptions;
    using Garlavia.Melmedor.AS950.SensorDiagnostics;
    using Garlavia.Melmedor.DataModel;
    using Garlavia.Melmedor.DataModel.Comparers;
    using Garlavia.Melmedor.Infrastructure.Events;
    using Garlavia.Melmedor.Infrastructure.ExtensionMethods;
    using Garlavia.Melmedor.Infrastructure.Services;
    using Garlavia.Melmedor.Infrastructure.Services.Repository;

    using Microsoft.Practices.Prism.Logging;
    using CommonServiceLocator;
    using Microsoft.Practices.Prism.Events;

    using Modbus.Garlavia.AS950.AlarmLog;
    using Modbus.Garlavia.AS950.DataLog;
    using Modbus.Garlavia.AS950.EventLog;
    using Modbus.Garlavia.AS950.ExtensionMethods;
    using Modbus.Garlavia.AS950.FileLog;
    using Modbus.Garlavia.AS950.SampleLog;
    using Modbus.Garlavia.AS950.SiteFile;
    #endregion

    /// <summary>
    /// IDataFileLoader for AS950 files. Its only instance state is the en-US culture; every loading
    /// step is a static helper that receives that culture as its format provider.
    /// </summary>
    public class AS950DataFileLoader : IDataFileLoader
    {
        #region Fields
        /// <summary>
        /// Fixed en-US culture used to format log messages and passed to each loader, where it is
        /// also handed to ToXml when sensor diagnostic records are serialized.
        /// </summary>
        private readonly IFormatProvider _enUSCulture;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor sets the data file loader initial state.
        /// </summary>
        public AS950DataFileLoader()
            : base()
        {
            // Set default culture
            //
            this._enUSCulture = CultureInfo.GetCultureInfo( "en-US" );

            return;
        }
        #endregion

        #region Methods

        #region IDataFileLoader Implementation
        /// <see cref="IDataFileLoader.LoadFile" />
        public Int64 LoadFile( String fileName, IRepositoryManager repositoryMgr, Boolean overwriteExisting )
        {
            // Interface entry point. It passes a null logger, so an import through this overload
            // writes no log messages, because Log ignores a null logger.
            return LoadFile( fileName, repositoryMgr, overwriteExisting, null );
        }

        /// <summary>
        /// Returns the Id of the Site the file was imported into. repositoryMgr must be non-null: a
        /// null value fails inside the try block and reaches the caller as an AS950Exception. Its
        /// repositories are reset through RemoveAllRepositories before the site lookup.
        /// </summary>
        public Int64 LoadFile( String fileName, IRepositoryManager repositoryMgr, Boolean overwriteExisting, ILoggerFacade appLogger )
        {
            // The start message is logged outside the try block, so it is written even when the
            // import later fails.
            Log( appLogger,
                String.Format( _enUSCulture, "Start importing file: '{0}'", fileName ),
                Category.Info,
                Priority.None );

            // Declare a Site object
            //
            Site site = null;

            // Every exception raised in this block is rethrown as AS950Exception with the original
            // as its inner exception. That includes a NullReferenceException from a null
            // repositoryMgr and the ArgumentOutOfRangeException that GetCustomProgramString throws
            // for an unknown custom program.
            try
            {
                // Reset the Repository Manager 
                //
                repositoryMgr.RemoveAllRepositories();

                // Load the file
                Modbus.Garlavia.AS950.SiteFile.SiteFile as950File = new Modbus.Garlavia.AS950.SiteFile.SiteFile();
                // Parsing happens here. A file that cannot be read throws and ends the import
                // before any Site is looked up or created, so site is still null when the finally
                // block publishes its notification.
                as950File.LoadFile( fileName ); // load the site file

                // Get the site using the instrument descriptor to determine siteId, and serial number.
                //
                site = GetSite( _enUSCulture,
                        repositoryMgr,
                        as950File.InstrumentDescriptor.SiteId,
                        as950File.InstrumentDescriptor.SerialNumber,
                        true,
                        appLogger );

                // Load the site file contents
                //
                LoadSiteInformation( _enUSCulture, as950File, site, appLogger );
                // Each of these loaders returns early with a log message when its part of the file
                // is absent or yields no records, so a missing log does not stop the loaders after
                // it. An exception in any loader does stop them, and the loaders still to run are
                // skipped.
                LoadMeasurementData( _enUSCulture, as950File, site, overwriteExisting, appLogger );
                LoadEventLogData( _enUSCulture, as950File, site, appLogger );
                LoadAlarmLogData( _enUSCulture, as950File, site, appLogger );
                LoadSampleLogData( _enUSCulture, as950File, site, appLogger );
                LoadSensorDiagnosticData( _enUSCulture, as950File, site, appLogger );

                // Logged only when every loader has finished without throwing.
                Log( appLogger,
                    String.Format( _enUSCulture, "Finished importing file: '{0}'", fileName ),
                    Category.Info,
                    Priority.None );

                return site.Id;
            }
            catch ( Exception e )
            {
                // normalize all exceptions to AS950Exception for Customer Services consumption
                throw new AS950Exception( Garlavia.Melmedor.Infrastructure.Properties.Resources.FL900_DataFiles_FL900DataFileLoader_Message_LoadFileFailed, "Could not load the selected data file.", e );
            }
            finally
            {
                // Send notification to other modules that the Sites Repository has changed.
                //
                ServiceLocator.Current.GetInstance<IEventAggregator>()
                .GetEvent<RepositoryChangedEvent>().Publish( new RepositoryChangedPayload( "Sites", site ) );
            }
        }
        #endregion

        #region Load SiteFile Contents: Instrument Meta Data, Measurement Data, Logs, and Sensor Diagnostics
        /// <summary>
        /// Copies the instrument descriptor into the Site's metadata and rebuilds its port list.
        /// The model string and the zeroed rain and modem fields are fixed values for every AS950
        /// file; versions, time zone and data-log fill come from the descriptor.
        /// </summary>
        private static void LoadSiteInformation( IFormatProvider formatProvider, Modbus.Garlavia.AS950.SiteFile.SiteFile as950File, Site site, ILoggerFacade appLogger )
        {
            var instrumentDescriptor = as950File.InstrumentDescriptor;
            // When the descriptor is missing, the Site's metadata and ports are left exactly as
            // they were.
            if ( instrumentDescriptor == null )
            {
                // no instrument descriptor in file
                Log( appLogger,
                    "No instrument descriptor in file.",
                    Category.Info,
                    Priority.None );

                return;
            }

            // copy metadata to site object
            site.InstrumentModel = "AS950";
            site.IsRainSupported = 0;
            // Firmware versions are formatted with the invariant culture rather than the
            // formatProvider passed in, so the stored strings do not depend on culture settings.
            site.BootVersion = instrumentDescriptor.BootFirmwareVersion.ToString( System.Globalization.CultureInfo.InvariantCulture );
            site.FirmwareVersion = instrumentDescriptor.ApplicationFirmwareVersion.ToString( System.Globalization.CultureInfo.InvariantCulture );
            // The descriptor's time zone id is mapped to the application's time zone type and
            // stored as that type's Int16 value.
            site.TimeZoneId = (Int16) Garlavia.Melmedor.AS950.Converters.TimeZoneConverter.GetTimeZoneType( instrumentDescriptor.TimeZoneId );
            site.ModemTypeId = 0;
            site.PercentDataLogUsed = instrumentDescriptor.DataLogPercentFull;

            // clear connected port to ensure a new record is not added to the primary key, bug-4851
            //
            site.Ports.Clear();

            // Port Sensor Information
            for ( Int32 portIndex = 0; portIndex < 2; portIndex++ )
            {
                // The loop reads exactly PortSensors[0] and PortSensors[1]. For portIndex 0 the
                // record gets PortNumber 1 and the common sensor type mapped from the first port
                // sensor; for portIndex 1 it gets PortNumber 2 and the second sensor.
                PortInformationRecord portInformation = new PortInformationRecord()
                {
                    PortNumber = (Byte) (1 + portIndex), // Port Number is between 1 and 2
                    ConnectedSensor = (Int16) AS950SensorTypes.GetCommonSensorType( instrumentDescriptor.PortSensors[portIndex] )
                };

                // Because Ports was cleared above, after this loop the Site holds exactly two port
                // records, one per port, whatever it held before.
                site.Ports.Add( portInformation );
            }

            return;
        }

        /// <summary>
        /// Merges each logged channel's readings into site.MeasurementData. For every channel it
        /// builds records from the file, optionally overwrites matching existing values, and
        /// registers the channel's display unit once. It then appends only records that
        /// MeasurementDataRecordComparer1 does not match to an existing record of that channel in
        /// the file's time range.
        /// </summary>
        private static void LoadMeasurementData( IFormatProvider formatProvider, Modbus.Garlavia.AS950.SiteFile.SiteFile as950File, Site site, Boolean overwriteExisting, ILoggerFacade appLogger )
        {
            // A null DataLog means the file has no measurement section. This is logged at Debug
            // level and the rest of the import continues.
            IDataLog dataLog = as950File.DataLog;
            if ( dataLog == null )
            {
                // no measurement data records in file
                Log( appLogger,
                    "No measurement data in file.",
                    Category.Debug,
                    Priority.None );

                return;
            }

            // cache results for file-relative lookups
            DateTime fileDataStart = dataLog.GetDataStartTime();
            // Start and end come from the data log as a whole, not per channel, so every channel's
            // existing records are compared against the same full file window.
            DateTime fileDataEnd = dataLog.GetDataEndTime();

            // A range whose end is before its start is rejected; a file whose readings all share
            // one timestamp is imported. A missing start or end, reported as DateTime.MinValue, is
            // rejected too.
            if ( fileDataStart == DateTime.MinValue || fileDataEnd == DateTime.MinValue || fileDataEnd < fileDataStart )
            {
                // no valid measurement date range
                //
                Log( appLogger,
                    "No measurement data records to import.",
                    Category.Debug,
                    Priority.None );

                return;
            }

            // cache site measurement data from database
            var localData = site.MeasurementData
                .Where( d => d.InstrumentTime >= fileDataStart && d.InstrumentTime <= fileDataEnd )
                .OrderBy( d => d.InstrumentTime )
                .ToList();

            // localData holds existing records of all channels between fileDataStart and
            // fileDataEnd, both ends included. The loop narrows it per channel, so stored records
            // outside the file's window are never updated or compared.
            foreach ( var loggedChanInfo in as950File.GetLoggedChannelInformation() )
            {
                // The converted channel type is the key used for filtering, for the new records'
                // ChannelTypeId and for the ChannelProperties check, each time through its Int16
                // value.
                var chanTypeId = ChannelTypeConverters.GetChannelType( loggedChanInfo );

                // Existing records of this channel inside the file's window; these are the only
                // records that the overwrite and the duplicate check below look at.
                var localDataByChannel = localData
                    .Where( c => c.ChannelTypeId == (Int16) chanTypeId )
                    .OrderBy( c => c.InstrumentTime )
                    .ToList();

                // copy the logged channel data to measurement data records
                var updatedData = new System.Collections.Generic.List<MeasurementDataRecord>();
                // Builds one MeasurementDataRecord per logged reading, keeping the file's order,
                // with DataValue converted to Double.
                for ( Int32 recordIndex = 0; recordIndex < loggedChanInfo.DataChannel.DataRecords.Count; recordIndex++ )
                {
                    var loggedData = loggedChanInfo.DataChannel.DataRecords[recordIndex];
                    updatedData.Add( new MeasurementDataRecord()
                    {
                        ChannelTypeId = (Int16) chanTypeId,
                        InstrumentTime = loggedData.RecordTime,
                        DataValue = (Double) loggedData.DataValue
                    } );
                }

                //handle overwriting existing
                if ( overwriteExisting && localDataByChannel.Any() )
                {
                    // overwrite existing values with the values from the file
                    foreach ( var source in localDataByChannel.Join( updatedData.AsEnumerable(), s => s.InstrumentTime, f => f.InstrumentTime, ( s, f ) => new { s, f } ) )
                    {
                        // Join pairs each existing record with every file record that has the same
                        // InstrumentTime, and updates the existing entity in place. Example: a
                        // stored 09:00 value of 1.5 and a file 09:00 value of 2.0 leave the stored
                        // record at 2.0. If the file held two 09:00 readings, the later one in
                        // file order is the value kept. Existing records with no file reading at
                        // their time are left untouched.
                        source.s.DataValue = source.f.DataValue;
                    }
                }

                // add channel properties
                // only if site.ChannelProperties doesn't already have the channel
                if ( site.ChannelProperties.All( cp => cp.ChannelTypeId != (Int16) chanTypeId ) )
                {
                    // Created once per channel type across imports, so an existing entry keeps its
                    // DisplayUnitId even if this file's UserUnit differs.
                    site.ChannelProperties.Add(
                        new ChannelPropertiesRecord() // if channel properties doesn't exist, create it
                        {
                            ChannelTypeId = (Int16) chanTypeId,
                            DisplayUnitId = (Int16) Garlavia.Melmedor.AS950.Converters.MeasurementUnitConverter.GetUnitType( loggedChanInfo.UserUnit )
                        } );
                }

                // Get the data that isn't already in the database
                //
                var results = updatedData.Except( localDataByChannel, new MeasurementDataRecordComparer1() ).ToList();

                // Add each new record to the site
                //
                foreach ( var rec in results )
                {
                    // results comes from Except, which also collapses file records the comparer
                    // considers equal to each other, so duplicate readings within one file are
                    // added at most once. With overwriteExisting set, whether a file record just
                    // copied onto an existing one is also appended depends on whether
                    // MeasurementDataRecordComparer1 treats that pair as equal.
                    site.MeasurementData.Add( rec );
                }

                // Logs the number of appended records for this channel; values overwritten in
                // place are not counted.
                Log( appLogger,
                    String.Format( formatProvider, "Imported {0} '{1}' records", results.Count(), chanTypeId.GetShortName() ),
                    Category.Debug,
                    Priority.None );
            }

            return;
        }

        /// <summary>
        /// Converts the file's event records into EventLogRecord entities and adds those that
        /// EventLogRecordComparer1 does not match to an existing site event in the file's time
        /// range. Event text has its line breaks turned into spaces, and the language is always
        /// recorded as en-US.
        /// </summary>
        private static void LoadEventLogData( IFormatProvider formatProvider, Modbus.Garlavia.AS950.SiteFile.SiteFile as950File, Site site, ILoggerFacade appLogger )
        {
            IEventLog as950EventLog = as950File.EventLog;
            if ( as950EventLog == null )
            {
                // no event log data records in file
                Log( appLogger,
                    "No event data in file.",
                    Category.Debug,
                    Priority.None );

                return;
            }

            // cache new event records from data file
            var fileEventRecords = new System.Collections.Generic.List<EventLogRecord>();
            foreach ( var as950EvtRec in as950EventLog.EventRecords )
            {
                var evtRec = new EventLogRecord()
                {
                    RecordTime = as950EvtRec.RecordTime,
                    EventTypeId = (Int16) as950EvtRec.EventId,
                    EventTypeText = NormalizeString( as950EvtRec.GetEventIdText() ),
                    LanguageId = (Int16) LanguageType.enUS,
                    EventData1 = String.Empty, // populated below
                    EventData2 = String.Empty, // populated below
                    Crc = (Int32) as950EvtRec.Crc,
                };

                // see if this record type has optional data
                String eventData1;
                String eventData2;

                // fetch optional properties for this events
                as950EvtRec.GetFormattedParameterDataStrings(out eventData1, out eventData2 );

                // Both out values are stored as returned, replacing the String.Empty placeholders
                // even for events that have no optional data.
                evtRec.EventData1 = eventData1;
                evtRec.EventData2 = eventData2;

                fileEventRecords.Add( evtRec );
            }

            // The log can exist but hold no records. Returning here also keeps Min and Max below
            // from running on an empty list, where they would throw InvalidOperationException.
            if ( !fileEventRecords.Any() )
            {
                // no event records to import
                Log( appLogger,
                    "No event records to import.",
                    Category.Debug,
                    Priority.None );

                return;
            }

            // cache file start/end dates for file-relative lookups
            DateTime fileStartTime = fileEventRecords.Min( r => r.RecordTime );
            // The window spans the earliest and latest times in the file regardless of record
            // order. For example, records at 10:00, 08:30 and 09:15 give a window from 08:30 to
            // 10:00, both ends included.
            DateTime fileEndTime = fileEventRecords.Max( r => r.RecordTime );

            // filter results to file date range
            var localData = site.EventLogData
                .Where( d => d.RecordTime >= fileStartTime && d.RecordTime <= fileEndTime )
                .OrderBy( d => d.RecordTime )
                .ToList();

            // remove duplicate data
            var results = fileEventRecords.Except( localData, new EventLogRecordComparer1() ).ToList();

            // Except yields each file record at most once and skips any that
            // EventLogRecordComparer1 equates with an existing record in the window. The OrderBy
            // above does not change which records are excluded.
            foreach ( var rec in results )
            {
                site.EventLogData.Add( rec );
            }

            Log( appLogger,
                String.Format( formatProvider, "Imported {0} event records", results.Count() ),
                Category.Debug,
                Priority.None );

            return;
        }

        /// <summary>
        /// Follows the same flow as the event loader for alarm records, mapping each file record's
        /// state, source, trigger and association through AlarmTypeConverters.
        /// </summary>
        private static void LoadAlarmLogData( IFormatProvider formatProvider, Modbus.Garlavia.AS950.SiteFile.SiteFile as950File, Site site, ILoggerFacade appLogger )
        {
            IAlarmLog as950AlarmLog = as950File.AlarmLog;
            if ( as950AlarmLog == null )
            {
                // no alarm log data records in file
                Log( appLogger,
                    "No alarm data in file.",
                    Category.Debug,
                    Priority.None );

                return;
            }

            // Cache new alarm records from data file
            var fileAlarmRecords = as950AlarmLog.AlarmRecords.Select( rec => new AlarmLogRecord()
                {
                    RecordTime = rec.RecordTime,
                    AlarmState = (Int16) AlarmTypeConverters.GetAlarmState( rec ),
                    AlarmSource = (Int16) AlarmTypeConverters.GetAlarmSource( rec ),
                    AlarmTrigger = (Int16) AlarmTypeConverters.GetAlarmTriggerType( rec ),
                    AlarmAssociation = AlarmTypeConverters.GetAlarmAssociation( rec ),
                    MeasurementValue = ( rec.AlarmType == Modbus.Garlavia.AS950.Enumerations.AlarmType.MeasurementAlarm ) ? (Single?) ( rec.AlarmDataValue ) : null,
                    BaseUnitId = ( rec.AlarmType == Modbus.Garlavia.AS950.Enumerations.AlarmType.MeasurementAlarm ) ? (Int16?) AlarmTypeConverters.GetAlarmBaseUnit( rec ) : null,
                    UserUnitId = ( rec.AlarmType == Modbus.Garlavia.AS950.Enumerations.AlarmType.MeasurementAlarm ) ? (Int16?) AlarmTypeConverters.GetAlarmUserUnit( rec ) : null,
                    Crc = (Int32) rec.Crc,
                } ).ToList();

            // MeasurementValue, BaseUnitId and UserUnitId in the projection above are set only for
            // MeasurementAlarm records and are null for every other alarm type. This empty check
            // also guards the Min and Max calls below.
            if ( !fileAlarmRecords.Any() )
            {
                // no alarm log data records in file
                Log( appLogger,
                    "No alarm records to import.",
                    Category.Debug,
                    Priority.None );

                return;
            }

            // cache file start/end dates for file-relative lookups
            DateTime fileStartTime = fileAlarmRecords.Min( r => r.RecordTime );
            // Existing alarms outside this window are never compared, so only alarms stored inside
            // it can suppress a file record.
            DateTime fileEndTime = fileAlarmRecords.Max( r => r.RecordTime );

            // filter results to file date range
            //
            var localData = site.AlarmLogData
                .Where( d => d.RecordTime >= fileStartTime && d.RecordTime <= fileEndTime )
                .OrderBy( d => d.RecordTime )
                .ToList();

            // Remove duplicate data already in the database.
            //
            var results = fileAlarmRecords.Except( localData, new AlarmLogRecordComparer1() ).ToList();

            // Adds the alarms that AlarmLogRecordComparer1 finds absent from the window; the count
            // logged below is this list's size.
            foreach ( var rec in results )
            {
                site.AlarmLogData.Add( rec );
            }

            Log( appLogger,
                String.Format( formatProvider, "Imported {0} alarm records", results.Count() ),
                Category.Debug,
                Priority.None );

            return;
        }

        /// <summary>
        /// Builds SampleLogRecord entities from the file's sample log and adds those that
        /// SampleLogRecordComparer1 does not find among the site's existing samples in the file's
        /// time span.
        /// </summary>
        private static void LoadSampleLogData( IFormatProvider formatProvider, Modbus.Garlavia.AS950.SiteFile.SiteFile as950File, Site site, ILoggerFacade appLogger )
        {
            ISampleLog as950SampleLog = as950File.SampleLog;
            if ( as950SampleLog == null )
            {
                // no sample log data records in file
                Log( appLogger,
                    "No sample data in file.",
                    Category.Debug,
                    Priority.None );

                return;
            }

            // cache new sample records from data file
            var fileSampleRecords = new System.Collections.Generic.List<SampleLogRecord>();
            foreach ( var as950SampleRec in as950SampleLog.SampleRecords )
            {
                // SampleStatus true maps to SampleType.Success and false to Failure.
                // CustomProgramName comes from GetCustomProgramString, which throws for any
                // program other than A or B. That exception ends the whole import, so sensor
                // diagnostics are not loaded for such a file.
                var sampleRec = new SampleLogRecord()
                {
                    RecordTime = as950SampleRec.RecordTime,
                    SampleTypeId = (Int16) ( as950SampleRec.SampleStatus ? SampleType.Success : SampleType.Failure ),
                    SampleTypeText = NormalizeString( as950SampleRec.GetSampleResultText() ),
                    LanguageId = (Int16) LanguageType.enUS,
                    SampleNumber = (Int32) as950SampleRec.SampleNumber,
                    BottleNumber = (Int16) as950SampleRec.BottleNumber,
                    CustomProgramName = GetCustomProgramString( as950SampleRec.CustomProgram ),
                    VolumeMl = (UInt32) as950SampleRec.VolumeMl,
                    Crc = (Int32) as950SampleRec.Crc,
                };

                fileSampleRecords.Add( sampleRec );
            }

            // As with events and alarms, this return comes before Min and Max, which cannot run on
            // an empty list.
            if ( !fileSampleRecords.Any() )
            {
                // no sample records to import
                Log( appLogger,
                    "No sample records to import.",
                    Category.Debug,
                    Priority.None );

                return;
            }

            // cache file start/end dates for file-relative lookups
            DateTime fileStartTime = fileSampleRecords.Min( r => r.RecordTime );
            DateTime fileEndTime = fileSampleRecords.Max( r => r.RecordTime );

            // filter results to file date range
            var localData = site.SampleLogData
                .Where( d => d.RecordTime >= fileStartTime && d.RecordTime <= fileEndTime )
                .OrderBy( d => d.RecordTime )
                .ToList();

            // remove duplicate data already in the database.
            var results = fileSampleRecords.Except( localData, new SampleLogRecordComparer1() ).ToList();

            // Adds the samples the comparer finds absent from the window, each at most once.
            foreach ( var rec in results )
            {
                site.SampleLogData.Add( rec );
            }

            Log( appLogger,
                String.Format( formatProvider, "Imported {0} sample records", results.Count() ),
                Category.Debug,
                Priority.None );

            return;
        }

        /// <summary>
        /// Turns the file log into SensorDiagnosticRecord entities, each holding one record
        /// serialized to XML and tagged with the AS950 instrument and a sensor type taken from the
        /// record type. Records that fail to serialize, or serialize to an empty string, are
        /// skipped. The rest are checked against the site's existing diagnostics in their time
        /// span, like the other logs.
        /// </summary>
        private static void LoadSensorDiagnosticData( IFormatProvider formatProvider, Modbus.Garlavia.AS950.SiteFile.SiteFile as950File, Site site, ILoggerFacade appLogger )
        {
            IFileLog as950SensorFileLog = as950File.FileLog;
            if ( as950SensorFileLog == null )
            {
                // no sensor diagnostic data records in file
                Log( appLogger,
                    "No sensor diagnostic data in file.",
                    Category.Debug,
                    Priority.None );

                return;
            }

            // cache new sensor diagnostic records from data file
            var fileSensorRecords = new System.Collections.Generic.List<SensorDiagnosticRecord>();
            // Each file log record is classified, serialized and filtered on its own, so a problem
            // with one record does not affect the others.
            foreach ( var as950FileLogRec in as950SensorFileLog.Records )
            {
                // the sensor type is kept for unsupported record types
                SensorType sensorType = SensorType.None;

                // Five module record types map to a SensorType. This mapping sets only the Sensor
                // column and does not decide whether a record is kept.
                switch ( as950FileLogRec.RecordType )
                {
                    case Modbus.Garlavia.AS950.Enumerations.FileLogRecordType.FlowSonarModuleRecord:
                        sensorType = SensorType.FlowSonar;
                        break;

                    case Modbus.Garlavia.AS950.Enumerations.FileLogRecordType.LevelSonarModuleRecord:
                        sensorType = SensorType.LevelSonar;
                        break;

                    case Modbus.Garlavia.AS950.Enumerations.FileLogRecordType.DopplerModuleRecord:
                        sensorType = SensorType.Velocity;
                        break;

                    case Modbus.Garlavia.AS950.Enumerations.FileLogRecordType.PressureTransducerModuleRecord:
                        sensorType = SensorType.PressureTransducer;
                        break;

                    case Modbus.Garlavia.AS950.Enumerations.FileLogRecordType.DataConcentratorModuleRecord:
                        sensorType = SensorType.MultipleElement;
                        break;

                    // Other record types are logged as a warning yet still go on to serialization.
                    // If that yields XML, they are stored with SensorType.None.
                    default:
                        Log( appLogger,
                            String.Format( formatProvider, "Sensor diagnostics not supported for: {0}", as950FileLogRec.RecordType ),
                            Category.Warn,
                            Priority.Medium );

                        break;
                }

                string xml;
                // A failing ToXml is caught per record, so one bad record costs only that record;
                // after a warning the loop continues with the next one.
                try
                {
                    xml = as950FileLogRec.ToXml( formatProvider );
                }
                catch ( Exception )
                {
                    Log( appLogger,
                        String.Format( formatProvider, "Cannot serialize sensor diagnostics for: {0}", as950FileLogRec.RecordType ),
                        Category.Warn,
                        Priority.Medium );

                    continue;
                }

                // An empty XML string counts as nothing to store, and the record is dropped
                // without a log message.
                if ( xml.Length > 0 )
                {
                    var sensorRec = new SensorDiagnosticRecord()
                    {
                        RecordTime = as950FileLogRec.RecordTime,
                        InstrumentId = (Int16) InstrumentType.AS950,
                        Sensor = (Int16) sensorType,
                        Data = xml,
                    };

                    fileSensorRecords.Add( sensorRec );
                }
            }

            // Also guards the Min and Max calls below against an empty list when every record was
            // skipped.
            if ( !fileSensorRecords.Any() )
            {
                // no sensor diagnostic records to import
                Log( appLogger,
                    "No sensor diagnostic records to import.",
                    Category.Debug,
                    Priority.None );

                return;
            }

            // cache file start/end dates for file-relative lookups
            DateTime fileStartTime = fileSensorRecords.Min( r => r.RecordTime );
            DateTime fileEndTime = fileSensorRecords.Max( r => r.RecordTime );

            // filter results to file date range
            var localSensorData = site.SensorDiagnosticData
                .Where( d => d.RecordTime >= fileStartTime && d.RecordTime <= fileEndTime )
                .OrderBy( d => d.RecordTime )
                .ToList();

            // remove duplicate data already in the database
            var results = fileSensorRecords.Except( localSensorData, new SensorDiagnosticRecordComparer1() ).ToList();

            // Adds the diagnostics that SensorDiagnosticRecordComparer1 finds absent from the
            // window.
            foreach ( var rec in results )
            {
                site.SensorDiagnosticData.Add( rec );
            }

            Log( appLogger,
                String.Format( formatProvider, "Imported {0} sensor diagnostic records", results.Count() ),
                Category.Debug,
                Priority.None );

            return;
        }

        /// <summary>
        /// Normalize the source string to change line-ending format from "CR LF" to " " format.
        /// </summary>
        /// <param name="source">Represents the source string.</param>
        /// <returns>Represents the normalized string.</returns>
        /// <remarks>The source string is not tested for null. If exception is thrown by this method, the issue is with the 'source' - null or not.</remarks>
        private static String NormalizeString( String source )
        {
            // Each CR and each LF is replaced separately, so a CR LF pair becomes two spaces:
            // "Line1\r\nLine2" yields "Line1  Line2", and the string's length never changes.
            return source
                .Replace( '\r', ' ' )
                .Replace( '\n', ' ' );
        }
        #endregion

        #region Util Methods: Logging, Repository, Culture-Related/CustomProgramA/B
        /// <summary>
        /// Central logging helper. A null logger makes every call a no-op, which is how the
        /// three-argument LoadFile imports without logging.
        /// </summary>
        private static void Log( ILoggerFacade appLogger, String message, Category category, Priority priority )
        {
            if ( appLogger != null )
            {
                appLogger.Log( message, category, priority );
            }

            return;
        }

        /// <summary>
        /// Looks up the AS950 Site matching both siteId and serialNumber, and treats an
        /// InvalidOperationException from GetSingle as no match. The only call here passes
        /// createNew true, so a missing site is added through AddEntity and that new entity is
        /// returned. With createNew false the result would be null.
        /// </summary>
        private static Site GetSite( IFormatProvider formatProvider, IRepositoryManager repositoryMgr, String siteId, String serialNumber, Boolean createNew, ILoggerFacade appLogger )
        {
            try
            {
                return repositoryMgr.Sites.GetSingle( s => s.SiteId == siteId && s.InstrumentSerialNumber == serialNumber && s.InstrumentTypeId == (Int16) InstrumentType.AS950 );
            }
            catch ( InvalidOperationException )
            {
                // no existing AS950 with the specified Site Id and Serial Number,
                //
                Log( appLogger,
                    String.Format( formatProvider, "Instrument: {0} Site: {1} with Serial #: {2} does not exist in the repository manager.", "AS950", siteId, serialNumber ),
                    Category.Debug,
                    Priority.None );

                // Create the site if this option is enabled.
                //
                if ( createNew )
                {
                    // create a new site if site doesn't exist
                    return repositoryMgr.Sites.AddEntity( new Site { SiteId = siteId, InstrumentTypeId = (Int16) InstrumentType.AS950, InstrumentSerialNumber = serialNumber } );
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps the sample's custom program to its resource string. Any value other than
        /// CustomProgramA or CustomProgramB throws ArgumentOutOfRangeException, which LoadFile
        /// wraps in AS950Exception.
        /// </summary>
        private static String GetCustomProgramString( Modbus.Garlavia.AS950.SampleLog.CustomProgramEnum customProgramEnum )
        {
            switch ( customProgramEnum )
            {
                case Modbus.Garlavia.AS950.SampleLog.CustomProgramEnum.CustomProgramA:
                    return Garlavia.Melmedor.Infrastructure.Properties.Resources.AS950_DataFiles_AS950DataFileLoader_CustomProgramA;

                case Modbus.Garlavia.AS950.SampleLog.CustomProgramEnum.CustomProgramB:
                    return Garlavia.Melmedor.Infrastructure.Properties.Resources.AS950_DataFiles_AS950DataFileLoader_CustomProgramB;

                default:
                    throw new ArgumentOutOfRangeException( "customProgramEnum" );
            }
        }
        #endregion

        #endregion
    }
}

// Stand-in for the host program's record comparers (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.Collections.Generic;

namespace Garlavia.Melmedor.DataModel.Comparers
{
    /// <summary>
    /// Base of the *Comparer1 classes: two records are the same when their key fields are equal.
    /// </summary>
    public abstract class KeyComparer<T> : IEqualityComparer<T> where T : class
    {
        protected abstract object Key(T record);

        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return Key(x).Equals(Key(y));
        }

        public int GetHashCode(T obj)
        {
            return obj == null ? 0 : Key(obj).GetHashCode();
        }
    }

    /// <summary>Same channel, same instrument time.</summary>
    public class MeasurementDataRecordComparer1 : KeyComparer<MeasurementDataRecord>
    {
        protected override object Key(MeasurementDataRecord r) { return Tuple.Create(r.ChannelTypeId, r.InstrumentTime); }
    }

    /// <summary>Same time, same event id.</summary>
    public class EventLogRecordComparer1 : KeyComparer<EventLogRecord>
    {
        protected override object Key(EventLogRecord r) { return Tuple.Create(r.RecordTime, r.EventTypeId); }
    }

    /// <summary>Same time, state, source, trigger and association.</summary>
    public class AlarmLogRecordComparer1 : KeyComparer<AlarmLogRecord>
    {
        protected override object Key(AlarmLogRecord r) { return Tuple.Create(r.RecordTime, r.AlarmState, r.AlarmSource, r.AlarmTrigger, r.AlarmAssociation); }
    }

    /// <summary>Same time, sample number and bottle.</summary>
    public class SampleLogRecordComparer1 : KeyComparer<SampleLogRecord>
    {
        protected override object Key(SampleLogRecord r) { return Tuple.Create(r.RecordTime, r.SampleNumber, r.BottleNumber); }
    }

    /// <summary>Same time, instrument and sensor.</summary>
    public class SensorDiagnosticRecordComparer1 : KeyComparer<SensorDiagnosticRecord>
    {
        protected override object Key(SensorDiagnosticRecord r) { return Tuple.Create(r.RecordTime, r.InstrumentId, r.Sensor); }
    }
}

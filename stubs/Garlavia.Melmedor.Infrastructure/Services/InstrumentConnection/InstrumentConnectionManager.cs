// Stand-in for the host program's instrument connection manager (Garlavia.Melmedor.Infrastructure); not the real one.
using System.ComponentModel;
using System.ComponentModel.Composition;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Drivers;

namespace Garlavia.Melmedor.Infrastructure.Services.InstrumentConnection
{
    /// <summary>
    /// The instrument the host works with, and its connect state.
    /// </summary>
    public interface IInstrumentConnectionManager : INotifyPropertyChanged
    {
        /// <summary>The host sets this to the instrument it connects; null when there is none.</summary>
        IInstrument Instrument { get; set; }

        ConnectState ConnectState { get; }
    }

    /// <summary>
    /// Follows the current instrument: ConnectState mirrors the instrument's and changes are
    /// raised on the thread that raised the instrument's change.
    /// </summary>
    [Export(typeof(IInstrumentConnectionManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class InstrumentConnectionManager : IInstrumentConnectionManager
    {
        private IInstrument _instrument;
        private ConnectState _connectState;

        public event PropertyChangedEventHandler PropertyChanged;

        public IInstrument Instrument
        {
            get
            {
                return _instrument;
            }
            set
            {
                if (ReferenceEquals(value, _instrument))
                {
                    return;
                }

                if (_instrument != null)
                {
                    _instrument.PropertyChanged -= OnInstrumentPropertyChanged;
                }

                _instrument = value;
                if (_instrument != null)
                {
                    _instrument.PropertyChanged += OnInstrumentPropertyChanged;
                }

                OnPropertyChanged("Instrument");
                ConnectState = _instrument != null ? _instrument.ConnectState : ConnectState.Disconnected;
            }
        }

        public ConnectState ConnectState
        {
            get
            {
                return _connectState;
            }
            private set
            {
                if (value == _connectState)
                {
                    return;
                }

                _connectState = value;
                OnPropertyChanged("ConnectState");
            }
        }

        private void OnInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == _instrument && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ConnectState"))
            {
                ConnectState = _instrument.ConnectState;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

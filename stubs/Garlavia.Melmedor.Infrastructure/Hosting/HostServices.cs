// Stand-in for the host program's shared services (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;

namespace Garlavia.Melmedor.Infrastructure.Hosting
{
    /// <summary>
    /// Writes each entry to System.Diagnostics.Trace.
    /// </summary>
    [Export(typeof(ILoggerFacade))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TraceLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
        {
            Trace.WriteLine(string.Format("{0:HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, category, priority, message));
        }
    }

    /// <summary>
    /// The host's one event aggregator.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HostEvents
    {
        public HostEvents()
        {
            EventAggregator = new EventAggregator();
        }

        [Export(typeof(IEventAggregator))]
        public IEventAggregator EventAggregator { get; private set; }
    }

    /// <summary>
    /// Which view the host's main window shows. The command that shows the data view is exported
    /// as "MainView_Data", the name drivers give as DriverInformation.DefaultView.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MainViewSelector : INotifyPropertyChanged
    {
        public const string DataView = "MainView_Data";

        private string _currentView;

        public MainViewSelector()
        {
            ShowDataViewCommand = new DelegateCommand(() => CurrentView = DataView);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string CurrentView
        {
            get
            {
                return _currentView;
            }
            private set
            {
                _currentView = value;
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("CurrentView"));
                }
            }
        }

        [Export(DataView, typeof(ICommand))]
        public ICommand ShowDataViewCommand { get; private set; }
    }
}

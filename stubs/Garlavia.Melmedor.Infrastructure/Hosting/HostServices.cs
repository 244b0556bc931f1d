// Stand-in for the host program's shared services (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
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
    [Export(typeof(IEventAggregator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HostEvents : EventAggregator
    {
    }

    /// <summary>
    /// Which view the host's main window shows. The command that shows the data view is exported
    /// as "MainView_Data", the name drivers give as DriverInformation.DefaultView.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MainViewSelector
    {
        private const string DataView = "MainView_Data";

        public MainViewSelector()
        {
            ShowDataViewCommand = new DelegateCommand(() => CurrentView = DataView);
        }

        public string CurrentView { get; private set; }

        [Export(DataView, typeof(ICommand))]
        public ICommand ShowDataViewCommand { get; private set; }
    }
}

/*
 * A WPF user control, exported through MEF as a non-shared connect-settings view, creates its own
 * view model in the constructor and makes it the DataContext. When the view model raises
 * SettingsChanged, the control raises PropertyChanged for CanConnect, so bound consumers re-query
 * the view model's CanConnect(). Disposing the control disposes the view model held in
 * DataContext.
 */
using System;
using System.Windows.Controls;
using Garlavia.Melmedor.Infrastructure.Dialogs.ConnectInstrument;
using Garlavia.Melmedor.Infrastructure.Instruments;
using System.ComponentModel.Composition;
using Garlavia.Melmedor.AS950;

namespace Garlavia.Melmedor.AS950.Dialogs.ConnectDialog
{
    /// <summary>
    /// Interaction logic for ConnectAS950DialogView.xaml
    /// </summary>
    [Export("Connect_AS950_Dialog_View", typeof(IInstrumentConnectSettingsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ConnectAS950DialogView : UserControl, IInstrumentConnectSettingsView, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Same string as the Export contract name above.
        /// </summary>
        public const string ViewName = "Connect_AS950_Dialog_View";

        public ConnectAS950DialogView()
        {
            InitializeComponent();

            var viewModel = new ConnectAS950DialogViewModel();
            // Subscribing here is what makes CanConnect change notifications reach listeners on
            // this control.
            viewModel.SettingsChanged += OnSettingsChanged;
            DataContext = viewModel;
        }

        public ConnectAS950DialogViewModel ViewModel
        {
            get
            {
                // Yields null if DataContext has been replaced with an object of another type.
                return DataContext as ConnectAS950DialogViewModel;
            }
        }

        public bool CanConnect
        {
            get { return ViewModel.CanConnect(); }
        }

        private void OnSettingsChanged(object sender, EventArgs args)
        {
            OnPropertyChanged("CanConnect");
        }

        #region IDispose

        protected bool Disposed
        {
            get;
            set;
        }

        ~ConnectAS950DialogView()
        {
            // The finalizer passes false, so the managed view model is not touched during
            // finalization.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer no longer runs.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    var viewModel = DataContext as ConnectAS950DialogViewModel;
                    if (viewModel != null)
                    {
                        viewModel.Dispose();
                    }
                }
            }

            // Set on every call, so later Dispose calls skip the view model disposal.
            Disposed = true;
        }

        #endregion

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps the null check and the invocation on the same
            // delegate.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }
            handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

// Stand-in for the host program's ViewModelBase (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Garlavia.Melmedor.Infrastructure.ViewModels
{
    /// <summary>
    /// Base of view models: property change notification, weak event listening, disposal, and a
    /// request to the view to close its window.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IWeakEventListener, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by DoCloseWindow; the view that shows this view model closes its window.
        /// </summary>
        public event EventHandler<EventArgs<bool>> CloseWindowEvent;

        protected bool Disposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Listeners registered through a WeakEventManager arrive here; the base handles nothing.
        /// </summary>
        public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            return false;
        }

        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void DoCloseWindow()
        {
            var handler = CloseWindowEvent;
            if (handler != null)
            {
                handler(this, new EventArgs<bool>(true));
            }
        }

        /// <summary>
        /// The application's active window, else its main window; null without an application.
        /// Call on the UI thread.
        /// </summary>
        protected static Window GetTopWindow()
        {
            var application = Application.Current;
            if (application == null)
            {
                return null;
            }

            return application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
        }
    }
}

// Stand-in for iTuner's UsbManager (iTuner); not the real one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace iTuner
{
    public enum UsbStateChange
    {
        InstallComplete,
        Uninstalled
    }

    /// <summary>
    /// A USB disk. Name is its drive, the root folder of its files.
    /// </summary>
    public class UsbDisk
    {
        public UsbDisk(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class UsbStateChangedEventArgs : EventArgs
    {
        public UsbStateChangedEventArgs(UsbStateChange state, UsbDisk disk)
        {
            State = state;
            Disk = disk;
        }

        public UsbStateChange State { get; private set; }
        public UsbDisk Disk { get; private set; }
    }

    /// <summary>
    /// Reports USB disks. The disks are the sub-folders of the folder named by the environment
    /// variable AS950_USB_DISKS_ROOT (none when it is unset); the folder is polled and
    /// StateChanged is raised, on a timer thread, when a disk folder appears or goes.
    /// </summary>
    public class UsbManager
    {
        public const string DisksRootVariable = "AS950_USB_DISKS_ROOT";
        private const int PollInterval = 250;

        private readonly Timer _timer;
        private readonly object _lock = new object();
        private HashSet<string> _disks;

        public UsbManager()
        {
            _disks = new HashSet<string>(ReadDisks());
            _timer = new Timer(Poll, null, PollInterval, PollInterval);
        }

        public event Action<UsbStateChangedEventArgs> StateChanged;

        public IEnumerable<UsbDisk> GetAvailableDisks()
        {
            return ReadDisks().Select(name => new UsbDisk(name)).ToList();
        }

        private static IEnumerable<string> ReadDisks()
        {
            string root = Environment.GetEnvironmentVariable(DisksRootVariable);
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                return new string[0];
            try
            {
                return Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal).ToList();
            }
            catch (IOException)
            {
                return new string[0];
            }
        }

        private void Poll(object state)
        {
            if (!Monitor.TryEnter(_lock))
                return;
            try
            {
                var now = new HashSet<string>(ReadDisks());
                var gone = _disks.Where(d => !now.Contains(d)).ToList();
                var added = now.Where(d => !_disks.Contains(d)).ToList();
                _disks = now;
                foreach (string name in gone)
                    Raise(UsbStateChange.Uninstalled, name);
                foreach (string name in added)
                    Raise(UsbStateChange.InstallComplete, name);
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        private void Raise(UsbStateChange change, string name)
        {
            var handler = StateChanged;
            if (handler != null)
                handler(new UsbStateChangedEventArgs(change, new UsbDisk(name)));
        }
    }
}

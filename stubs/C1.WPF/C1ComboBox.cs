// Stand-in for ComponentOne's C1ComboBox (C1.WPF); not the real one.
using System;
using System.Windows.Controls;

namespace C1.WPF
{
    /// <summary>
    /// Old and new value of a changed property.
    /// </summary>
    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public PropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    /// <summary>
    /// A combo box that reports each change of SelectedItem through SelectedItemChanged.
    /// </summary>
    public class C1ComboBox : ComboBox
    {
        public event EventHandler<PropertyChangedEventArgs<object>> SelectedItemChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            object oldItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
            var handler = SelectedItemChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs<object>(oldItem, SelectedItem));
        }
    }
}

// Stand-in for ComponentOne's C1ComboBox (C1.WPF); not the real one.
using System;
using System.Windows.Controls;

namespace C1.WPF
{
    public class PropertyChangedEventArgs<T> : EventArgs
    {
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
            var handler = SelectedItemChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs<object>());
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace App
{
    public sealed partial class ItemListView : UserControl
    {
        private ObservableCollection<ProcessPanel> _items;

        public ItemListView()
        {
            InitializeComponent();
            Items = new ObservableCollection<ProcessPanel>();
        }

        /// <summary>
        /// Setting a new collection rebuilds the panel's children from it, then follows its Add and
        /// Remove events so the panel stays in step.
        /// </summary>
        public ObservableCollection<ProcessPanel> Items
        {
            get => _items;
            set
            {
                if (_items == value)
                    return;

                itemsPanel.Children.Clear();

                // A null value throws here, before any field is set.
                foreach (ProcessPanel item in value)
                {
                    itemsPanel.Children.Add(item);
                }

                _items = value;
                // The handler is attached once per assignment and the previous collection's
                // handler stays attached.
                _items.CollectionChanged += _items_CollectionChanged;
            }
        }

        private void _items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only the first new item is added, always at the end of the panel, so a
                    // multi-item add or an insert in the middle leaves the panel out of order.
                    var added = e.NewItems[0] as ProcessPanel;
                    itemsPanel.Children.Add(added);
                    return;
                case NotifyCollectionChangedAction.Remove:
                    // Relies on panel children matching collection order one to one; move, replace
                    // and reset fall through below and change nothing.
                    itemsPanel.Children.RemoveAt(e.OldStartingIndex);
                    return;
                default:
                    return;
            }
        }
    }
}

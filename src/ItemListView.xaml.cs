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

                // The previous collection's handler is detached, so only the new one alters the panel.
                if (_items != null)
                    _items.CollectionChanged -= _items_CollectionChanged;
                _items = value;
                _items.CollectionChanged += _items_CollectionChanged;
            }
        }

        private void _items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // ObservableCollection adds one item at a time; it goes in at the same index.
                    var added = e.NewItems[0] as ProcessPanel;
                    itemsPanel.Children.Insert(e.NewStartingIndex, added);
                    return;
                case NotifyCollectionChangedAction.Remove:
                    // Relies on panel children matching collection order one to one; move, replace
                    // and reset fall through below and rebuild the panel from the collection.
                    itemsPanel.Children.RemoveAt(e.OldStartingIndex);
                    return;
                default:
                    itemsPanel.Children.Clear();
                    foreach (ProcessPanel item in _items)
                    {
                        itemsPanel.Children.Add(item);
                    }
                    return;
            }
        }
    }
}

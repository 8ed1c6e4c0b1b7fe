/*
 * A control that lists a ProcessInfo collection as small grey text lines. It builds one row per
 * item, up to seven, and adds an "Etc..." row when there are more. The rows are built in the
 * dependency property's change callback, so they are only rebuilt when a different collection is
 * assigned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace App
{
    public sealed partial class ProcessSummaryView : UserControl
    {
        public ProcessSummaryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null default means the panel starts empty, and OnItemsChanged runs on each new value,
        /// whether set from code or through a binding.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ObservableCollection<ProcessInfo>), typeof(ProcessSummaryView), new PropertyMetadata(null, OnItemsChanged));

        public ObservableCollection<ProcessInfo> Items
        {
            get => (ObservableCollection<ProcessInfo>)GetValue(ItemsProperty);
            set
            {
                // WPF bindings write through SetValue directly and skip this setter, so any logic
                // belongs in OnItemsChanged.
                SetValue(ItemsProperty, value);
            }
        }

        private static void OnItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ProcessSummaryView list = sender as ProcessSummaryView;
            // Clearing first means assigning null, or any value that is not a ProcessInfo
            // collection, leaves the panel empty.
            list.itemsPanel.Children.Clear();

            if (e.NewValue is ObservableCollection<ProcessInfo> newDataItems)
            {
                for(int i = 0; i < newDataItems.Count; ++i)
                {
                    // This caps the list at seven rows: with ten items, indices 0 to 6 are shown.
                    if (i >= 7)
                        break;

                    var txtBlock = new TextBlock();
                    txtBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    txtBlock.Foreground = new SolidColorBrush(Color.FromRgb(143, 143, 143));
                    txtBlock.FontSize = 11;
                    txtBlock.Text = newDataItems[i].ToString();
                    list.itemsPanel.Children.Add(txtBlock);
                }

                // With exactly seven items no "Etc..." row is added, so eight or more items give
                // seven rows plus "Etc...".
                if(newDataItems.Count > 7)
                {
                    var txtBlock = new TextBlock();
                    txtBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    txtBlock.Foreground = new SolidColorBrush(Color.FromRgb(143, 143, 143));
                    txtBlock.FontSize = 11;
                    txtBlock.Text = "Etc...";
                    list.itemsPanel.Children.Add(txtBlock);
                }
            }
        }
    }
}

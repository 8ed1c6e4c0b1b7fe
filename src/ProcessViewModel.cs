/*
 * A view model for one process that holds its display fields and its child window list. Only
 * ChildWindows raises PropertyChanged, so bindings only refresh for a new child-window collection.
 * The other properties keep whatever value was last set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Media;

namespace App
{
    public sealed class ProcessViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<ProcessInfo> childWindows;

        public Process AssociatedProcess { get; set; }
        public string ProcessOwnerName { get; set; }
        public ImageSource ProcessImage { get; set; }
        public Bitmap ProcessIcon { get; set; }
        public string ProcessName { get; set; }
        public string MainWindowTitle { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<ProcessInfo> ChildWindows
        {
            get
            {
                return childWindows;
            }
            set
            {
                // The check compares references, so assigning the same collection instance again
                // raises no notification.
                if (childWindows != value)
                {
                    childWindows = value;
                    InvokePropertyChanged("ChildWindows");
                }
            }
        }

        /// <summary>
        /// The null check means raising a change with no subscribers does nothing instead of
        /// throwing.
        /// </summary>
        void InvokePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

/*
 * A Button subclass whose constructor only loads its markup-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace App
{
    public sealed partial class CommandButton : Button
    {
        public CommandButton()
        {
            InitializeComponent();
        }
    }
}

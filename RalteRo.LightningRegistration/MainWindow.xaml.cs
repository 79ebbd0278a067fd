/*
 * Builds the main window and writes the executing assembly's version into MetaBlock, which is made
 * visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalteRo.LightningRegistration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        public MainWindow()
        {
            InitializeComponent();

            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string m = v.ToString();
            bool dirty = false;
            string info = String.Format("{0} {1}", dirty ? "DEBUG" : "", m);
            MetaBlock.Visibility = Visibility.Visible;
            MetaBlock.Text = info;
            if (dirty)
                MetaBlock.Background = new LinearGradientBrush(
                    Color.FromArgb(100, 255, 100, 100), Color.FromArgb(100, 255, 150, 150), 45);
        }
    }
}

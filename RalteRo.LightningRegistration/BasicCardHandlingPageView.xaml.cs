/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace RalteRo.LightningRegistration
{
    /// <summary>
    /// Interaction logic for BasicCardHandlingPage.xaml
    /// </summary>
    public partial class BasicCardHandlingPageView : UserControl
    {
        public BasicCardHandlingPageView()
        {
            // Builds the XAML-declared child elements, which do not exist until this call.
            InitializeComponent();
        }
    }
}

/*
 * WPF user control whose constructor only loads the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace RalteRo.LightningRegistration
{
    public partial class CreateReportPageView : UserControl
    {
        public CreateReportPageView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the reject-card page; InitializeComponent builds its XAML-declared controls.
 */
using System.Windows.Controls;

namespace RalteRo.LightningRegistration
{
    public partial class RejectCardPageView : UserControl
    {
        public RejectCardPageView()
        {
            InitializeComponent();
        }
    }
}

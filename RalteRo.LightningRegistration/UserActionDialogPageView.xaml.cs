/*
 * Code-behind for the user-action dialog; InitializeComponent builds its XAML-declared controls.
 */
using System.Windows.Controls;

namespace RalteRo.LightningRegistration
{
    public partial class UserActionDialogPageView : UserControl
    {
        public UserActionDialogPageView()
        {
            InitializeComponent();
        }
    }
}

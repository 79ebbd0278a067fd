/*
 * Code-behind for the report-archive page; InitializeComponent builds its XAML-declared controls.
 */
using System.Windows.Controls;

namespace RalteRo.LightningRegistration
{
    public partial class ReportArchivePageView : UserControl
    {
        public ReportArchivePageView()
        {
            InitializeComponent();
        }
    }
}

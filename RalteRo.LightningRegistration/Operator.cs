/*
 * Reports the operator's identity as the user name of the current Windows session.
 */
using System.Windows.Forms;

namespace RalteRo.LightningRegistration
{
    static class Operator
    {
        public static string Id
        {
            get
            {
                return  SystemInformation.UserName;
            }
        }        
    }
}

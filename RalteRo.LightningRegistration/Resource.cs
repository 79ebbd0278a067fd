/*
 * Fetches an application-wide WPF resource by key; FindResource throws if no key matches.
 */
using System.Windows;


namespace RalteRo.LightningRegistration
{
    static class Resource
    {
        public static object Get(string identifier)
        {
            return Application.Current.FindResource(identifier);
        }
    }
}

using System.Resources;
using System.Windows;

namespace RalteRo.LightningRegistration
{
    /// <summary>
    /// Styles come from the application's resources; the localized strings from Configuration.resx.
    /// </summary>
    static class Configuration
    {
        static readonly ResourceManager locals = new ResourceManager(typeof(Configuration));

        public static Style Style(string name)
        {
            return (Style)Resource.Get(name);
        }

        public static string Locals(string key)
        {
            return locals.GetString(key);
        }

        /// <summary>
        /// Shown in place of a value that is missing.
        /// </summary>
        public static string Unavailable
        {
            get { return Locals("Unavailable"); }
        }
    }
}

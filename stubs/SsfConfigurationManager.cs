// Stand-in for HP.SSF.Common.SsfConfigurationManager, the settings of an outside support framework
// that can't be had here: it hands on to the application's own configuration file.
using System.Collections.Specialized;
using System.Configuration;

namespace HP.SSF.Common
{
    /// <summary>
    /// Settings of the harvesters.
    /// </summary>
    public static class SsfConfigurationManager
    {
        /// <summary>
        /// The appSettings of the application's configuration file.
        /// </summary>
        public static NameValueCollection AppSettings
        {
            get { return ConfigurationManager.AppSettings; }
        }
    }
}

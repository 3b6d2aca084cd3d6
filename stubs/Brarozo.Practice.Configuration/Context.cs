// Stand-in for the practice configuration product (Brarozo.Practice.Configuration): where the practice's configuration files live.
using System;

namespace Brarozo.Practice.Configuration
{
    /// <summary>The practice's configuration context.</summary>
    public class Context
    {
        /// <summary>The configuration folder: the BRAROZO_CONFIG_FOLDER setting, else the application's folder.</summary>
        public string ConfigurationFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("BRAROZO_CONFIG_FOLDER");
                return string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') : folder;
            }
        }
    }
}

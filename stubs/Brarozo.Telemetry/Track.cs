// Stand-in for Brarozo.Telemetry.dll, the suite's telemetry service (an outside product).
// It records what it is told, one line each, in the file that the BRAROZO_TELEMETRY_LOG setting names;
// without that setting it has nowhere to record and reports itself disabled.
using System;
using System.IO;

namespace Brarozo.Telemetry.API
{
    /// <summary>The product whose use is tracked.</summary>
    public sealed class ProductInfo
    {
        /// <summary>Creates the record of a product name and version.</summary>
        public ProductInfo(string name, string version)
        {
            Name = name;
            Version = version;
        }

        /// <summary>The product's name.</summary>
        public string Name { get; }

        /// <summary>The product's version.</summary>
        public string Version { get; }
    }

    /// <summary>Starts and stops the tracking of a product session.</summary>
    public static class Track
    {
        /// <summary>True when the service has a log to record to.</summary>
        public static bool IsEnabled => !string.IsNullOrEmpty(LogPath);

        private static string LogPath => Environment.GetEnvironmentVariable("BRAROZO_TELEMETRY_LOG");

        /// <summary>Records the start of a session of the product.</summary>
        public static void Start(ProductInfo product)
        {
            Record("start " + product.Name + " " + product.Version);
        }

        /// <summary>Records the end of the session.</summary>
        public static void Stop()
        {
            Record("stop");
        }

        private static void Record(string line)
        {
            File.AppendAllText(LogPath, line + Environment.NewLine);
        }
    }
}

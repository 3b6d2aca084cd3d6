using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers
{
    /// <summary>
    /// The practice data file that the data access wrappers read and write (schema: PracticeData.xsd).
    /// Its path comes from the setting BRAROZO_PRACTICE_DATA (an environment variable).
    /// </summary>
    internal static class PracticeData
    {
        /// <summary>The setting that names the practice data file.</summary>
        public const string PathSetting = "BRAROZO_PRACTICE_DATA";

        /// <summary>
        /// One lock covers loads and saves within this process. It is re-entrant, so Update can
        /// call Load while holding it.
        /// </summary>
        private static readonly object _lock = new object();
        private static XmlSchemaSet _schemas;

        /// <summary>The practice data file named by the setting.</summary>
        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(PathSetting);
                if (string.IsNullOrEmpty(path))
                {
                    // Read on every access, so a changed variable takes effect at the next load.
                    throw new ApplicationException("The practice data file is not set: set " + PathSetting + " to its path.");
                }
                return path;
            }
        }

        /// <summary>Loads the practice data file and checks it against its schema.</summary>
        public static XDocument Load()
        {
            lock (_lock)
            {
                XDocument doc = XDocument.Load(FilePath);
                // The first message from validation aborts the load, naming the file's path.
                doc.Validate(Schemas(), (s, e) => { throw new ApplicationException("Practice data file " + FilePath + ": " + e.Message); });
                return doc;
            }
        }

        /// <summary>Applies a change to the practice data file and saves it; returns the saved data.</summary>
        public static XDocument Update(Action<XElement> change)
        {
            lock (_lock)
            {
                // Reads the file fresh inside the lock so the change applies to what is on disk;
                // the whole file is then rewritten.
                XDocument doc = Load();
                change(doc.Root);
                doc.Save(FilePath);
                return doc;
            }
        }

        /// <summary>A practice setting (an attribute of the Practice element), or null.</summary>
        public static string Setting(string name)
        {
            // Loads and validates the whole file on every call.
            return (string)Load().Root.Element("Practice").Attribute(name);
        }

        /// <summary>Reads a date attribute (yyyy-MM-dd); a missing or empty one is the zero date.</summary>
        public static DateTime Date(XElement element, string name)
        {
            string value = element == null ? null : (string)element.Attribute(name);
            // A null element also gives the zero date. Any text not exactly in yyyy-MM-dd form
            // throws FormatException.
            return string.IsNullOrEmpty(value) ? BRAROZO.ZeroDate : DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>Writes a date as the file keeps it.</summary>
        public static string Text(DateTime date)
        {
            // Invariant culture keeps the text independent of the user's culture and calendar.
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static XmlSchemaSet Schemas()
        {
            // Built once; only Load calls this, and always inside the lock.
            if (_schemas == null)
            {
                XmlSchemaSet set = new XmlSchemaSet();
                Assembly assembly = typeof(PracticeData).Assembly;
                foreach (string name in assembly.GetManifestResourceNames())
                {
                    // Every embedded resource whose name ends in PracticeData.xsd is added,
                    // whatever its folder prefix.
                    if (name.EndsWith("PracticeData.xsd", StringComparison.Ordinal))
                    {
                        using (Stream stream = assembly.GetManifestResourceStream(name))
                        {
                            set.Add(null, XmlReader.Create(stream));
                        }
                    }
                }
                _schemas = set;
            }
            return _schemas;
        }
    }
}

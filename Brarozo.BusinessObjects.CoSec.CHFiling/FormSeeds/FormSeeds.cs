using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmission;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.FormSeeds
{
    /// <summary>
    /// Builds the seed of a form document: the named fields a document template is filled with.
    /// </summary>
    public class FormSeeds
    {
        /// <summary>
        /// The seed XML of the form: &lt;FormSeed form="" package=""&gt; with one &lt;Field name=""&gt; per value of the form
        /// submission (or printed document) XML, its header and its form details (the element's name; its parent's name
        /// in front when another field has that name already, a number behind a repeat), and the practice, client and event.
        /// The authentication code is left out. Dates are written dd/MM/yyyy, true/false as Yes/No.
        /// </summary>
        public string GetFormSeed(string xml, Forms formType, ref BRAROZO brarozo, SoftwarePackage package)
        {
            // The form identifier and package go on the root, so one seed string says which form
            // and package it belongs to.
            XElement seed = new XElement("FormSeed", new XAttribute("form", FormSubmissionGenerator.FormIdentifier(formType)), new XAttribute("package", package));
            Dictionary<string, string> paths = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(xml))
            {
                XElement submission = XElement.Parse(xml);
                AddField(seed, paths, "PrintedOn", "", (string)submission.Attribute("printedOn"));
                foreach (XElement value in submission.Descendants().Where(e => !e.HasElements && e.Name.LocalName != "CompanyAuthenticationCode"))
                {
                    // Children of the root have no parent prefix, so a clash between two of them
                    // gives a name starting with ".".
                    string parent = value.Parent == submission ? "" : value.Parent.Name.LocalName;
                    string path = string.Join("/", value.AncestorsAndSelf().Reverse().Select(e => e.Name.LocalName));
                    string name = value.Name.LocalName;
                    // A name already held by a different path gets its parent's name in front. The
                    // same path seen again is a repeat and keeps the bare name. For example,
                    // Company/Address/Line is stored as "Line" and Officer/Address/Line becomes
                    // "Address.Line".
                    if (paths.TryGetValue(name, out string used) && used != path)
                    {
                        name = parent + "." + name;
                    }
                    AddField(seed, paths, name, path, value.Value);
                }
            }
            AddField(seed, paths, "PracticeName", "", (string)brarozo.Practice.Attribute("name"));
            if (brarozo.Client != null)
            {
                AddField(seed, paths, "ClientCode", "", brarozo.Client.Identifier());
            }
            if (brarozo.ClientEvent != null)
            {
                // Written yyyy-MM-dd so DisplayValue turns it into dd/MM/yyyy like every other
                // date.
                AddField(seed, paths, "EventDate", "", brarozo.ClientEvent.DateOccurred().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
            return seed.ToString();
        }

        /// <summary>A form value as a document shows it: yyyy-MM-dd dates as dd/MM/yyyy, true/false as Yes/No.</summary>
        internal static string DisplayValue(string value)
        {
            if (DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                return date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            // Only lowercase true/false are mapped, so "True" is left as it is.
            return value == "true" ? "Yes" : value == "false" ? "No" : value;
        }

        private static void AddField(XElement seed, Dictionary<string, string> paths, string name, string path, string value)
        {
            // A missing attribute such as printedOn gives null and no field. An empty string still
            // gives an empty field.
            if (value == null)
            {
                return;
            }
            string unique = name;
            // Numbering starts at 2, so the first field keeps the bare name: Line, Line_2, Line_3.
            for (int i = 2; paths.ContainsKey(unique); i++)
            {
                unique = name + "_" + i;
            }
            // Maps each name handed out to its element path so GetFormSeed can tell a repeat from
            // a different element. Header fields pass "" as their path.
            paths[unique] = path;
            seed.Add(new XElement("Field", new XAttribute("name", unique), DisplayValue(value)));
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using NLog;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmissionV2_11
{
    /// <summary>
    /// The documents sent with a form submission. The event's recorded details name a document by an element
    /// &lt;Attachment file="PATH" category="CATEGORY"/&gt; anywhere in the Form (category optional, SUPPORTINGDOC when not given).
    /// Attaching moves it out of the Form into a Document element after the Form: Filename (the file's name), ContentType
    /// application/pdf, Category and Data (the file in base64). An Attachment whose file is missing stays where it is when the
    /// document is required, so that the validation stops the filing ("Document not attached"); otherwise it is dropped.
    /// </summary>
    public static class FormSubmission
    {
        /// <summary>The category of a document whose Attachment gives none.</summary>
        public const string DefaultCategory = "SUPPORTINGDOC";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>Attaches the (incorporation and supporting) documents the form names; required: a missing one stops the filing.</summary>
        public static string AttachEincDocs(ref BRAROZO brarozo, string formSubmissionXml, bool required)
        {
            return Attach(formSubmissionXml, required);
        }

        /// <summary>Attaches the (charge and supporting) documents the form names; required: a missing one stops the filing.</summary>
        public static string AttachChargesDocs(ref BRAROZO brarozo, string formSubmissionXml, bool required)
        {
            return Attach(formSubmissionXml, required);
        }

        /// <summary>The XML with the documents its Attachment elements name attached (unchanged when it names none or cannot be read).</summary>
        internal static string Attach(string xml, bool required)
        {
            XElement root;
            try
            {
                // Null becomes an empty string, which fails to parse, so null is returned
                // unchanged.
                root = XElement.Parse(xml ?? "");
            }
            catch (XmlException)
            {
                return xml;
            }
            // Matching is by local name, so any namespace fits, and the FormSubmission may be the
            // root or sit inside an envelope.
            XElement submission = root.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "FormSubmission");
            // The attachments are collected into an array first because the loop removes them from
            // the tree it would otherwise still be enumerating.
            XElement[] attachments = submission == null ? new XElement[0] : submission.Descendants().Where(e => e.Name.LocalName == "Attachment").ToArray();
            if (attachments.Length == 0)
            {
                return xml;
            }
            foreach (XElement attachment in attachments)
            {
                string file = (string)attachment.Attribute("file") ?? "";
                // A missing file attribute gives an empty path, which File.Exists reports as
                // absent.
                if (File.Exists(file))
                {
                    AddDocument(submission, file, (string)attachment.Attribute("category"));
                    attachment.Remove();
                }
                else if (!required)
                {
                    _logger.Warn("The document '" + file + "' named by the form does not exist and is not sent.");
                    attachment.Remove();
                }
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Adds the file as a Document after the Form (and the documents already there).</summary>
        internal static void AddDocument(XElement submission, string file, string category)
        {
            XNamespace ns = submission.Name.Namespace;
            XElement document = new XElement(ns + "Document",
                new XElement(ns + "Filename", Path.GetFileName(file)),
                new XElement(ns + "ContentType", "application/pdf"),
                new XElement(ns + "Category", string.IsNullOrWhiteSpace(category) ? DefaultCategory : category.Trim()),
                new XElement(ns + "Data", Convert.ToBase64String(File.ReadAllBytes(file))));
            // Each new Document goes after the last Form or Document, so documents keep the order
            // they were attached in. With neither present, it is appended at the end.
            XElement last = submission.Elements().LastOrDefault(e => e.Name.LocalName == "Form" || e.Name.LocalName == "Document");
            if (last != null)
            {
                last.AddAfterSelf(document);
            }
            else
            {
                submission.Add(document);
            }
        }
    }
}

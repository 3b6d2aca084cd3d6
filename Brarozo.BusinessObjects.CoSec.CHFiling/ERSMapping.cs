/*
 * Flattens one AcquisitionOfSecurities entry of an employment-related securities XML filing into
 * an ordered list of strings, one per spreadsheet column. The constructor only stores the XML
 * text, and PopulateExcelSheetData parses it again on each call and rebuilds the list for the
 * requested row. Data then hands that list out as an array, so Data must follow a Populate call.
 * Per-row values come from AcquisitionOfSecurities[row], while company details, the FormHeader
 * company number and fixed constant columns repeat in every row. Column order is set purely by the
 * sequence of Add calls, so inserting or removing one shifts every later column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// Holds one row at a time: each PopulateExcelSheetData call replaces the previous list, so
    /// callers must read Data before asking for the next row.
    /// </summary>
    class ERSMapping_v1
    {
        //A storage point for the data we have read from the XML document, in the order of 
        //the columns, and rows of the Excel document.
        List<string> _excel_row_data;

        //The XML XML document we are loading information from
        string _ERS_XMLData = String.Empty;

        /// <summary>
        /// Stores the XML without parsing it, so malformed XML only shows up later, as a false
        /// return from PopulateExcelSheetData.
        /// </summary>
        public ERSMapping_v1(string XMLData)
        {
            _ERS_XMLData = XMLData;
        }

        /// <summary>
        /// Row is a 1-based XPath position, so row 1 selects the first AcquisitionOfSecurities
        /// element. Returns false when that element has no DateAcquired, for example with row 0 or
        /// a row past the last entry, leaving a list holding a single empty string. It also returns
        /// false when loading or querying throws. A successful row with a parsable date holds 40
        /// entries.
        /// </summary>
        public bool PopulateExcelSheetData(int row)
        {
            XmlDocument doc = new XmlDocument();
            // A fresh list per call keeps entries from an earlier row from leaking into this one.
            _excel_row_data = new List<string>();

            try
            {
                doc.LoadXml(_ERS_XMLData);

                XmlNode root = doc.DocumentElement;
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                // Every XPath below uses the ns1 prefix, and without this mapping those prefixed
                // names would not resolve against the Header namespace.
                nsmgr.AddNamespace("ns1", "http://xmlgw.companieshouse.gov.uk/Header");

                // DateAcquired decides whether the row exists at all, and its absence ends the
                // method early.
                XmlNode node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:DateAcquired", nsmgr);

                if (node != null)
                {
                    DateTime dt;
                    // TryParse uses the current culture. Only a date that parses is written, with
                    // any time part dropped and the value re-rendered in the fixed yyyy-MM-dd
                    // pattern.
                    if (DateTime.TryParse(node.InnerText, out dt))
                    {
                        //The columns are stored as yyyy-MM-dd and the setting of the content seems to determine
                        //how the column value is written out to Excel.
                        _excel_row_data.Add(dt.Date.ToString(@"yyyy-MM-dd"));
                    }
                }
                else
                {
                    _excel_row_data.Add("");
                    return false;
                }

                // DOTASReference yields two columns, a YES/NO flag and the reference itself. An
                // element that is present but has empty text counts as absent.
                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:DOTASReference", nsmgr);
                if (node != null && node.InnerText != string.Empty)
                {
                    _excel_row_data.Add("YES");
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("NO");
                    _excel_row_data.Add("");
                }

                // From here on, a missing element still adds an empty string, so its column keeps
                // its slot and later columns stay aligned.
                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:EmployeeName", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:EmployeeSecondName", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:EmployeeSurname", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:NINumber", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:PAYEReference", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:Employer", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                // Address fields sit directly under EmploymentRelatedSecurities2015 rather than
                // under the row, so every row repeats the same company address.
                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:CompanyAddressLine1", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:CompanyAddressLine2", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:CompanyTown", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:CompanyCounty", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:CompanyCountry", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:CompanyPostCode", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                // The company number is read from FormHeader, not from Form.
                node = root.SelectSingleNode(@"ns1:FormHeader/ns1:CompanyNumber", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:UniqueTaxReference", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:PAYEReferenceNumber", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                // Fixed value written as column 19 of every row; the 18 entries before it are the
                // date, DOTAS pair, employee and company fields.
                _excel_row_data.Add("1");

                // Matches the exact text "true" only, so "True", "1" or a missing element all give
                // NO. The resulting flag gates the next two column groups.
                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:LargestClass", nsmgr);
                bool LargestClass;
                if (node != null && node.InnerText == "true")
                {
                    _excel_row_data.Add("YES");
                    LargestClass = true;
                }
                else
                {
                    _excel_row_data.Add("NO");
                    LargestClass = false;
                }

                // Column 21 stays blank unless LargestClass is true and CompanyType exists. It is
                // YES only when CompanyType is "8" and BusinessType is "1", and only that case
                // sets AIMOrNEX.
                bool AIMOrNEX = false;
                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:CompanyType", nsmgr);
                if (node != null && LargestClass != false)
                {
                    string companyType = node.InnerText;
                    if (companyType == "8")
                    {
                        node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:BusinessType", nsmgr);
                        string businessType = node != null ? node.InnerText : "";
                        if (businessType == "1")
                        {
                            _excel_row_data.Add("YES");
                            AIMOrNEX = true;
                        }
                        else
                        {
                            _excel_row_data.Add("NO");
                        }
                    }
                    else
                    {
                        _excel_row_data.Add("NO");
                    }
                }
                else
                {
                    _excel_row_data.Add("");
                }

                // The two HMRC columns take one of three forms. YES plus the reference appears
                // when LargestClass is true, AIMOrNEX is false and the text is non-empty. NO plus
                // a blank appears when the same flags hold but there is no reference. Two blanks
                // appear otherwise. Example: LargestClass true, CompanyType "8" and BusinessType
                // "1" give two blanks even if a reference exists.
                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:HMRCReference", nsmgr);
                if (node != null && node.InnerText != "" && LargestClass != false && AIMOrNEX == false)
                {
                    _excel_row_data.Add("YES");
                    _excel_row_data.Add(node.InnerText);
                }
                else if (LargestClass == true && AIMOrNEX == false)
                {
                    _excel_row_data.Add("NO");
                    _excel_row_data.Add("");
                }
                else
                {
                    _excel_row_data.Add("");
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:NumberOfSecurities", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                // A fixed value followed by three empty placeholders fills columns 25 to 28 so
                // MarketValue lands in column 29.
                _excel_row_data.Add("2");
                _excel_row_data.Add("");
                _excel_row_data.Add("");
                _excel_row_data.Add("");

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:MarketValue", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                // Three more placeholder columns, 30 to 32, come before PricePaid.
                _excel_row_data.Add("");
                _excel_row_data.Add("");
                _excel_row_data.Add("");

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:PricePaid", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                // Column 34 is written as YES regardless of the XML content.
                _excel_row_data.Add("YES");

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:NatureOfArtificialReduction", nsmgr);
                // Only a missing element or the exact text "0" gives NO. Any other text, even an
                // empty one, gives YES and is copied into the next column.
                if (node != null && node.InnerText != "0")
                {
                    _excel_row_data.Add("YES");
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("NO");
                    _excel_row_data.Add("");
                }

                // Both branches add two columns: YES plus the ActualMarketValue2000 flag, or NO
                // plus a blank. The sub-question is therefore only answered when the agreement
                // flag is exactly "true".
                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:EmployeeShareholderAgreement", nsmgr);
                if (node != null && node.InnerText == "true")
                {
                    _excel_row_data.Add("YES");

                    node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:ActualMarketValue2000", nsmgr);
                    if (node != null && node.InnerText == "true")
                    {
                        _excel_row_data.Add("YES");
                    }
                    else
                    {
                        _excel_row_data.Add("NO");
                    }
                }
                else
                {
                    _excel_row_data.Add("NO");
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:PAYENICsOperated", nsmgr);
                if (node != null)
                {
                    _excel_row_data.Add(node.InnerText);
                }
                else
                {
                    _excel_row_data.Add("");
                }

                node = root.SelectSingleNode(@"ns1:Form/ns1:EmploymentRelatedSecurities2015/ns1:AcquisitionOfSecurities[" + row.ToString() + "]/ns1:RemittanceBasisAdjustment", nsmgr);
                if (node != null && node.InnerText == "true")
                {
                    _excel_row_data.Add("YES");
                }
                else
                {
                    _excel_row_data.Add("NO");
                }

            }
            catch (Exception ex)
            {
                // Load or XPath failures are shown to the user in a message box and turned into a
                // false return. Entries added before the failure stay in the list.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Returns a new array copy of the current row. It relies on PopulateExcelSheetData having
        /// created the list first.
        /// </summary>
        public string[] Data()
        {
            return _excel_row_data.ToArray<string>();
        }

    }
}

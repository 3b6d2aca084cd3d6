// Stand-in for the Brarozo PDF reporting product (Brarozo.App.Reporting.PDF.API_2): the clients and forms handed to the report creators.
using System;
using Brarozo.App.Reporting.PDF.Generator.Helper_Classes;

namespace Brarozo.App.Reporting.PDF.API_2
{
    /// <summary>A form to put in a report, with its fill mode.</summary>
    public class FormToPrint
    {
        /// <summary>The form to fill.</summary>
        public formType Form { get; set; }

        /// <summary>How the form is filled.</summary>
        public FillMode FillMode { get; set; }
    }

    /// <summary>A Companies House form, with the logo settings printed on it.</summary>
    public class CompaniesHouseFormToPrint : FormToPrint
    {
        /// <summary>Where the logo is placed.</summary>
        public horizontalAlignment LogoHorizontalAlignment { get; set; }

        /// <summary>The practice's JPG logo file.</summary>
        public string LogoJPGFilename { get; set; }

        /// <summary>Whether the logo has a border.</summary>
        public bool LogoShowBorder { get; set; }

        /// <summary>Which logo is printed.</summary>
        public companiesHouseLogoSource LogoSource { get; set; }
    }

    /// <summary>What every report client carries: identity, paths, the form XML and the forms to print.</summary>
    public abstract class ReportClient
    {
        internal FormToPrint[] Forms = new FormToPrint[0];

        /// <summary>The client's identifier (also the start of the report's file name).</summary>
        public string ClientID { get; set; }

        /// <summary>The client's internal reference.</summary>
        public ClientReference ClientInternalReference { get; set; }

        /// <summary>The practice database folder.</summary>
        public string PathToDataBase { get; set; }

        /// <summary>The programs folder.</summary>
        public string PathToPrograms { get; set; }

        /// <summary>Where a copy of the produced report is written (empty: no copy).</summary>
        public string SaveToLocation { get; set; }

        /// <summary>The INI section of the signed-on staff member.</summary>
        public string Section { get; set; }

        /// <summary>The signed-on staff member's number.</summary>
        public int StaffNumber { get; set; }

        /// <summary>The TT.INI settings file.</summary>
        public string TTINIFile { get; set; }

        /// <summary>Watermark applied to the report.</summary>
        public WatermarkingMode WatermarkMode { get; set; }

        /// <summary>The form XML file (relative to the current folder); null when there is no form data.</summary>
        public string XMLFile { get; set; }

        /// <summary>Sets the forms the report holds for this client.</summary>
        public void SetFormsToPrint(FormToPrint[] forms)
        {
            Forms = forms ?? new FormToPrint[0];
        }

        internal abstract string DetailLine();
    }

    /// <summary>A client whose forms are rendered by the tax-return engine.</summary>
    public class TaxReturnClient : ReportClient
    {
        /// <summary>The tax year of the forms.</summary>
        public int TaxYear { get; set; }

        internal override string DetailLine() => "Tax year: " + TaxYear;
    }

    /// <summary>A client whose forms are Companies House forms.</summary>
    public class CompaniesHouseClient : ReportClient
    {
        /// <summary>Date of the event the form reports.</summary>
        public DateTime EventDate { get; set; }

        internal override string DetailLine() => "Event date: " + EventDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Brarozo.App.Reporting.PDF.Generator.Helper_Classes
{
    /// <summary>A client's record type and internal id.</summary>
    public class ClientReference
    {
        /// <summary>Creates the reference.</summary>
        public ClientReference(byte clientType, int internalClientId)
        {
            ClientType = clientType;
            InternalClientId = internalClientId;
        }

        /// <summary>The client record type.</summary>
        public byte ClientType { get; }

        /// <summary>The client's internal id.</summary>
        public int InternalClientId { get; }
    }
}

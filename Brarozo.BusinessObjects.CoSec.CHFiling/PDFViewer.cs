/*
 * Turns one company-secretarial form, held as an XML string, into a PDF report that is either
 * opened in a viewer window or sent straight to a printer through the reporting API. ShowPDF maps
 * the stored Forms value to the reporting formType, then takes one of two paths: LLIN01 and a
 * fixed numeric range of formType go through a TaxReturnClient and TaxReturnReportCreator, and
 * every other type goes through a CompaniesHouseClient and CompaniesHouseReportCreator, which also
 * carry logo settings and the event date. Unless the fill mode is Reprint, both paths first write
 * the XML to cosec_form.xml in the current working directory and name it as the client's XML file.
 * Both paths read InitialLockState, so it has to be set before ShowPDF is called. After the report
 * call, the printed and uploaded flags are copied from the creator.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using Brarozo.App.Reporting.PDF.API_2;
using Brarozo.App.Reporting.PDF.Generator.Helper_Classes;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.Practice.Configuration;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// Holds every setting given to the constructor and uses them only when ShowPDF runs, so one
    /// instance can produce the report more than once. Each call overwrites the printed and
    /// uploaded flags. Every instance writes to and deletes the same fixed file name,
    /// cosec_form.xml, in the process's current working directory.
    /// </summary>
    class PDFViewer
    {
        #region Fields

        /// <summary>
        /// The form data as XML text. ShowPDF writes it out verbatim to cosec_form.xml before
        /// building the report. In Reprint mode it is never written, and that file is deleted
        /// instead.
        /// </summary>
        private string _formXml = string.Empty;
        /// <summary>
        /// The Forms value chosen by the caller. GetPDFViewerReportType maps it to a reporting
        /// formType, and GetPDFViewerReportTaxYear tests it directly for LLIN01.
        /// </summary>
        private Forms _formType;
        /// <summary>
        /// Mapped to the reporting FillMode by GetFormFillMode. The value Reprint also makes
        /// ShowPDF delete any existing cosec_form.xml instead of writing a new one.
        /// </summary>
        private FormState _fillMode;
        /// <summary>
        /// Passed unchanged as ClientInternalReference to whichever client object ShowPDF builds.
        /// </summary>
        private ClientReference _cr;
        /// <summary>
        /// Logo JPG file name. Like the other logo fields, it is copied onto the
        /// CompaniesHouseFormToPrint and is ignored on the tax-return path.
        /// </summary>
        private string _logoFileName = string.Empty;
        private horizontalAlignment _logoHorizontalAlignment;
        private companiesHouseLogoSource _logoSource;
        private bool _logoShowBorder;
        /// <summary>
        /// Set as the client's ClientID. It also becomes the first part of the report file name,
        /// which CheckFileName then sanitises.
        /// </summary>
        private string _clientID = string.Empty;
        private string _pathToPrograms = string.Empty;
        private string _pathToDataBase = string.Empty;
        private string _INIFileSection = string.Empty;
        /// <summary>
        /// Handed to the client object as SaveToLocation. It is distinct from rptFolder, which
        /// ShowPDF always takes from Application.StartupPath.
        /// </summary>
        private string _pathToSave = string.Empty;
        private List<string> _fontGroups;
        private int _staffNumber;
        /// <summary>
        /// Starts false and is replaced by the creator's ReportPrinted value at the end of each
        /// ShowPDF call.
        /// </summary>
        private bool _reportWasPrinted = false;
        private bool _reportWasUploaded = false;
        /// <summary>
        /// This flag and _printButtonEnabled affect only the Companies House viewer. They are not
        /// applied in batch mode or on the tax-return path.
        /// </summary>
        private bool _saveButtonEnabled;
        private bool _printButtonEnabled;
        /// <summary>
        /// Public and settable from outside after construction. When it is non-null,
        /// allowPrintSaveRequest asks it whether a print or save clicked in the viewer may go
        /// ahead; when it is null, every request is allowed.
        /// </summary>
        public IncorporationPrintSaveCheck _incorporationPrintSaveDelegate = null;

        /// <summary>
        /// Copied to the CompaniesHouseClient as EventDate. The tax-return path never reads it.
        /// </summary>
        private DateTime _eventDate;
        #endregion

        #region Public methods and properties

        /// <summary>
        /// Overwritten by ShowPDF from the report creator once the viewer or printer call returns.
        /// If that call throws, the value from before the call stays.
        /// </summary>
        public bool ReportWasPrinted
        {
          get
          {
            return _reportWasPrinted;
          }
          set
          {
              _reportWasPrinted = value;
          }
        }

        /// <summary>
        /// Filled the same way as ReportWasPrinted, from the creator's ReportUploaded after the
        /// report call returns. A caller should read it only after ShowPDF has finished.
        /// </summary>
        public bool ReportWasUploaded
        {
            get
            {
                return _reportWasUploaded;
            }
            set
            {
                _reportWasUploaded = value;
            }
        }
        /// <summary>
        /// Only stores its arguments. Nothing is checked, and no file or report object is created
        /// until ShowPDF runs. printEnabled and saveEnabled set the viewer's print and save
        /// buttons, and delegateFunction becomes the print and save gatekeeper. Null paths or a
        /// null XML string are accepted here and surface only later, inside ShowPDF or the
        /// reporting API.
        /// </summary>
        public PDFViewer(string formXML,
                         Forms formType,
                         FormState fillMode,
                         string pathToPrograms,
                         string pathToDataBase,
                         string INIFileSection,
                         int staffNumber,
                         string pathToSave,
                         List<string> fontGroups,
                         horizontalAlignment logoHorizontalAlignment,
                         companiesHouseLogoSource logoSource,
                         string logoFileName,
                         bool logoShowBorder,
                         string clientID,
                         bool printEnabled,
                         bool saveEnabled,
                         IncorporationPrintSaveCheck delegateFunction,
                         ClientReference cr,
                         DateTime eventDate)
        {
            this._formXml = formXML;
            this._formType = formType;
            this._fillMode = fillMode;
            this._pathToPrograms = pathToPrograms;
            this._pathToDataBase = pathToDataBase;
            this._INIFileSection = INIFileSection;
            this._staffNumber = staffNumber;
            this._pathToSave = pathToSave;

            this._fontGroups = fontGroups;

            this._logoHorizontalAlignment = logoHorizontalAlignment;
            this._logoSource = logoSource;
            this._logoFileName = logoFileName;
            this._logoShowBorder = logoShowBorder;

            this._clientID = clientID;
            _printButtonEnabled = printEnabled;
            _saveButtonEnabled = saveEnabled;

            _incorporationPrintSaveDelegate = delegateFunction;

            _cr = cr;

            this._eventDate = eventDate;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Decides which of ShowPDF's two paths a mapped form takes. It returns true for LLIN01, or
        /// when the enum's underlying integer lies in the inclusive range 278 to 293; for example
        /// 278 and 293 give true and 294 gives false. The range test uses the numeric values, so
        /// renumbering or reordering members of formType changes which forms are routed to the
        /// tax-return path.
        /// </summary>
        private bool IsForm42(formType type)
        {
            if (type == Brarozo.App.Reporting.PDF.API_2.formType.LLIN01 || ((int)type >= 278 && (int)type <= 293))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Supplies the TaxYear for the tax-return path only. It tests the Forms value rather than
        /// the mapped formType: Forms.LLIN01 gives 2010, and every other form, including those in
        /// IsForm42's numeric range, gives 2011. The result is also passed to the creator's viewer
        /// and printer calls.
        /// </summary>
        private int GetPDFViewerReportTaxYear()
        {
           // The initial 0 is always replaced by one of the two branches below, so 0 is never
           // returned.
           var lReturn = 0;

           if (_formType == Forms.LLIN01)
           {
              lReturn = 2010;
           }
           else
           {
              lReturn = 2011;
           }

           return lReturn;
        }

        /// <summary>
        /// Translates the company-secretarial Forms enum into the reporting library's formType with
        /// one case per supported form. Any Forms value without a case falls to the default and
        /// yields INTL_UNDEFINED, which ShowPDF then hands to the Companies House path unless
        /// IsForm42 accepts it. Most cases map to a same-named or INTL_-prefixed member, but
        /// several change names or prefixes, so adding a form means checking the exact target
        /// member rather than assuming a pattern.
        /// </summary>
        private formType GetPDFViewerReportType(Forms CoSecFormType)
        {
            // The starting value equals the default case's result, so the method returns
            // INTL_UNDEFINED even if a case were left without an assignment.
            formType lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_UNDEFINED;

            switch (CoSecFormType)
            {
                case Forms.AM01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AM01; break;
                case Forms.AM02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AM02; break;
                case Forms.AM04:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AM04; break;
                case Forms.AM05:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AM05; break;
                case Forms.AM06:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AM06; break;
                case Forms.AM07:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AM07; break;
                case Forms.AM08:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AM08; break;
                case Forms.AM10:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AM10; break;
                // Here the target name does not follow the form code: AM14 maps to the
                // administration AP form member.
                case Forms.AM14:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_ADMIN_FORM_AP; break;
                case Forms.AM23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AM23; break;
                case Forms.AP01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AP01; break;
                case Forms.AP02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AP02; break;
                case Forms.AP03:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AP03; break;
                case Forms.AP04:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AP04; break;
                // AR01 takes the LL-prefixed target rather than an INTL_ one.
                case Forms.AR01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAR01; break;
                case Forms.CH01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CH01; break;
                case Forms.CH02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CH02; break;
                case Forms.CH03:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CH03; break;
                case Forms.CH04:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CH04; break;
                case Forms.CVA:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CVA; break;
                case Forms.CVAK:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CVAK; break;
                case Forms.CVAK2:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CVAK2; break;
                case Forms.DS01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_DS01; break;
                // The two foreign-company cases map to LL-prefixed targets whose names differ from
                // the Forms member names.
                case Forms.FCRsAdmins:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLFCRS; break;
                case Forms.FCRsFP:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLFCRSFP; break;
                case Forms.INC:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_INC; break;
                // IP01, IP02 and IP03 map to the same targets as the LLADMIN_IP1_AUG21, IP2 and
                // IP3 cases further down, so two Forms values produce the same report type.
                case Forms.IP01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_IP1_AUG21; break;
                case Forms.IP02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_IP2_AUG21; break;
                case Forms.IP03:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_IP3_AUG21; break;
                case Forms.IN01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_IN01; break;
                case Forms.IntAPForm:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_APFORMSOCIETIES; break;
                case Forms.LL01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_LL01; break;
                case Forms.LL02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL02; break;
                case Forms.LL04:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL04; break;
                case Forms.LL05:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL05; break;
                case Forms.LL06:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL06; break;
                case Forms.LL07:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL07; break;
                case Forms.LL08:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL08; break;
                case Forms.LL09:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL09; break;
                case Forms.LL10:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL10; break;
                case Forms.LL11:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL11; break;
                case Forms.LL12:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL12; break;
                case Forms.LL13:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL13; break;
                // LL14 shares its target with the LLADMIN_LL14_AUG21 case below.
                case Forms.LL14:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_LL14_AUG21; break;
                case Forms.LL15:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL15; break;
                case Forms.LL16:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL16; break;
                case Forms.LL97:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.CS_LL97; break;
                case Forms.LL98:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.CS_LL98; break;
                case Forms.LL99:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.CS_LL99; break;
                // This is the only output that IsForm42 checks by name. Together with the tax-year
                // rule, it sends LLIN01 down the tax-return path with year 2010.
                case Forms.LLIN01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLIN01; break;
                case Forms.LLMR:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLMR; break;
                case Forms.LLMS_LLP12:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLMS_LLP12; break;
                case Forms.LP01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP01; break;
                case Forms.LP02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP02; break;
                case Forms.LP03:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP03; break;
                case Forms.LP04:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP04; break;
                case Forms.LP05:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP05; break;
                case Forms.LP06:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP06; break;
                case Forms.LP07JA:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP07JA; break;
                case Forms.LP07VO:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP07VO; break;
                case Forms.LP08VA:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP08VA; break;
                case Forms.LP09:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP09; break;
                case Forms.LP10:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP10; break;
                case Forms.LP13:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP13; break;
                case Forms.LP14:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP14; break;
                case Forms.LP15:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP15; break;
                case Forms.LP16:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP16; break;
                case Forms.LP42:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP42; break;
                case Forms.LP43:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP43; break;
                case Forms.LIB02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LIB02; break;
                case Forms.TM01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_TM01; break;
                case Forms.TM02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_TM02; break;
                case Forms.AA01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AA01; break;
                case Forms.AA02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AA02; break;
                case Forms.AD01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AD01; break;
                case Forms.AD02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AD02; break;
                case Forms.AD03:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AD03; break;
                case Forms.AD04:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AD04; break;
                case Forms.AD05:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AD05; break;
                case Forms.AD06:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AD06; break;
                case Forms.AD07:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AD07; break;
                case Forms.AD08:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AD08; break;
                case Forms.ADV1:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_ADV_FORM; break;
                case Forms.PD01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_PD01; break;
                case Forms.PD02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_PD02; break;
                case Forms.TM01C:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_TM01C; break;
                case Forms.LIQ1:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_LIQ1; break;
                case Forms.ADM1Sch1:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_ADM1_SCH1; break;
                case Forms.ADM1Sch2:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_ADM1_SCH2; break;
                case Forms.CSR2:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CSR2; break;
                case Forms.CSR2In1:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CSR2_1_IN_1; break;
                case Forms.AD01n02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AD01n02; break;
                case Forms.AD04n05:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AD04n05; break;
                case Forms.AP01n02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AP01n02; break;
                case Forms.AP03n04:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AP03n04; break;
                case Forms.TM01n02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_TM01n02; break;
                case Forms.PSC01n02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_PSC01n02; break;
                case Forms.PSC04n05:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_PSC04n05; break;
                case Forms.PSC07n08:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_PSC07n08; break;
                case Forms.PSCL1:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_PSCL1; break;
                case Forms.PSCL2:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_PSCL2; break;
                case Forms.PSCD3:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_PSCD3; break;
                case Forms.PSCD5:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_PSCD5; break;
                case Forms.PSCD9:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_PSCD9; break;
                case Forms.TmInc:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_TM01TM02INC; break;
                // Plain CS01 is sent to a dated variant of the confirmation-statement member, not
                // to a member named CS01.
                case Forms.CS01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CS01_FROM_JUNE_21; break;
                case Forms.CS01Class:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CS01_CLASS; break;
                case Forms.NEWCAY:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_NEWCAY; break;
                case Forms.SCAY:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_SCAY; break;
                case Forms.AU1:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AU1; break;
                case Forms.AU2:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AU2; break;
                case Forms.AU901AU903:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_AU901AU903; break;
                case Forms.INVSYN01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_INVSYN01; break;
                case Forms.RESAC01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_RESAC01; break;
                case Forms.SAS01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_SAS01; break;
                case Forms.COMPROC01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COMPROC01; break;
                case Forms.COMPROC02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COMPROC02; break;
                case Forms.COMPROC03:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COMPROC03; break;
                case Forms.COMPROC04:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COMPROC04; break;
                case Forms.COMPROC05:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COMPROC05; break;
                case Forms.INVPROP1:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_INVPROP1; break;
                case Forms.COND01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND01; break;
                case Forms.COND02:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND02; break;
                case Forms.COND03:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND03; break;
                case Forms.COND04:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND04; break;
                case Forms.COND05:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND05; break;
                case Forms.COND06:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND06; break;
                case Forms.COND07:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND07; break;
                case Forms.COND08:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND08; break;
                case Forms.COND09:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND09; break;
                case Forms.COND10:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND10; break;
                case Forms.COND11:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND11; break;
                case Forms.COND12:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND12; break;
                case Forms.COND13:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND13; break;
                case Forms.COND14:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_COND14; break;
                case Forms.BMS01:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_BMS01; break;
                case Forms.CLA1:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CLA1; break;
                case Forms.CLA2:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CLA2; break;
                case Forms.CLA3:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CLA3; break;
                case Forms.CLA4:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CLA4; break;
                case Forms.CLA5:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CLA5; break;
                case Forms.CLA6:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CLA6; break;
                case Forms.CLA7:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CLA7; break;
                case Forms.CLA8:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CLA8; break;
                case Forms.CLA9:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CLA9; break;
                case Forms.PRO1:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_PRO1; break;
                case Forms.CIC11:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CIC11; break;
                case Forms.CIC12:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CIC12; break;
                case Forms.CIC13:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CIC13; break;
                case Forms.CIC14:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CIC14; break;
                case Forms.CIC15:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CIC15; break;
                case Forms.CIC16:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CIC16; break;
                case Forms.CIC17:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CIC17; break;
                case Forms.CIC18:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_CIC18; break;
                case Forms.LLCS_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCS_09_20; break;
                case Forms.LLCS_CLASS_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCS_CLASS_09_20; break;
                case Forms.LLAP01n02_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAP01n02_09_21; break;
                // These N-suffixed Forms values map to members with a _10_23 suffix instead of an
                // N.
                case Forms.LLAP01N:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAP01_10_23; break;
                case Forms.LLAP02N:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAP02_10_23; break;
                case Forms.LLTM01n02_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLTM01n02_09_21; break;
                case Forms.LLTM01N:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLTM01_10_23; break;
                case Forms.LLTMINC_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLTMINC_09_21; break;
                case Forms.LLPSC01n02_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC01n02_09_21; break;
                case Forms.LLPSC01N:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC01_10_23; break;
                case Forms.LLPSC02N:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC02_10_23; break;
                case Forms.LLPSC03N:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC03_10_23; break;
                case Forms.LLPSC04n05_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC04n05_09_21; break;
                case Forms.LLPSC07n08_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC07n08_09_21; break;
                case Forms.LLPSC09_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC09_09_21; break;
                case Forms.FP01_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLFP01_08_23; break;
                case Forms.FP02_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLFP02_08_23; break;
                case Forms.FP03_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLFP03_08_23; break;
                case Forms.EC01_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLEC01_08_23; break;
                case Forms.EC02_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLEC02_08_23; break;
                case Forms.EC03_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLEC03_08_23; break;
                case Forms.AD01_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAD01_09_20; break;
                case Forms.LLAD01_01_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAD01_01_21; break;
                case Forms.LLSE01N_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLSE01N_09_21; break;
                case Forms.LP01_JP_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP01_JP_09_20; break;
                case Forms.LP02_JP_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP02_JP_09_20; break;
                case Forms.LP03_VO_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP03_VO_09_20; break;
                case Forms.LP05_JP_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP05_JP_09_20; break;
                case Forms.LP06_VO:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP06_VO; break;
                case Forms.LP07_JA:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP07_JA; break;
                case Forms.LP07_VO:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP07_VO; break;
                case Forms.LP08_VA:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP08_VA; break;
                case Forms.LP09_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP09_09_20; break;
                case Forms.LP10_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP10_09_20; break;
                case Forms.LP13_JP_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP13_JP_09_20; break;
                case Forms.LP14_JP:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP14_JP; break;
                case Forms.LP15_JP:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP15_JP; break;
                case Forms.LP16_INS:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP16_INS; break;
                case Forms.LP42_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP42_20; break;
                case Forms.LP43_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP43_20; break;
                case Forms.LL01_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLLL01_09_20; break;
                case Forms.LLAP1n2_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAP1N2_09_20; break;
                case Forms.LLAP01N_10_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAP01N_10_20; break;
                case Forms.LLAP02N_10_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAP02N_10_20; break;
                case Forms.LLCON_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCON_09_20; break;
                case Forms.LLCS01_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCS01_09_20; break;
                case Forms.LLCS_CLASS_09_20_DOCGEN:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCS_CLASS_09_20_DOCGEN; break;
                case Forms.LLCS_09_20_DOCGEN:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCS_09_20_DOCGEN; break;
                case Forms.LLNM01_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLNM01_09_20; break;
                case Forms.LLDIR_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLDIR_09_21; break;
                case Forms.LLPSC01n02_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC01n02_09_20; break;
                // The N in the Forms name is dropped in the target: LLPSC01N_10_20 becomes
                // LLPSC01_10_20, and the next two cases follow the same pattern.
                case Forms.LLPSC01N_10_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC01_10_20; break;
                case Forms.LLPSC02N_10_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC02_10_20; break;
                case Forms.LLPSC03N_10_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC03_10_20; break;
                case Forms.LLPSC04n05_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC04n05_09_20; break;
                case Forms.LLPSC07n08_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC07n08_09_20; break;
                case Forms.LLPSC09_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC09_09_20; break;
                case Forms.AA01_10_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAA01_10_20; break;
                case Forms.INC_10_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLINC_10_20; break;
                case Forms.LLCVA_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCVA_09_20; break;
                case Forms.LLCVAK1_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCVAK1_09_20; break;
                case Forms.LLCVAK2_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCVAK2_09_20; break;
                case Forms.LLNDISS_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLNDISS_09_20; break;
                case Forms.LLMR_08_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLMR_08_20; break;
                case Forms.LLIN01_09_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLIN01_09_20; break;
                case Forms.LLDIRC_10_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLDIRC_10_20; break;
                case Forms.LLNDL_10_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLNDL_10_20; break;
                case Forms.LLNDCR_10_20:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLNDCR_10_20; break;
                case Forms.LLADMIN_IP1_AUG21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_IP1_AUG21; break;
                case Forms.LLADMIN_IP2_AUG21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_IP2_AUG21; break;
                case Forms.LLADMIN_IP3_AUG21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_IP3_AUG21; break;
                case Forms.LLADMIN_IP5_AUG21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_IP5_AUG21; break;
                case Forms.LLADMIN_IP6_AUG21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_IP6_AUG21; break;
                case Forms.LLADMIN_IP7_AUG21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_IP7_AUG21; break;
                case Forms.LLADMIN_IP8_AUG21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_IP8_AUG21; break;
                case Forms.LLADMIN_LL14_AUG21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_LL14_AUG21; break;
                case Forms.LLADMIN_LL24_AUG21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_LL24_AUG21; break;
                case Forms.LLADMIN_LL39_AUG21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_LL39_AUG21; break;
                case Forms.LLADMIN_LL40_AUG21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLADMIN_LL40_AUG21; break;
                case Forms.LP042_LP043_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP042_LP043_08_23; break;
                case Forms.LP01_SCOT_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP01_SCOT_08_23; break;
                case Forms.LP02_SCOT_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP02_SCOT_08_23; break;
                case Forms.LP03_SCOT_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP03_SCOT_08_23; break;
                case Forms.LP06_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP06_08_23; break;
                case Forms.LP07_JA_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP07_JA_08_23; break;
                case Forms.LP07_VO_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP07_VO_08_23; break;
                case Forms.LP7A_VA_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP7A_VA_08_23; break;
                case Forms.LP9_SCOT_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP9_SCOT_08_23; break;
                case Forms.LP10_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP10_08_23; break;
                case Forms.LP13_SCOT_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP13_SCOT_08_23; break;
                case Forms.LP14_SCOT_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP14_SCOT_08_23; break;
                case Forms.LP15_SCOT_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP15_SCOT_08_23; break;
                case Forms.LP16_INS_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LP16_INS_08_23; break;
                // The target here loses one LL prefix: LLLL01_08_23 maps to LL01_08_23. Meanwhile
                // LL01_09_20 above maps to LLLL01_09_20.
                case Forms.LLLL01_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LL01_08_23; break;
                case Forms.LLAP01_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAP01_08_23; break;
                case Forms.LLAP02_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAP02_08_23; break;
                case Forms.COMP_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCOMP_08_23; break;
                case Forms.LLCON_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCON_08_23; break;
                case Forms.LLCS01_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCS01_08_23; break;
                case Forms.LLCS01_08_23_DOCGEN:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCS01_08_23_DOCGEN; break;
                case Forms.LLCS_CLASS_08_23_DOCGEN:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCS_CLASS_08_23_DOCGEN; break;
                case Forms.LLNM01_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLNM01_08_23; break;
                case Forms.LLDIR_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLDIR_08_23; break;
                case Forms.LLAD01_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAD01_08_23; break;
                case Forms.LLPSC01n02_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC01n02_08_23; break;
                case Forms.LLPSC01_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC01_08_23; break;
                case Forms.LLPSC02_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC02_08_23; break;
                case Forms.LLPSC03_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC03_08_23; break;
                case Forms.LLPSC04n05_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC04n05_08_23; break;
                case Forms.LLPSC07n08_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC07n08_08_23; break;
                case Forms.LLPSC09_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSC09_08_23; break;
                case Forms.LLCO01_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCO01_08_23; break;
                case Forms.LLCO02_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCO02_08_23; break;
                case Forms.LLCO03_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCO03_08_23; break;
                case Forms.LLCO04_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCO04_08_23; break;
                case Forms.LLNDISS_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLNDISS_08_23; break;
                case Forms.LLDIRC_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLDIRC_08_23; break;
                case Forms.LLNDL_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLNDL_08_23; break;
                case Forms.LLNDISQ_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLNDISQ_08_23; break;
                case Forms.LLINVSYN01_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLINVSYN01_07_23; break;
                case Forms.LLRESAC01_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLRESAC01_07_23; break;
                case Forms.LLAU901AU903_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAU901AU903_07_23; break;
                case Forms.LLINVPROP1_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLINVPROP1_07_23; break;
                case Forms.LLCOND03_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCOND03_07_23; break;
                case Forms.LLCOND05_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCOND05_07_23; break;
                case Forms.LLCOND08_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCOND08_07_23; break;
                case Forms.LLCOND09_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCOND09_07_23; break;
                case Forms.LLCOND10_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCOND10_07_23; break;
                case Forms.LLCOND11_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCOND11_07_23; break;
                case Forms.LLCOND13_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCOND13_07_23; break;
                case Forms.LLCOND14_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCOND14_07_23; break;
                case Forms.LLLIQ01_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLLIQ01_07_23; break;
                case Forms.LLBOND_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLBOND_07_23; break;
                case Forms.LLCLA_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCLA_07_23; break;
                case Forms.LLINC_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLINC_07_23; break;
                case Forms.LLSPI_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLSPI_07_23; break;
                case Forms.LLCVA_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCVA_07_23; break;
                case Forms.LLCVAK1_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCVAK1_07_23; break;
                case Forms.LLCVAK2_07_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLCVAK2_07_23; break;
                case Forms.LLMR_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLMR_08_23; break;
                case Forms.LLFCRs_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLFCRs_08_23; break;
                case Forms.LLFCRFP_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLFCRFP_08_23; break;
                case Forms.LLIN01_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLIN01_08_23; break;
                case Forms.LLAA01_LA01_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAA01_LA01_09_21; break;
                case Forms.LLAA02_LA02_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAA02_LA02_09_21; break;
                case Forms.LLAD02_LA02_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAD02_LA02_09_21; break;
                case Forms.LLAD03_LA02_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAD03_LA03_09_21; break;
                case Forms.LLAD04_LA04_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAD04_LA04_09_21; break;
                case Forms.LLAD06_LA06_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLAD06_LA06_09_21; break;
                case Forms.LLPSCD3_PD03_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSCD3_PD03_09_21; break;
                case Forms.LLPSCD5_PD05_09_21:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSCD5_PD05_09_21; break;
                case Forms.OC401:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.OC401; break;
                case Forms.OC402:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.OC402; break;
                case Forms.OC402_IA:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.OC402_IA; break;
                case Forms.PSCL01_2022:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.PSCL01_2022; break;
                case Forms.PSCL02_2022:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.PSCL02_2022; break;
                // The PSCD cases dated 08_23 gain an LL prefix in the target, for example
                // PSCD03_08_23 becomes LLPSCD03_08_23.
                case Forms.PSCD01N_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSCD01N_08_23; break;
                case Forms.PSCD02N_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSCD02N_08_23; break;
                case Forms.PSCD03_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSCD03_08_23; break;
                case Forms.PSCD04_05_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSCD04_05_08_23; break;
                case Forms.PSCD09_08_23:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.LLPSCD09_08_23; break;
                // Any Forms value not listed above, including ones added to the enum later, ends
                // up here.
                default:
                    lReturn = Brarozo.App.Reporting.PDF.API_2.formType.INTL_UNDEFINED; break;
            }

            // Writes a line of the form "<Forms integer>: <formType integer>," to the debug
            // output. System.Diagnostics.Debug calls are compiled only when DEBUG is defined, so
            // release builds print nothing.
            System.Diagnostics.Debug.Print(((int)CoSecFormType).ToString() + ": " + (int)lReturn + ",");

            return lReturn;
        }

        /// <summary>
        /// Maps the stored FormState to the reporting FillMode. Draft gives Draft, Fill gives
        /// Normal, and Reprint gives Reprint. Any other FormState value also falls back to Reprint
        /// rather than throwing.
        /// </summary>
        private Brarozo.App.Reporting.PDF.API_2.FillMode GetFormFillMode(FormState fillMode)
        {
            switch (fillMode)
            {
                case FormState.Draft:
                    return Brarozo.App.Reporting.PDF.API_2.FillMode.Draft;
                case FormState.Fill:
                    return Brarozo.App.Reporting.PDF.API_2.FillMode.Normal;
                case FormState.Reprint:
                    return Brarozo.App.Reporting.PDF.API_2.FillMode.Reprint;
                default:
                    return Brarozo.App.Reporting.PDF.API_2.FillMode.Reprint;
            }
        }

        /// <summary>
        /// Makes the report file name usable by swapping disallowed characters for underscores. The
        /// string is updated in place through ref.
        /// </summary>
        private void CheckFileName(ref string fName)
        {
            // Inside the C# string, four backslashes become two for the regex, which matches one
            // literal backslash. The class therefore covers forward slash, backslash, exclamation
            // mark, the angle brackets, vertical bar and colon.
            Regex rgx = new Regex("[/\\\\!<>|:]");
            // Every match is one character long, so the lambda always returns an underscore. For
            // example, "AB/12:X" becomes "AB_12_X" and "C!1" becomes "C_1".
            fName = rgx.Replace(fName, match => match.Value.Length > 0 ? "_" : "");
        }

        #endregion

        #region INCORPORATION PDF/PRINT stuff

        /// <summary>
        /// Builds and presents the report for the stored form. When batchProcessMode is false, it
        /// opens a viewer owned by parentWindow; when true, it prints directly without showing the
        /// viewer. Choosing the path and setting up the client object happen before any file is
        /// written. Exceptions from the file writes or the reporting calls are not caught here, and
        /// if one is thrown the printed and uploaded flags are not updated.
        /// </summary>
        public void ShowPDF(IWin32Window parentWindow, bool batchProcessMode)
        {
            // This mapping feeds both the branch test and the report file name, which uses the
            // enum member name via ToString.
            Brarozo.App.Reporting.PDF.API_2.formType lTaxFormType = GetPDFViewerReportType(_formType);

            // Stays null on the Reprint path. The cleanup at the end of the Companies House path
            // uses null to mean that no XML file was written and nothing should be deleted.
            String lPDFXMLFileName = null;

            // Forms for which IsForm42 is true use the tax-return client and creator. All others,
            // including INTL_UNDEFINED unless it falls in the numeric range, use the Companies
            // House path.
            if (IsForm42(lTaxFormType))
            {
                TaxReturnClient[] lTaxReturnClients;
                TaxReturnClient lTaxReturnClient = new TaxReturnClient();
                // The reporting API takes arrays, so a single form is wrapped in a one-element
                // array, and the client is wrapped the same way below.
                FormToPrint[] lForms2Print = new FormToPrint[1];
                FormToPrint lFormToPrint = new FormToPrint();

                lFormToPrint.Form = lTaxFormType;
                lFormToPrint.FillMode = GetFormFillMode(_fillMode);
                lForms2Print[0] = lFormToPrint;

                // The form list is attached to the client before the XML file and paths are set.
                lTaxReturnClient.SetFormsToPrint(lForms2Print);

                // For Draft and Fill, the XML file is written and named on the client. For
                // Reprint, no XML file is given to the client.
                if (_fillMode != FormState.Reprint)
                {
                    // Save the form XML to file.
                    lPDFXMLFileName = "cosec_form.xml"; // The XML file has to be in the current folder.
                    // The client receives the bare relative name, which resolves against the
                    // current working directory rather than the application folder, so the file
                    // must be written there.
                    lTaxReturnClient.XMLFile = lPDFXMLFileName;
                    // File.WriteAllText creates the file or replaces an existing one, so each call
                    // writes fresh content over whatever an earlier call left behind.
                    File.WriteAllText(lPDFXMLFileName, _formXml);
                }
                else
                {
                    // Delete the file if it already exists.
                    lPDFXMLFileName = "cosec_form.xml";
                    // On a reprint, any cosec_form.xml left by an earlier call is removed, and
                    // XMLFile stays unset on the client.
                    if (File.Exists(lPDFXMLFileName))
                        File.Delete(lPDFXMLFileName);
                    // Reset so later code treats this call as having written no XML file.
                    lPDFXMLFileName = null;
                }

                lTaxReturnClient.SaveToLocation = _pathToSave;
                lTaxReturnClient.PathToPrograms = _pathToPrograms;
                lTaxReturnClient.PathToDataBase = _pathToDataBase;
                lTaxReturnClient.Section = _INIFileSection;
                lTaxReturnClient.StaffNumber = _staffNumber;
                // Fixed to PrintForClientOnly on this path, whatever the fill mode.
                lTaxReturnClient.WatermarkMode = Brarozo.App.Reporting.PDF.API_2.WatermarkingMode.PrintForClientOnly;

                lTaxReturnClient.ClientID = _clientID;
                lTaxReturnClient.ClientInternalReference = _cr;
                // The same year value goes into both the client object and the creator calls
                // below.
                lTaxReturnClient.TaxYear = GetPDFViewerReportTaxYear();
                Brarozo.Practice.Configuration.Context configContext = new Brarozo.Practice.Configuration.Context();
                // The INI path is built by plain concatenation with a leading backslash, so
                // ConfigurationFolder is expected to have no trailing separator or the result will
                // contain a doubled one.
                lTaxReturnClient.TTINIFile = configContext.ConfigurationFolder + @"\TT.INI";

                lTaxReturnClients = new TaxReturnClient[1];
                lTaxReturnClients[0] = lTaxReturnClient;

                // Always the folder containing the executable, whatever _pathToSave says.
                string rptFolder = Application.StartupPath;
                // Joins client ID and form member name with a hyphen before sanitising. For
                // example, client "A/7" with LLIN01 gives "A/7-LLIN01", which CheckFileName turns
                // into "A_7-LLIN01".
                string rptFileName = lTaxReturnClient.ClientID + "-" + (lTaxFormType.ToString());
                CheckFileName(ref rptFileName);

                TaxReturnReportCreator lReportCreator = new TaxReturnReportCreator();
                // The tax-return creator gets the lock state as a property before reporting. The
                // Companies House creator receives it as an argument instead.
                lReportCreator.LockState = this.InitialLockState;
                // Interactive mode shows the viewer. Batch mode prints with no viewer, so
                // parentWindow is not used.
                if (!batchProcessMode)
                {
                    // Opens the viewer in its Open state. rptFileName is passed in two argument
                    // positions, and no print or save buttons or handlers are configured on this
                    // path, so _incorporationPrintSaveDelegate is never consulted here.
                    lReportCreator.ReportToViewer(Brarozo.App.Reporting.PDF.API_2.hostingApplication.CompanySecretarialPDF,
                        (Brarozo.App.Reporting.PDF.API_2.reportType.CompanySecretarialReturns),
                        (lTaxReturnClients),
                        (rptFolder),
                        (rptFileName),
                        (lTaxReturnClient.TaxYear),
                        ("Company Secretarial"),
                        false,
                        "",
                        rptFileName,
                        viewerInitialState.Open,
                        parentWindow);
                }
                else
                {
                    // Prints directly for the one client and year, passing true as the final flag.
                    // No file name is passed on this call.
                    lReportCreator.ReportToPrinter(Brarozo.App.Reporting.PDF.API_2.hostingApplication.CompanySecretarialPDF,
                        (Brarozo.App.Reporting.PDF.API_2.reportType.CompanySecretarialReturns),
                        (lTaxReturnClients),
                        rptFolder,
                        (lTaxReturnClient.TaxYear),
                        true);
                }

                // Copied only after the creator returns, so the flags describe this call's
                // outcome.
                ReportWasPrinted = lReportCreator.ReportPrinted;
                // This branch has no cleanup step after reporting, so a cosec_form.xml written
                // above remains until a later Reprint call deletes it or a later call overwrites
                // it.
                ReportWasUploaded = lReportCreator.ReportUploaded;
            }
            else
            {
                // The Companies House path mirrors the tax-return setup and adds logo placement,
                // event date, viewer button control and cleanup of the XML file.
                CompaniesHouseClient[] lCompaniesHouseClients;
                CompaniesHouseClient lCompaniesHouseClient = new CompaniesHouseClient();
                FormToPrint[] lForms2Print = new FormToPrint[1];
                // It is created as a CompaniesHouseFormToPrint so the logo properties can be set,
                // and it is then stored in a FormToPrint array, which is only allowed because the
                // first type can be assigned to the second.
                CompaniesHouseFormToPrint lFormToPrint = new CompaniesHouseFormToPrint();

                lFormToPrint.Form = lTaxFormType;
                lFormToPrint.FillMode = GetFormFillMode(_fillMode);
                // All four logo settings come straight from the constructor arguments without any
                // check.
                lFormToPrint.LogoHorizontalAlignment = _logoHorizontalAlignment;
                lFormToPrint.LogoJPGFilename = _logoFileName;
                lFormToPrint.LogoShowBorder = _logoShowBorder;
                lFormToPrint.LogoSource = _logoSource;
                lForms2Print[0] = lFormToPrint;

                lCompaniesHouseClient.SetFormsToPrint(lForms2Print);

                // This is the same write-or-delete rule as the tax-return path. In Draft and Fill
                // it writes the XML and points the client at it; in Reprint it removes any stale
                // file and leaves lPDFXMLFileName null.
                if (_fillMode != FormState.Reprint)
                {
                    // Save the form XML to file.
                    lPDFXMLFileName = "cosec_form.xml"; // The XML file has to be in the current folder.
                    lCompaniesHouseClient.XMLFile = lPDFXMLFileName;
                    // This overwrites any existing file. The cleanup at the end of this branch
                    // deletes it again unless TT_DEVELOP is "Y".
                    File.WriteAllText(lPDFXMLFileName, _formXml);
                }
                else
                {
                    // Delete the file if it already exists.
                    lPDFXMLFileName = "cosec_form.xml";
                    if (File.Exists(lPDFXMLFileName))
                        File.Delete(lPDFXMLFileName);
                    // Because this stays null, the cleanup block below skips deletion on a
                    // reprint.
                    lPDFXMLFileName = null;
                }

                lCompaniesHouseClient.SaveToLocation = _pathToSave;
                lCompaniesHouseClient.PathToPrograms = _pathToPrograms;
                lCompaniesHouseClient.PathToDataBase = _pathToDataBase;
                lCompaniesHouseClient.Section = _INIFileSection;
                lCompaniesHouseClient.StaffNumber = _staffNumber;
                // This uses the same fixed watermark mode as the tax-return path.
                lCompaniesHouseClient.WatermarkMode = Brarozo.App.Reporting.PDF.API_2.WatermarkingMode.PrintForClientOnly;
                lCompaniesHouseClient.ClientID = _clientID;
                lCompaniesHouseClient.ClientInternalReference = _cr;
                Brarozo.Practice.Configuration.Context configContext = new Brarozo.Practice.Configuration.Context();
                // This is built the same way as on the tax-return path: ConfigurationFolder
                // followed by "\TT.INI".
                lCompaniesHouseClient.TTINIFile = configContext.ConfigurationFolder + @"\TT.INI";
                // The Companies House client also carries the event date, which the tax-return
                // client never gets.
                lCompaniesHouseClient.EventDate = _eventDate;

                lCompaniesHouseClients = new CompaniesHouseClient[1];
                lCompaniesHouseClients[0] = lCompaniesHouseClient;

                string rptFolder = Application.StartupPath;
                // An empty report path is passed through to the viewer call.
                string reportPath = "";

                // The name is built and sanitised the same way as on the tax-return path, for
                // example "A/7-INTL_CH01" becomes "A_7-INTL_CH01".
                string rptFileName = lCompaniesHouseClient.ClientID + "-" + lTaxFormType.ToString();
                CheckFileName(ref rptFileName);

                CompaniesHouseReportCreator lReportCreator = new CompaniesHouseReportCreator();

                // The viewer buttons and handlers are configured only for interactive display.
                // Printing in batch mode needs neither.
                if (!batchProcessMode)
                {
                    // These two settings come from the constructor's printEnabled and saveEnabled
                    // and switch the viewer's buttons on or off.
                    lReportCreator.EnableViewerPrintButton = _printButtonEnabled;
                    lReportCreator.EnableViewerSaveButton = _saveButtonEnabled;
                    // Print and save clicks both go through allowPrintSaveRequest, so the caller's
                    // delegate can veto either one. If the delegate is null, both are allowed.
                    lReportCreator.EventHandlers.PrintHandler = new ViewerUserPrintDelegate(allowPrintSaveRequest);
                    lReportCreator.EventHandlers.SaveHandler = new ViewerUserSaveDelegate(allowPrintSaveRequest);

                    // Unlike the tax-return viewer, this one starts in the Closed state and
                    // receives InitialLockState as an argument.
                    lReportCreator.ReportToViewer(Brarozo.App.Reporting.PDF.API_2.hostingApplication.CompanySecretarialPDF,
                 (lCompaniesHouseClients),
                 (rptFolder),
                 (reportPath),
                 ("Company Secretarial"),
                 this.InitialLockState,
                 (rptFileName),
                 viewerInitialState.Closed,
                 parentWindow);
                }
                else
                {
                    // Direct printing for the single client, with the same true final flag as the
                    // tax-return printer call.
                    lReportCreator.ReportToPrinter(Brarozo.App.Reporting.PDF.API_2.hostingApplication.CompanySecretarialPDF,
                 (lCompaniesHouseClients),
                 rptFolder,
                 true);
                }

                // These flags are read after either the viewer or the printer call returns, so
                // they reflect what happened during that call.
                ReportWasPrinted = lReportCreator.ReportPrinted;
                ReportWasUploaded = lReportCreator.ReportUploaded;

                // Deletion is wrapped so that a file still in use or a permission error cannot
                // make ShowPDF fail after the report is done.
                try
                {
                    // The file is deleted only when this call wrote it, it still exists, and the
                    // environment variable TT_DEVELOP is not exactly "Y". Setting it to "Y" keeps
                    // cosec_form.xml in the working directory so it can be examined; any other
                    // value, or no value, removes the file.
                    if (lPDFXMLFileName != null && File.Exists(lPDFXMLFileName) && Environment.GetEnvironmentVariable("TT_DEVELOP") != "Y")
                    {
                        // If the earlier report call threw, execution never reaches here, and the
                        // written file is left in place.
                        File.Delete(lPDFXMLFileName);
                    }
                }
                catch (Exception)
                {
                    // fail silently
                }
            }
        }

        /// <summary>
        /// Used by the viewer's print and save handlers to decide whether the user's action may go
        /// ahead. It defaults to true, and when _incorporationPrintSaveDelegate is set, that
        /// delegate's out value replaces the default. The delegate is read at click time, so
        /// changing the public field after ShowPDF starts still takes effect.
        /// </summary>
        private void allowPrintSaveRequest(out bool allowRequestToProceed)
        {
            allowRequestToProceed = true;

            if (_incorporationPrintSaveDelegate != null)
            {
                // The delegate must assign its out parameter. Whatever it assigns becomes the
                // answer, so returning false blocks the print or save.
                _incorporationPrintSaveDelegate(out allowRequestToProceed);
            }
        }

        /// <summary>
        /// This returns the same value as ReportWasPrinted. The uploaded status is available only
        /// through ReportWasUploaded.
        /// </summary>
        public bool wasPrinted()
        {
            return ReportWasPrinted;
        }

        /// <summary>
        /// Holds the lock state given to the report creators. It keeps the enum's default value
        /// unless the setter is called.
        /// </summary>
        private reportLockingState _initialLockState;
        /// <summary>
        /// Read by both paths of ShowPDF: as a creator property on the tax-return path and as a
        /// ReportToViewer argument on the Companies House path. It has to be set before ShowPDF for
        /// a non-default state to take effect.
        /// </summary>
        public reportLockingState InitialLockState
        {
            get
            {
                return _initialLockState;
            }
            set
            {
                _initialLockState = value;
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;
using Brarozo.BusinessObjects.CoSec.CHFiling.FormSeeds;
using Brarozo.BusinessObjects.CoSec.CHFiling.FormSubmission;
using NLog;
using CHDataSet = Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers;
using Client = Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers.Client;

/// <summary>
/// Companies House Filing
/// </summary>
namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    ///  Class to perform all operation needs while filling form.
    /// </summary>
    public partial class FormFilingDelegate
    {
        private static HashSet<Forms> IN01FormNumbers = new HashSet<Forms>
        {
            Forms.IN01,
            Forms.IN01RES,
            Forms.IN01RESICVC,
            Forms.IN01SHOS,
            Forms.IN01CS01,
            Forms.IN01SHOSVT2001,
            Forms.IN01SHOSRC2001,
            Forms.IN01SHOSVT1948,
            Forms.IN01SHOSRC1948,
            Forms.IN01SOAC,
            Forms.IN01SOACS01,
            Forms.IN01SOACRES,
            Forms.IN01OTCPlc,
            Forms.IN01OTCLtd
        };
        private static HashSet<Forms> AA01FormNumbers = new HashSet<Forms>
        {
            Forms.AA01,
            Forms.AA01RES,
            Forms.AA01SOAC,
            Forms.AA01RESICVC
        };
        private static HashSet<Forms> CS01FormNumbers = new HashSet<Forms>
        {
            Forms.CS01Limited,
            Forms.CS01Limited_Guarantee,
            Forms.CS01Public_limited_company,
            Forms.CS01Limited_Partnership,
            Forms.CS01Limited_Guarantee_No_Share_Capital,
            Forms.CS01Limited_Partnership_LLP,
            Forms.CS01WithIC,
            Forms.CS01RLLimited,
            Forms.CS01RLLimited_Guarantee,
            Forms.CS01RLLimited_Partnership,
            Forms.CS01RLLimited_Partnership_LLP,
            Forms.CS01RLLimited_Guarantee_No_Share_Capital,
            Forms.CS01RLWthIC
        };
        private static HashSet<Forms> AD01FormNumbers = new HashSet<Forms>
        {
            Forms.AD01WR,
            Forms.AD01NS
        };
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private class clientMessageDetails
        {
            public string CompanyName;
            public Client oCHClient;
            public clientMessageDetails()
            {
                CompanyName = "";
                oCHClient = null;
            }
        }

        private class ParentWindowRef : IWin32Window
        {
            private IntPtr _Handle;

            public IntPtr Handle { get => _Handle; }

            public ParentWindowRef(IntPtr window_handle)
            {
                _Handle = window_handle;
            }
        }
    }
}

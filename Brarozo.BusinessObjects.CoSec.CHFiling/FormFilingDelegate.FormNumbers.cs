/*
 * Groups Forms enum values into four static families (IN01, AA01, CS01, AD01) held in HashSets, so
 * a family test is a single Contains lookup. It also holds a class logger and two private helper
 * types: one pairs a company name with a Client, and one wraps a raw window handle as an
 * IWin32Window.
 */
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
        /// <summary>
        /// Includes both IN01 and LLIN01 variants; Contains(Forms.IN01_ECCT) is true, while
        /// Contains(Forms.AA01) is false because each family lives in its own set.
        /// </summary>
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
            Forms.IN01OTCLtd,
            Forms.IN01_VIDATE,
            Forms.IN01_NCO,
            Forms.IN01_01_2024,
            Forms.IN01_ECCT,
            Forms.IN01_06_2019,
            Forms.IN01_10_16,
            Forms.IN01_10_15,
            Forms.IN01_02_16,
            Forms.LLIN01,
            Forms.LLIN01_VIDATE,
            Forms.LLIN01_NCO,
            Forms.LLIN01_01_2024,
            Forms.LLIN01_ECCT,
            Forms.LLIN01_06_2019
        };
        /// <summary>
        /// AA01 family, including its LLAA01 variants; eight entries in all.
        /// </summary>
        private static HashSet<Forms> AA01FormNumbers = new HashSet<Forms>
        {
            Forms.AA01,
            Forms.AA01RES,
            Forms.AA01SOAC,
            Forms.AA01RESICVC,
            Forms.AA01_10_2019,
            Forms.AA01_ALLOWEXECUTION,
            Forms.LLAA01_10_2019,
            Forms.LLAA01_ALLOWEXECUTION
        };
        /// <summary>
        /// Largest family: plain CS01 types, RL variants, dated variants and LLCS01 variants all
        /// count as CS01 here.
        /// </summary>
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
            Forms.CS01RLWthIC,
            Forms.CS01_Feb2026,
            Forms.CS01_NCO,
            Forms.CS01_01_2024,
            Forms.CS01_ECCT,
            Forms.CS01_10_19,
            Forms.CS01_06_17,
            Forms.CS01_26_02_17,
            Forms.LLCS01_Feb2026,
            Forms.LLCS01_NCO,
            Forms.LLCS01_01_2024,
            Forms.LLCS01_ECCT,
            Forms.LLCS01_06_2017,
            Forms.LLCS01_26_02_17
        };
        /// <summary>
        /// Only the two AD01 values listed count as AD01 here; any other value is treated as
        /// outside the family.
        /// </summary>
        private static HashSet<Forms> AD01FormNumbers = new HashSet<Forms>
        {
            Forms.AD01WR,
            Forms.AD01NS
        };
        /// <summary>
        /// GetCurrentClassLogger names this logger after the containing class, and the static field
        /// means all instances share it.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The constructor starts CompanyName as an empty string and oCHClient as null, so
        /// oCHClient must be assigned before use.
        /// </summary>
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

        /// <summary>
        /// Adapts a raw window handle to IWin32Window so it can be passed as an owner to WinForms
        /// calls; the handle is fixed at construction and is not checked, so IntPtr.Zero is kept as
        /// given.
        /// </summary>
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

/*
 * Maps the form code in formDesc to a Forms value and stores it in formType, so the rest of the
 * class works with one specific form variant. The code is lowercased and matched in a single
 * switch. While brarozoObj.CHState is READYTOSTORE, most cases pick the variant by testing cutover
 * dates with brarozoObj.IsDateOrLater, or by testing the client event's date or registers. In any
 * other state they go by the stored formID, and sometimes also by the current clock. Along the way
 * some cases set _formDescription and checkDate, and the cs01 and llcs01 cases can clear
 * allowFormProduction and allowEfileSend and stop early. A code with no matching case throws.
 */
using System;

using Brarozo.BusinessObjects.CoSec.CHFiling.FilingCore;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    public partial class FormFilingDelegate
    {
        /// <summary>
        /// Reads formDesc, formID and brarozoObj, and writes formType, checkDate, _formDescription
        /// and the two allow flags. Only the sh03 case hands off to another method,
        /// SetSH03FormType. Some cases assign nothing to formType for an unlisted formID, so for
        /// those formType keeps whatever it held before this call. A caller that relies on formType
        /// afterwards should make sure formDesc and formID are set first.
        /// </summary>
        private void SetFormType()
        {
            // All seven thresholds are parsed on every call, even though most cases use none of
            // them. The "dd/MM/yyyy" pattern puts the day first, and InvariantInfo keeps the parse
            // the same under any thread culture. ParseExact throws FormatException if a literal
            // does not fit the pattern. utallowexec is used only by the "363a" case.
            DateTime utallowexec = DateTime.ParseExact("01/10/2008", "dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            // ut288 is the threshold the "88(2)" case compares against the client event date.
            DateTime ut288 = DateTime.ParseExact("01/12/2003", "dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            // ut363a_ol is used only by the "dca" case, where it is compared with the start of the
            // accounting period, not with the event date.
            DateTime ut363a_ol = DateTime.ParseExact("06/04/2008", "dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            // ut363a_mv, together with ut363a_dirid and ut363a_mdp on the next two lines, is
            // passed unchanged to SetSH03FormType by the "sh03" case. That is why they are parsed
            // here and not in that method.
            DateTime ut363a_mv = DateTime.ParseExact("01/02/2010", "dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            // ut363a_dirid also splits the older SH06 variants in the "sh06" case, by the event
            // date.
            DateTime ut363a_dirid = DateTime.ParseExact("30/04/2013", "dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            DateTime ut363a_mdp = DateTime.ParseExact("01/04/2022", "dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            // ut363s_dd splits the event-date choice between the plain and ALLOWEXECUTION variants
            // in the "ch01" and "llch01" cases.
            DateTime ut363s_dd = DateTime.ParseExact("07/06/2014", "dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);

            // could test if formDesc is blank - but we know it's not
            switch (formDesc.ToLower())
            {
                // Both conditions must hold to get the newer variant. In the READYTOSTORE state,
                // an event on or after utallowexec gives AR01_ALLOWEXECUTION, while an event
                // before it gives Form363a. In any other state the result is Form363a whatever the
                // date is.
                case "363a":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE && brarozoObj.ClientEvent.DateOccurred() >= utallowexec)
                        formType = Forms.AR01_ALLOWEXECUTION;  // new validation
                    else
                        formType = Forms.Form363a;  // old validation
                    break;

                // "363ar" always gives AR01_ALLOWEXECUTION, the same value the "363a" case reaches
                // on its newer branch, with no state or date test.
                case "363ar":
                    formType = Forms.AR01_ALLOWEXECUTION;  // new validation
                    break;

                // The cases from here down to "287" are fixed one-to-one mappings. They do not
                // look at the state, formID or dates, and they do not touch checkDate or
                // _formDescription.
                case "288a":
                    formType = Forms.Form288a;
                    break;

                case "288b":
                    formType = Forms.Form288b;
                    break;

                case "288c":
                    formType = Forms.Form288c;
                    break;

                case "225":
                    formType = Forms.Form225;
                    break;

                case "287":
                    formType = Forms.Form287;
                    break;

                // Only a READYTOSTORE filing whose client event reports a computer-format members
                // register gets LLAR01_COMPRegAllowExecution. A false result from
                // RegisterMembersComputerFormat, or any other state, gives Form353.
                case "353":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE && brarozoObj.ClientEvent.RegisterMembersComputerFormat())
                        formType = Forms.LLAR01_COMPRegAllowExecution;  // new validation, computer format register
                    else
                        formType = Forms.Form353;  // old validation
                    break;

                // "353a" forces the computer-format register variant without calling
                // RegisterMembersComputerFormat.
                case "353a":
                    formType = Forms.LLAR01_COMPRegAllowExecution;  // new validation, computer format register
                    break;

                // This follows the same pattern as "353", but tests
                // RegisterDebenturesComputerFormat. Note that the fallback here is Forms.AA01, a
                // different value from the AA01_ALLOWEXECUTION variants chosen by the "aa01" case
                // further down.
                case "190":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE && brarozoObj.ClientEvent.RegisterDebenturesComputerFormat())
                        formType = Forms.AA01_COMPRegAllowExecution;  // new validation, computer format register
                    else
                        formType = Forms.AA01;  // old validation
                    break;

                // "190a" forces AA01_COMPRegAllowExecution, just as "353a" forces the
                // members-register variant.
                case "190a":
                    formType = Forms.AA01_COMPRegAllowExecution;  // new validation, computer format register
                    break;

                // The parentheses are part of the case label, and ToLower leaves them unchanged,
                // so formDesc must contain them exactly. The fallback is Forms.SH01, which is a
                // different value from the SH01_ALLOWEXECUTION and SH01_10_16 values chosen by the
                // "sh01" case.
                case "88(2)":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE && brarozoObj.ClientEvent.DateOccurred() >= ut288)
                        formType = Forms.Form88_2_ALLOWEXECUTION;  // new validation
                    else
                        formType = Forms.SH01;  // old validation
                    break;

                case "88(2)r":
                    formType = Forms.Form88_2_ALLOWEXECUTION;  // new validation
                    break;

                // "einc" maps straight to Forms.IN01, a value that the "in01" case never produces.
                case "einc":
                    formType = Forms.IN01;
                    break;

                // This is the only case that compares a threshold with the accounting period
                // start, which it fetches from brarozoObj for the current client and the event's
                // accounting period. Outside READYTOSTORE the period start is never fetched.
                case "dca":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        // 2008-04-06
                        var acctpdstart = brarozoObj.GetAccountPeriodStart(brarozoObj.Client, brarozoObj.ClientEvent.AccountingPeriod());
                        // The test is strict. A period starting exactly on ut363a_ol is not
                        // earlier, so it takes the DCA_ALLOWEXECUTION branch.
                        if (acctpdstart < ut363a_ol)
                            formType = Forms.DCA;  // old validation
                        else
                            formType = Forms.DCA_ALLOWEXECUTION;  // new validation
                    }
                    else
                    {
                        formType = Forms.DCA;  // old validation
                    }
                    break;

                // "dcar" forces the newer DCA variant with no date lookup.
                case "dcar":
                    formType = Forms.DCA_ALLOWEXECUTION;  // new validation
                    break;

                // The cases for aa02, and later for llaa02, ds02 and the mg and llmg codes, are
                // fixed mappings. Their variant never depends on state, formID or dates.
                case "aa02":
                    formType = Forms.AA02;
                    break;

                case "ad01":
                    // _formDescription is set before the state test, so both branches of ad01
                    // carry this description.
                    _formDescription = "AD01 - Change of Registered Office Address";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        // In the READYTOSTORE state the older AD01 is chosen only when
                        // IsDateOrLater returns false for ECCT_bill_date. That branch also stores
                        // ECCT_bill_date in checkDate, which records the cutover the chosen form
                        // falls short of.
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_bill_date))
                            formType = Forms.AD01_ECCT;
                        else
                        {
                            formType = Forms.AD01;
                            checkDate = DataAccessWrappers.BRAROZO.ECCT_bill_date;
                        }
                    }
                    else
                    {
                        // Outside READYTOSTORE both tests must hold, and the live clock is used,
                        // not any filing date. For example, formID 323 while DateTime.Now is still
                        // before ECCT_bill_date gives AD01, and any other formID gives AD01 at any
                        // time.
                        if (DateTime.Now >= DataAccessWrappers.BRAROZO.ECCT_bill_date && formID == 323)
                            formType = Forms.AD01_ECCT;
                        else
                            formType = Forms.AD01;
                    }
                    break;

                // Unlike ad01, ad02 sets no _formDescription and no checkDate in either branch.
                case "ad02":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.AD02_VIDATE;
                        else
                            formType = Forms.AD02;
                    }
                    else
                    {
                        // Outside READYTOSTORE only formID 395 yields the VIDATE variant, and
                        // there is no clock check, unlike ad01.
                        if (formID == 395)
                            formType = Forms.AD02_VIDATE;
                        else
                            formType = Forms.AD02;
                    }
                    break;

                case "llaa02":
                    formType = Forms.LLAA02;
                    break;

                // The VIDATE test comes first, so a filing that passes both the
                // ECCT_Verification_ID_Update_date test and the june30_2016 test gets AD03_VIDATE,
                // not AD03_10_16.
                case "ad03":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.AD03_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june30_2016))
                            formType = Forms.AD03_10_16;
                        else
                            formType = Forms.AD03;
                        // checkDate is set to june30_2016 whichever of the three variants was
                        // picked above, including AD03_VIDATE.
                        checkDate = DataAccessWrappers.BRAROZO.june30_2016;
                    }
                    else
                    {
                        // Outside READYTOSTORE the variant comes from the formID alone. For
                        // example, 398 gives AD03_VIDATE, 241 gives AD03_10_16, and any other ID,
                        // such as 0, gives AD03.
                        if (formID == 398)
                            formType = Forms.AD03_VIDATE;
                        else if (formID == 241)
                            formType = Forms.AD03_10_16;
                        else
                            formType = Forms.AD03;
                    }
                    break;

                // This mirrors ad03 with AD04 variants and with formIDs 399 and 242 for the
                // non-READYTOSTORE lookup. Here too checkDate is june30_2016 for every
                // READYTOSTORE outcome.
                case "ad04":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.AD04_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june30_2016))
                            formType = Forms.AD04_10_16;
                        else
                            formType = Forms.AD04;
                        checkDate = DataAccessWrappers.BRAROZO.june30_2016;
                    }
                    else
                    {
                        if (formID == 399)
                            formType = Forms.AD04_VIDATE;
                        else if (formID == 242)
                            formType = Forms.AD04_10_16;
                        else
                            formType = Forms.AD04;
                    }
                    break;

                // This is the LLP counterpart of ad03. The test order is the same, and the formIDs
                // are 400 and 243.
                case "llad03":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLAD03_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june30_2016))
                            formType = Forms.LLAD03_10_16;
                        else
                            formType = Forms.LLAD03;
                        checkDate = DataAccessWrappers.BRAROZO.june30_2016;
                    }
                    else
                    {
                        if (formID == 400)
                            formType = Forms.LLAD03_VIDATE;
                        else if (formID == 243)
                            formType = Forms.LLAD03_10_16;
                        else
                            formType = Forms.LLAD03;
                    }
                    break;

                // This is the LLP counterpart of ad04, with formIDs 401 and 244.
                case "llad04":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLAD04_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june30_2016))
                            formType = Forms.LLAD04_10_16;
                        else
                            formType = Forms.LLAD04;
                        checkDate = DataAccessWrappers.BRAROZO.june30_2016;
                    }
                    else
                    {
                        if (formID == 401)
                            formType = Forms.LLAD04_VIDATE;
                        else if (formID == 244)
                            formType = Forms.LLAD04_10_16;
                        else
                            formType = Forms.LLAD04;
                    }
                    break;

                case "ds02":
                    formType = Forms.DS02;
                    break;

                // In the READYTOSTORE state the choice is only between DS01_Feb2026 and
                // DS01_01_2024, so plain DS01 cannot come from this branch.
                case "ds01":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.Feb01_2026))
                            formType = Forms.DS01_Feb2026;
                        else
                            formType = Forms.DS01_01_2024;
                    }
                    else
                    {
                        // formID 407 compares the clock against may01_2024, not against Feb01_2026
                        // as the READYTOSTORE branch does, and picks between DS01_Feb2026 and
                        // plain DS01.
                        if (formID == 407)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.DS01_Feb2026;
                            else
                                formType = Forms.DS01;
                        }
                        else if (formID == 350)
                        {
                            // formID 350 uses the same may01_2024 clock test, but its newer
                            // outcome is DS01_01_2024. Every other formID falls through to plain
                            // DS01.
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.DS01_01_2024;
                            else
                                formType = Forms.DS01;
                        }
                        else
                            formType = Forms.DS01;
                    }
                    break;

                // The mortgage-style cases from here to "aa03" are direct mappings. The "s" and
                // "ll" prefixes pick distinct Forms members and are not derived from one another.
                case "mg06s":
                    formType = Forms.MG06s;
                    break;

                case "mg01s":
                    formType = Forms.MG01s;
                    break;

                case "llmg01s":
                    formType = Forms.LLMG01s;
                    break;

                case "llmg01":
                    formType = Forms.LLMG01;
                    break;

                case "mg04":
                    formType = Forms.MG04;
                    break;

                case "mg04s":
                    formType = Forms.MG04s;
                    break;

                case "mg05s":
                    formType = Forms.MG05s;
                    break;

                case "llmg05s":
                    formType = Forms.LLMG05s;
                    break;

                case "mg02":
                    formType = Forms.MG02;
                    break;

                case "mg02s":
                    formType = Forms.MG02s;
                    break;

                case "mg03s":
                    formType = Forms.MG03s;
                    break;

                case "llmg02":
                    formType = Forms.LLMG02;
                    break;

                case "llmg02s":
                    formType = Forms.LLMG02s;
                    break;

                case "llmg03s":
                    formType = Forms.LLMG03s;
                    break;

                case "mg06":
                    formType = Forms.MG06;
                    break;

                case "llmg06":
                    formType = Forms.LLMG06;
                    break;

                case "llmg06s":
                    formType = Forms.LLMG06s;
                    break;

                case "mg09":
                    formType = Forms.MG09;
                    break;

                case "mg01":
                    formType = Forms.MG01;
                    break;

                case "llmg09":
                    formType = Forms.LLMG09;
                    break;

                case "aa03":
                    formType = Forms.AA03;
                    break;

                // For ch01 the most recent cutover is tested first. Only when neither
                // IsDateOrLater call succeeds does the event date decide between the two oldest
                // variants.
                case "ch01":
                    _formDescription = "CH01 - Change of director's details";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.CH01_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                            formType = Forms.CH01_10_15;
                        else
                        {
                            // The comparison is strict. An event dated exactly ut363s_dd gets
                            // CH01_ALLOWEXECUTION.
                            if (brarozoObj.ClientEvent.DateOccurred() < ut363s_dd)
                                formType = Forms.CH01;  // old validation
                            else
                                formType = Forms.CH01_ALLOWEXECUTION;  // new validation
                            // checkDate is set only on this oldest path. The VIDATE and CH01_10_15
                            // outcomes leave checkDate untouched.
                            checkDate = DataAccessWrappers.BRAROZO.october10_2015;  // check date stored for reformed forms only
                        }
                    }
                    else
                    {
                        // The lookup is ordered by formID, and an unlisted ID falls back to plain
                        // CH01. For example, 197 gives CH01_10_15 and 366 gives CH01_VIDATE.
                        if (formID == 171)
                            formType = Forms.CH01_ALLOWEXECUTION;
                        else if (formID == 197)
                            formType = Forms.CH01_10_15;
                        else if (formID == 366)
                            formType = Forms.CH01_VIDATE;
                        else
                            formType = Forms.CH01;
                    }
                    break;

                // The Brexit variant needs both a date test and the global
                // FilingCore.Common.IsNoDealBrexit flag. When the flag is false, the READYTOSTORE
                // path goes from VIDATE straight to plain CH02.
                case "ch02":
                    _formDescription = "CH02 - Change of corporate director's details";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.CH02_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.brexit_date) && FilingCore.Common.IsNoDealBrexit())
                            formType = Forms.CH02_Brexit;
                        else
                        {
                            formType = Forms.CH02;
                            // checkDate points at brexit_date only when the no-deal flag is on.
                            // With the flag off, CH02 is chosen and checkDate is left as it was.
                            if (FilingCore.Common.IsNoDealBrexit())
                                checkDate = DataAccessWrappers.BRAROZO.brexit_date;
                        }
                    }
                    else
                    {
                        // Outside READYTOSTORE only formIDs 81, 307 and 367 assign a variant. Any
                        // other ID assigns nothing here, so formType keeps its earlier value.
                        if (formID == 81)
                            formType = Forms.CH02;
                        else if (formID == 307)
                            formType = Forms.CH02_Brexit;
                        else if (formID == 367)
                            formType = Forms.CH02_VIDATE;
                    }
                    break;

                case "ch03":
                    formType = Forms.CH03;
                    break;

                // The logic matches ch02: the VIDATE date first, then the brexit_date test
                // combined with the no-deal flag, then plain CH04 with a conditional brexit
                // checkDate.
                case "ch04":
                    _formDescription = "CH04 - Change of corporate secretary's details";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.CH04_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.brexit_date) && FilingCore.Common.IsNoDealBrexit())
                            formType = Forms.CH04_Brexit;
                        else
                        {
                            formType = Forms.CH04;
                            if (FilingCore.Common.IsNoDealBrexit())
                                checkDate = DataAccessWrappers.BRAROZO.brexit_date;
                        }
                    }
                    else
                    {
                        {

                            // The extra brace block changes nothing. As with ch02, only formIDs
                            // 83, 309 and 370 assign formType.
                            if (formID == 83)
                                formType = Forms.CH04;
                            else if (formID == 309)
                                formType = Forms.CH04_Brexit;
                            else if (formID == 370)
                                formType = Forms.CH04_VIDATE;
                        }
                    }
                    break;

                // tm01 nests its tests differently from most cases: october10_2015 is tested
                // first, and the VIDATE date is checked only inside that branch. A filing must
                // pass both tests to get TM01_VIDATE.
                case "tm01":
                    _formDescription = "TM01 - Termination of appointment of director";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                                formType = Forms.TM01_VIDATE;
                            else
                                formType = Forms.TM01_10_15;
                        }
                        else
                        {
                            // TM01 is the only tm01 outcome that records a checkDate, and it
                            // records the october10_2015 cutover.
                            formType = Forms.TM01;
                            checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                        }
                    }
                    else
                    {
                        // Outside READYTOSTORE, formID 198 gives TM01_10_15, 393 gives
                        // TM01_VIDATE, and everything else gives TM01.
                        if (formID == 198)
                            formType = Forms.TM01_10_15;
                        else if (formID == 393)
                            formType = Forms.TM01_VIDATE;
                        else
                            formType = Forms.TM01;
                    }
                    break;

                // tm02 has just two variants, split by the VIDATE date when READYTOSTORE and by
                // formID 394 otherwise. It sets no checkDate.
                case "tm02":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.TM02_VIDATE;
                        else
                            formType = Forms.TM02;
                    }
                    else
                    {
                        if (formID == 394)
                            formType = Forms.TM02_VIDATE;
                        else
                            formType = Forms.TM02;
                    }
                    break;

                // Here the VIDATE test comes first, before the october10_2015 test, which is the
                // reverse of the order used by the company tm01 case.
                case "lltm01":
                    _formDescription = "LL TM01 - Termination of appointment of member of a Limited Liability Partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLTM01_VIDATE;
                        else
                        {
                            // Only the pre-october10_2015 path stores a checkDate. LLTM01_10_15
                            // leaves checkDate as it was.
                            if (!brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                            {
                                formType = Forms.LLTM01;
                                checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                            }
                            else
                                formType = Forms.LLTM01_10_15;
                        }
                    }
                    else
                    {
                        // formIDs 402 and 202 select the newer LLP termination variants. Any other
                        // ID gives LLTM01.
                        if (formID == 402)
                            formType = Forms.LLTM01_VIDATE;
                        else if (formID == 202)
                            formType = Forms.LLTM01_10_15;
                        else
                            formType = Forms.LLTM01;
                    }
                    break;

                // aa01 has only two variants. AA01_10_2019 needs both a pass on the brexit_date
                // test and the no-deal flag. Otherwise the result is AA01_ALLOWEXECUTION, with
                // checkDate set to brexit_date only when the flag is on.
                case "aa01":
                    _formDescription = "AA01 - Change of accounting reference date";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.brexit_date) && FilingCore.Common.IsNoDealBrexit())
                            formType = Forms.AA01_10_2019;
                        else
                        {
                            formType = Forms.AA01_ALLOWEXECUTION;
                            if (FilingCore.Common.IsNoDealBrexit())
                                checkDate = DataAccessWrappers.BRAROZO.brexit_date;
                        }
                    }
                    else
                    {
                        // Only formIDs 79 and 315 assign formType outside READYTOSTORE. Other IDs
                        // leave it as it was.
                        if (formID == 79)
                            formType = Forms.AA01_ALLOWEXECUTION;
                        else if (formID == 315)
                            formType = Forms.AA01_10_2019;
                    }
                    break;

                // This is the LLP form of aa01, with the same logic. Outside READYTOSTORE the
                // formIDs are 103 and 316.
                case "llaa01":
                    _formDescription = "LL AA01 - Change of accounting reference date of a Limited Liability Partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.brexit_date) && FilingCore.Common.IsNoDealBrexit())
                            formType = Forms.LLAA01_10_2019;
                        else
                        {
                            formType = Forms.LLAA01_ALLOWEXECUTION;
                            if (FilingCore.Common.IsNoDealBrexit())
                                checkDate = DataAccessWrappers.BRAROZO.brexit_date;
                        }
                    }
                    else
                    {
                        if (formID == 103)
                            formType = Forms.LLAA01_ALLOWEXECUTION;
                        else if (formID == 316)
                            formType = Forms.LLAA01_10_2019;
                    }
                    break;

                // The october10_2015 test comes first, so a filing before that cutover gets LLAP01
                // even if the VIDATE test would pass. That branch sets no checkDate.
                case "llap01":
                    _formDescription = "LL AP01 - Appointment of member of a Limited Liability Partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (!brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                            formType = Forms.LLAP01;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLAP01_VIDATE;
                        else
                        {
                            // On this branch checkDate is set to october10_2015 along with
                            // LLAP01_10_15.
                            formType = Forms.LLAP01_10_15;
                            checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                        }
                    }
                    else
                    {
                        // formID 364 gives LLAP01_VIDATE, 200 gives LLAP01_10_15, and any other ID
                        // gives LLAP01.
                        if (formID == 364)
                            formType = Forms.LLAP01_VIDATE;
                        else if (formID == 200)
                            formType = Forms.LLAP01_10_15;
                        else
                            formType = Forms.LLAP01;
                    }
                    break;

                // llap02 layers three cutovers: VIDATE first, then october10_2015, and then
                // brexit_date together with the no-deal flag.
                case "llap02":
                    _formDescription = "LL AP02 - Appointment of corporate member of a Limited Liability Partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLAP02_VIDATE;
                        else
                        {
                            if (!brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                            {
                                formType = Forms.LLAP02;
                                checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                            }
                            else
                            {
                                // Reached only once october10_2015 has passed. With the no-deal
                                // flag off, the result is always LLAP02_10_15 here, and no
                                // checkDate is set.
                                if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.brexit_date) && FilingCore.Common.IsNoDealBrexit())
                                    formType = Forms.LLAP02_10_2019;
                                else
                                {
                                    formType = Forms.LLAP02_10_15;
                                    if (FilingCore.Common.IsNoDealBrexit())
                                        checkDate = DataAccessWrappers.BRAROZO.brexit_date;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The IDs are tested in the order 365, 310, 201. An unlisted ID gives
                        // plain LLAP02.
                        if (formID == 365)
                            formType = Forms.LLAP02_VIDATE;
                        else if (formID == 310)
                            formType = Forms.LLAP02_10_2019;
                        else if (formID == 201)
                            formType = Forms.LLAP02_10_15;
                        else
                            formType = Forms.LLAP02;
                    }
                    break;

                // This has the same shape as ad01, using LLAD01 variants and the ECCT_bill_date
                // cutover.
                case "llad01":
                    _formDescription = "LL AD01 - Change of Registered Office Address of a Limited Liability Partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_bill_date))
                            formType = Forms.LLAD01_ECCT;
                        else
                        {
                            formType = Forms.LLAD01;
                            checkDate = DataAccessWrappers.BRAROZO.ECCT_bill_date;
                        }
                    }
                    else
                    {
                        // Both conditions are required, just as in ad01 but written in the other
                        // order. For example, formID 325 after ECCT_bill_date by the clock gives
                        // LLAD01_ECCT.
                        if (formID == 325 && DateTime.Now >= DataAccessWrappers.BRAROZO.ECCT_bill_date)
                            formType = Forms.LLAD01_ECCT;
                        else
                            formType = Forms.LLAD01;
                    }
                    break;

                // This is the LLP counterpart of ad02. formID 396 selects the VIDATE variant
                // outside READYTOSTORE.
                case "llad02":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLAD02_VIDATE;
                        else
                            formType = Forms.LLAD02;
                    }
                    else
                    {
                        if (formID == 396)
                            formType = Forms.LLAD02_VIDATE;
                        else
                            formType = Forms.LLAD02;
                    }
                    break;

                // Among the non-VIDATE outcomes, the event date matters only before
                // october10_2015. After that cutover LLCH01_10_15 is chosen without looking at the
                // event.
                case "llch01":
                    _formDescription = "LL CH01 - Change of details of a member of a Limited Liability Partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLCH01_VIDATE;
                        else
                        {
                            if (!brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                            {
                                // not dated - two different forms again!
                                if (brarozoObj.ClientEvent.DateOccurred() < ut363s_dd)
                                    formType = Forms.LLCH01;  //  old validation
                                else
                                    formType = Forms.LLCH01_ALLOWEXECUTION; // new validation
                                // checkDate is set here for both event-date outcomes. The
                                // LLCH01_10_15 and VIDATE branches leave it untouched.
                                checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                            }
                            else
                                formType = Forms.LLCH01_10_15;
                        }
                    }
                    else
                    {
                        // formIDs 172, 203 and 371 pick the ALLOWEXECUTION, 10_15 and VIDATE
                        // variants in that order of testing. Any other ID gives LLCH01.
                        if (formID == 172)
                            formType = Forms.LLCH01_ALLOWEXECUTION;
                        else if (formID == 203)
                            formType = Forms.LLCH01_10_15;
                        else if (formID == 371)
                            formType = Forms.LLCH01_VIDATE;
                        else
                            formType = Forms.LLCH01;
                    }
                    break;

                // Here the october10_2015 test comes before the VIDATE test, so a pre-cutover
                // filing gets LLCH02 whatever the VIDATE result would be.
                case "llch02":
                    _formDescription = "LLCH02 - Change of details of a corporate member of a Limited Liability Partnership";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (!brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                        {
                            formType = Forms.LLCH02;
                            checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                        }
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLCH02_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.brexit_date) && FilingCore.Common.IsNoDealBrexit())
                            formType = Forms.LLCH02_10_2019;
                        else
                        {
                            // This is the fallback once october10_2015 has passed and neither
                            // VIDATE nor the Brexit pair applies. checkDate moves to brexit_date
                            // only under the no-deal flag.
                            formType = Forms.LLCH02_10_15;
                            if (FilingCore.Common.IsNoDealBrexit())
                                checkDate = DataAccessWrappers.BRAROZO.brexit_date;
                        }
                    }
                    else
                    {
                        // The ID lookup order is 372, 311, 205. Anything else gives LLCH02.
                        if (formID == 372)
                            formType = Forms.LLCH02_VIDATE;
                        else if (formID == 311)
                            formType = Forms.LLCH02_10_2019;
                        else if (formID == 205)
                            formType = Forms.LLCH02_10_15;
                        else
                            formType = Forms.LLCH02;
                    }
                    break;

                // llad05 ignores the state and the dates, and only formID 190 switches to the
                // Dormant10_2018 variant.
                case "llad05":
                    if (formID == 190)
                        formType = Forms.PFLLAD05_Dormant10_2018;
                    else
                        formType = Forms.PFLLAD05_Dormant;
                    break;

                case "llds02":
                    formType = Forms.LLDS02;
                    break;

                case "llde01":
                    formType = Forms.LLDE01;
                    break;

                // In the READYTOSTORE state the result is LLNM01_01_2024 or LLNM01_10_15,
                // depending on the may01_2024 test.
                case "llnm01":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                            formType = Forms.LLNM01_01_2024;
                        else 
                            formType = Forms.LLNM01_10_15;
                    }
                    else
                    {
                        // Outside READYTOSTORE only formID 353 assigns a variant, chosen by the
                        // clock against may01_2024. Other IDs leave formType unchanged.
                        if (formID == 353)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.LLNM01_01_2024;
                            else
                                formType = Forms.LLNM01_10_15;
                        }
                    }
                    break;

                case "llmg04":
                    formType = Forms.LLMG04;
                    break;

                case "llmg04s":
                    formType = Forms.LLMG04s;
                    break;

                // This is the only case that sets _formDescription inside the READYTOSTORE branch.
                // A non-READYTOSTORE sh01 filing does not get this description.
                case "sh01":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        _formDescription = "SH01 - Return of Allotment Shares";
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june30_2016))
                            formType = Forms.SH01_10_16;
                        else
                            formType = Forms.SH01_ALLOWEXECUTION;
                        // checkDate is set to june30_2016 after either sh01 variant has been
                        // chosen.
                        checkDate = DataAccessWrappers.BRAROZO.june30_2016;
                    }
                    else
                    {
                        // formID 227 gives SH01_10_16, and any other ID gives SH01_ALLOWEXECUTION.
                        if (formID == 227)
                            formType = Forms.SH01_10_16;
                        else
                            formType = Forms.SH01_ALLOWEXECUTION;
                    }
                    break;

                // Passing the june30_2016 test gives plain SH02, and failing it gives
                // SH02_ALLOWEXECUTION. No checkDate is set.
                case "sh02":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june30_2016))
                            formType = Forms.SH02;
                        else
                            formType = Forms.SH02_ALLOWEXECUTION;
                    }
                    else
                    {
                        // formID 228 maps to plain SH02, and all other IDs map to
                        // SH02_ALLOWEXECUTION.
                        if (formID == 228)
                            formType = Forms.SH02;
                        else
                            formType = Forms.SH02_ALLOWEXECUTION;
                    }
                    break;

                // The whole sh03 choice is made by SetSH03FormType, which receives the three
                // thresholds parsed at the top of this method.
                case "sh03":
                    SetSH03FormType(ut363a_mv, ut363a_dirid, ut363a_mdp);
                    break;

                // Once june30_2016 has passed, SH06_10_16 wins. Otherwise the event date is
                // compared with ut363a_dirid.
                case "sh06":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        // The two comparisons with ut363a_dirid are complementary, so in practice
                        // one of them always applies. An event exactly on ut363a_dirid goes to
                        // SH06_06_14.
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june30_2016))
                            formType = Forms.SH06_10_16;
                        else if (brarozoObj.ClientEvent.DateOccurred() < ut363a_dirid)
                            formType = Forms.SH06;
                        else if (brarozoObj.ClientEvent.DateOccurred() >= ut363a_dirid)
                            formType = Forms.SH06_06_14;
                    }
                    else
                    {
                        // formID 229 gives SH06_10_16, 169 gives SH06_06_14, and anything else
                        // gives SH06.
                        if (formID == 229)
                            formType = Forms.SH06_10_16;
                        else if (formID == 169)
                            formType = Forms.SH06_06_14;
                        else
                            formType = Forms.SH06;
                    }
                    break;

                case "sh08":
                    formType = Forms.SH08;
                    break;

                case "sh09":
                    formType = Forms.SH09;
                    break;

                // ar01 looks at formID even in the READYTOSTORE state, but only on the
                // pre-october10_2015 path.
                case "ar01":
                    _formDescription = "AR01 - Annual Return";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (!brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                        {
                            // For example, a READYTOSTORE filing before october10_2015 with formID
                            // 74 gets AR01_2009, while any other ID gets AR01. Both are followed
                            // by checkDate being set to october10_2015.
                            if(formID == 74)
                                formType = Forms.AR01_2009;
                            else
                                formType = Forms.AR01;
                            checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                        }
                        else
                        {
                            // After october10_2015 the tests run from newest to oldest:
                            // june30_2016, then february1_2016. Only the oldest outcome,
                            // AR01_10_15, records a checkDate, which is february1_2016.
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june30_2016))
                                formType = Forms.AR01C_10_16;
                            else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.february1_2016))
                                formType = Forms.AR01C;
                            else
                            {
                                formType = Forms.AR01_10_15;
                                checkDate = DataAccessWrappers.BRAROZO.february1_2016;
                            }
                        }
                    }
                    else
                    {
                        // There are five outcomes outside READYTOSTORE: 74, 196, 206 and 245 map
                        // to the listed variants, and any other ID maps to AR01.
                        if (formID == 74)
                            formType = Forms.AR01_2009;
                        else if (formID == 196)
                            formType = Forms.AR01_10_15;
                        else if (formID == 206)
                            formType = Forms.AR01C;
                        else if (formID == 245)
                            formType = Forms.AR01C_10_16;
                        else
                            formType = Forms.AR01;
                    }
                    break;

                // llar01 has the same structure as ar01 except that it has no june30_2016 step and
                // no formID check inside the READYTOSTORE branch.
                case "llar01":
                    _formDescription = "LL AR01 - Annual Return of a Limited Liability Partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (!brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                        {
                            formType = Forms.LLAR01;
                            checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                        }
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.february1_2016))
                                formType = Forms.LLAR01_02_16;
                            else
                            {
                                formType = Forms.LLAR01_10_15;
                                checkDate = DataAccessWrappers.BRAROZO.february1_2016;
                            }
                        }
                    }
                    else
                    {
                        // formID 204 gives LLAR01_10_15, 207 gives LLAR01_02_16, and other IDs
                        // give LLAR01.
                        if (formID == 204)
                            formType = Forms.LLAR01_10_15;
                        else if (formID == 207)
                            formType = Forms.LLAR01_02_16;
                        else
                            formType = Forms.LLAR01;
                    }
                    break;

                // in01 has the deepest chain. The VIDATE cutover is tested first, and then the
                // cutovers from newest to oldest, each with its own checkDate rule.
                case "in01":
                    _formDescription = "IN01 - Application to register a company";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        // Even past the VIDATE cutover, formID still chooses between IN01_VIDATE
                        // (ID 404) and IN01_NCO (any other ID).
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                        {
                            // newly introduced forms for see todays non corp director / psc
                            if (formID == 404)
                                formType = Forms.IN01_VIDATE;
                            else
                                formType = Forms.IN01_NCO;
                        }
                        else
                        {
                            // Of the steps below, only those from june30_2016 downward set
                            // checkDate. The may01_2024 and ECCT_bill_date outcomes leave it
                            // unchanged.
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                                formType = Forms.IN01_01_2024;
                            else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_bill_date))
                                formType = Forms.IN01_ECCT;
                            else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june30_2016))
                            {
                                // Inside the june30_2016 window, the Brexit pair picks
                                // IN01_06_2019 and sets checkDate to the next cutover,
                                // ECCT_bill_date. Otherwise IN01_10_16 is chosen, with checkDate
                                // set to brexit_date only under the no-deal flag.
                                if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.brexit_date) && FilingCore.Common.IsNoDealBrexit())
                                {
                                    formType = Forms.IN01_06_2019;
                                    checkDate = DataAccessWrappers.BRAROZO.ECCT_bill_date;
                                }
                                else
                                {
                                    formType = Forms.IN01_10_16;
                                    if (FilingCore.Common.IsNoDealBrexit())
                                        checkDate = DataAccessWrappers.BRAROZO.brexit_date;
                                }
                            }
                            else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                            {
                                // When the june30_2016 test fails but the october10_2015 test
                                // passes, IN01_10_15 is chosen and checkDate points forward to
                                // june30_2016.
                                formType = Forms.IN01_10_15;
                                checkDate = DataAccessWrappers.BRAROZO.june30_2016;
                            }
                            else
                            {
                                // This is the oldest in01 outcome. It is IN01_02_16, and checkDate
                                // points to october10_2015.
                                formType = Forms.IN01_02_16;
                                checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                            }
                        }
                    }
                    else
                    {

                        // Outside READYTOSTORE, formID 404 still checks the clock. Before
                        // ECCT_Verification_ID_Update_date it gives IN01_01_2024, and from then on
                        // IN01_VIDATE.
                        if (formID == 404)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date)
                                formType = Forms.IN01_VIDATE;
                            else
                                formType = Forms.IN01_01_2024;
                        }
                        else if (formID == 329)
                            formType = Forms.IN01_01_2024;
                        else if (formID == 322)
                            formType = Forms.IN01_ECCT;
                        else if (formID == 308)
                            formType = Forms.IN01_06_2019;
                        else if (formID == 230)
                            formType = Forms.IN01_10_16;
                        else if (formID == 199)
                            formType = Forms.IN01_10_15;
                        else
                            formType = Forms.IN01_02_16;
                    }
                    break;

                // llin01 follows in01 but has no june30_2016 or october10_2015 steps. Its oldest
                // READYTOSTORE outcome is plain LLIN01.
                case "llin01":
                    _formDescription = "LL IN01 - Application to register a limited liability partnership";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        // s2iv 16-608.001 - new validation only for the most recent version of the form
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                        {
                            // s1v 17-861.001 - NCO forms
                            if (formID == 403)
                                formType = Forms.LLIN01_VIDATE;
                            else
                                formType = Forms.LLIN01_NCO;
                        }
                        else
                        {
                            // Tests run from newest to oldest. Only the two oldest outcomes below
                            // write checkDate, and the last one does so only under the no-deal
                            // flag.
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                                formType = Forms.LLIN01_01_2024;
                            else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_bill_date))
                                formType = Forms.LLIN01_ECCT;
                            else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.brexit_date) && FilingCore.Common.IsNoDealBrexit())
                            {
                                formType = Forms.LLIN01_06_2019;
                                checkDate = DataAccessWrappers.BRAROZO.ECCT_bill_date;
                            }
                            else
                            {
                                formType = Forms.LLIN01;
                                if (FilingCore.Common.IsNoDealBrexit())
                                    checkDate = DataAccessWrappers.BRAROZO.brexit_date;
                            }
                        }
                    }
                    else
                    {
                        // s1v 17-861.001
                        if (formID == 266)
                            formType = Forms.LLIN01;
                        else if (formID == 312)
                            formType = Forms.LLIN01_06_2019;
                        else if (formID == 326)
                            formType = Forms.LLIN01_ECCT;
                        else if (formID == 330)
                            formType = Forms.LLIN01_01_2024;
                        else if (formID == 403)
                            formType = Forms.LLIN01_VIDATE;
                        else if (formID == 412)
                        {
                            // formID 412 is tested last. On or after Feb01_2026 by the clock it
                            // gives LLIN01_NCO, and before that LLIN01_VIDATE. An ID that matches
                            // none of the listed values leaves formType unchanged.
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.Feb01_2026)
                                formType = Forms.LLIN01_NCO;
                            else
                                formType = Forms.LLIN01_VIDATE;
                        }
                    }
                    break;

                // As in llap01, october10_2015 is tested before VIDATE, so a pre-cutover filing
                // gets plain AP01 and no checkDate.
                case "ap01":
                    _formDescription = "AP01 - Appointment of director";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (!brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                            formType = Forms.AP01;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.AP01_VIDATE;
                        else
                        {
                            // checkDate is set to october10_2015 only on this AP01_10_15 branch.
                            formType = Forms.AP01_10_15;
                            checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                        }
                    }
                    else 
                    {
                        // formID 192 gives AP01_10_15, 360 gives AP01_VIDATE, and any other ID
                        // gives AP01.
                        if (formID == 192)
                            formType = Forms.AP01_10_15;
                        else if (formID == 360)
                            formType = Forms.AP01_VIDATE;
                        else
                            formType = Forms.AP01;
                    }
                    break;

                // ap02 tests VIDATE first, then october10_2015, then the Brexit pair, the same
                // order as llap02.
                case "ap02":
                    _formDescription = "AP02 - Appointment of corporate director";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.AP02_VIDATE;
                        else if (!brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                        {
                            formType = Forms.AP02;
                            checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                        }
                        else
                        {
                            // With the no-deal flag off, every post-october10_2015 non-VIDATE
                            // filing gets AP02_10_15, and checkDate is not touched.
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.brexit_date) && FilingCore.Common.IsNoDealBrexit())
                                formType = Forms.AP02_10_2019;
                            else
                            {
                                formType = Forms.AP02_10_15;
                                if (FilingCore.Common.IsNoDealBrexit())
                                    checkDate = DataAccessWrappers.BRAROZO.brexit_date;
                            }
                        }
                    }
                    else
                    {
                        // The ID order is 361, 305, 193. Unlisted IDs give AP02.
                        if (formID == 361)
                            formType = Forms.AP02_VIDATE;
                        else if (formID == 305)
                            formType = Forms.AP02_10_2019;
                        else if (formID == 193)
                            formType = Forms.AP02_10_15;
                        else
                            formType = Forms.AP02;
                    }
                    break;

                // ap03 tests october10_2015 before VIDATE and has no Brexit step. The pre-cutover
                // path alone records checkDate.
                case "ap03":
                    _formDescription = "AP03 - Appointment of secretary";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (!brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                        {
                            formType = Forms.AP03;
                            checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                        }
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.AP03_VIDATE;
                        else
                            formType = Forms.AP03_10_15;
                    }
                    else
                    {
                        // formID 362 gives AP03_VIDATE, 194 gives AP03_10_15, and others give
                        // AP03.
                        if (formID == 362)
                            formType = Forms.AP03_VIDATE;
                        else if (formID == 194)
                            formType = Forms.AP03_10_15;
                        else
                            formType = Forms.AP03;
                    }
                    break;

                // This mirrors ap02 for corporate secretaries, with formIDs 363, 306 and 195 for
                // the non-READYTOSTORE lookup.
                case "ap04":
                    _formDescription = "AP04 - Appointment of corporate secretary";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.AP04_VIDATE;
                        else if (!brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.october10_2015))
                        {
                            formType = Forms.AP04;
                            checkDate = DataAccessWrappers.BRAROZO.october10_2015;
                        }
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.brexit_date) && FilingCore.Common.IsNoDealBrexit())
                                formType = Forms.AP04_10_2019;
                            else
                            {
                                formType = Forms.AP04_10_15;
                                if (FilingCore.Common.IsNoDealBrexit())
                                    checkDate = DataAccessWrappers.BRAROZO.brexit_date;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 363)
                            formType = Forms.AP04_VIDATE;
                        else if (formID == 306)
                            formType = Forms.AP04_10_2019;
                        else if (formID == 195)
                            formType = Forms.AP04_10_15;
                        else
                            formType = Forms.AP04;
                    }
                    break;

                // ad05 ignores state and dates. formID 189 maps to PFLLAD05_10_2018, and any other
                // ID to PFAD05_Dormant.
                case "ad05":
                    if (formID == 189)
                        formType = Forms.PFLLAD05_10_2018;
                    else
                        formType = Forms.PFAD05_Dormant;
                    break;

                // nm01 and the nm02–nm05 cases after it share one shape. In READYTOSTORE the
                // may01_2024 test picks between the _01_2024 and _ECCT variants.
                case "nm01":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                            formType = Forms.NM01_01_2024;
                        else
                            formType = Forms.NM01_ECCT;
                    }
                    else
                    {
                        // Outside READYTOSTORE only this one formID assigns, and the clock against
                        // may01_2024 decides the variant. Any other ID leaves formType unchanged.
                        if (formID == 354)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.NM01_01_2024;
                            else
                                formType = Forms.NM01_ECCT;
                        }
                    }
                    break;

                // This is the same pattern as nm01, and here the formID is 355.
                case "nm02":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                            formType = Forms.NM02_01_2024;
                        else
                            formType = Forms.NM02_ECCT;
                    }
                    else
                    {
                        if (formID == 355)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.NM02_01_2024;
                            else
                                formType = Forms.NM02_ECCT;
                        }
                    }
                    break;

                // This is the same pattern again, and here formID 356 is the only ID consulted
                // outside READYTOSTORE.
                case "nm03":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                            formType = Forms.NM03_01_2024;
                        else
                            formType = Forms.NM03_ECCT;
                    }
                    else
                    {
                        if (formID == 356)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.NM03_01_2024;
                            else
                                formType = Forms.NM03_ECCT;
                        }
                    }
                    break;

                // This is the same pattern, and here the formID is 351.
                case "nm04":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                            formType = Forms.NM04_01_2024;
                        else
                            formType = Forms.NM04_ECCT;
                    }
                    else
                    {
                        if (formID == 351)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.NM04_01_2024;
                            else
                                formType = Forms.NM04_ECCT;
                        }
                    }
                    break;

                // This is the same pattern, and here the formID is 352.
                case "nm05":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                            formType = Forms.NM05_01_2024;
                        else
                            formType = Forms.NM05_ECCT;
                    }
                    else
                    {
                        if (formID == 352)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.NM05_01_2024;
                            else
                                formType = Forms.NM05_ECCT;
                        }
                    }
                    break;

                // nm06 has a single variant and no state or date logic.
                case "nm06":
                    formType = Forms.NM06;
                    break;

                // This is the LLP counterpart of ds01, with identical branch logic. The formIDs
                // are 408 and 348.
                case "llds01":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.Feb01_2026))
                            formType = Forms.LLDS01_Feb2026;
                        else
                            formType = Forms.LLDS01_01_2024;
                    }
                    else
                    {
                        if (formID == 408)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.LLDS01_Feb2026;
                            else
                                formType = Forms.LLDS01;
                        }
                        else if (formID == 348)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.LLDS01_01_2024;
                            else
                                formType = Forms.LLDS01;
                        }
                        else
                            formType = Forms.LLDS01;
                    }
                    break;

                // The 42(n) and ers(n) codes from here to mr01 are direct mappings. The
                // parentheses must appear in formDesc because the labels contain them.
                case "42(10)":
                    formType = Forms.Form42_10;
                    break;
                case "42(11)":
                    formType = Forms.Form42_11;
                    break;
                case "42(12)":
                    formType = Forms.Form42_12;
                    break;
                case "42(13)":
                    formType = Forms.Form42_13;
                    break;
                case "42(14)":
                    formType = Forms.Form42_14;
                    break;
                case "ers(15)":
                    formType = Forms.ERS15;
                    break;
                case "ers(16)":
                    formType = Forms.ERS16;
                    break;
                case "ers(17)":
                    formType = Forms.ERS17;
                    break;
                case "ers(18)":
                    formType = Forms.ERS18;
                    break;
                case "ers(19)":
                    formType = Forms.ERS19;
                    break;
                case "ers(20)":
                    formType = Forms.ERS20;
                    break;
                case "ers(21)":
                    formType = Forms.ERS21;
                    break;
                case "ers(22)":
                    formType = Forms.ERS22;
                    break;
                case "ers(23)":
                    formType = Forms.ERS23;
                    break;
                case "ers(24)":
                    formType = Forms.ERS24;
                    break;
                case "ers(25)":
                    formType = Forms.ERS25;
                    break;
                case "ers(26)":
                    formType = Forms.ERS26;
                    break;
                // In READYTOSTORE, mr01 consults formID first. Only ID 338 reaches the may01_2024
                // date test, and ID 173 or any other ID maps without dates.
                case "mr01":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        // For example, a READYTOSTORE filing with formID 338 that fails the
                        // may01_2024 test gets MR01_06_2014, not plain MR01.
                        if (formID == 338)
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                                formType = Forms.MR01_01_2024;
                            else
                                formType = Forms.MR01_06_2014;
                        }
                        else
                        {
                            if (formID == 173)
                                formType = Forms.MR01_06_2014;
                            else
                                formType = Forms.MR01;
                        }
                    }
                    else
                    {
                        // The non-READYTOSTORE path uses the same IDs but swaps the IsDateOrLater
                        // call for the live clock.
                        if (formID == 338)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.MR01_01_2024;
                            else
                                formType = Forms.MR01_06_2014;
                        }
                        else if (formID == 173)
                            formType = Forms.MR01_06_2014;
                        else
                            formType = Forms.MR01;
                    }
                    break;

                // This has the same structure as mr01, and the IDs are 339 for the dated choice
                // and 174 for MR02_06_2014.
                case "mr02":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (formID == 339)
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                                formType = Forms.MR02_01_2024;
                            else
                                formType = Forms.MR02_06_2014;
                        }
                        else
                        {
                            if (formID == 174)
                                formType = Forms.MR02_06_2014;
                            else
                                formType = Forms.MR02;
                        }
                    }
                    else
                    {
                        if (formID == 339)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.MR02_01_2024;
                            else
                                formType = Forms.MR02_06_2014;
                        }
                        else if (formID == 174)
                            formType = Forms.MR02_06_2014;
                        else
                            formType = Forms.MR02;
                    }
                    break;

                // This has the same structure as mr01, and the IDs are 340 and 175.
                case "mr03":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (formID == 340)
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                                formType = Forms.MR03_01_2024;
                            else
                                formType = Forms.MR03_06_2014;
                        }
                        else
                        {
                            if (formID == 175)
                                formType = Forms.MR03_06_2014;
                            else
                                formType = Forms.MR03;
                        }
                    }
                    else
                    {
                        if (formID == 340)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.MR03_01_2024;
                            else
                                formType = Forms.MR03_06_2014;
                        }
                        else if (formID == 175)
                            formType = Forms.MR03_06_2014;
                        else
                            formType = Forms.MR03;
                    }
                    break;

                // mr04, mr05 and mr07 depend only on formID (176, 177 and 178 respectively),
                // whatever the state.
                case "mr04":
                    if (formID == 176)
                        formType = Forms.MR04_06_2014;
                    else
                        formType = Forms.MR04;
                    break;

                case "mr05":
                    if (formID == 177)
                        formType = Forms.MR05_06_2014;
                    else
                        formType = Forms.MR05;
                    break;

                case "mr06":
                    formType = Forms.MR06;
                    break;

                case "mr07":
                    if (formID == 178)
                        formType = Forms.MR07_06_2014;
                    else
                        formType = Forms.MR07;
                    break;

                // Unlike mr01, mr08 ignores formID in the READYTOSTORE state and goes by the
                // may01_2024 test alone.
                case "mr08":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                            formType = Forms.MR08_01_2024;
                        else
                            formType = Forms.MR08;
                    }
                    else
                    {
                        // Outside READYTOSTORE only formID 344 can reach MR08_01_2024, and only
                        // once the clock passes may01_2024.
                        if (formID == 344)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.MR08_01_2024;
                            else
                                formType = Forms.MR08;
                        }
                        else
                            formType = Forms.MR08;
                    }
                    break;

                // In READYTOSTORE mr09 never yields plain MR09. It chooses between the 01_2024 and
                // 06_2014 variants by date.
                case "mr09":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                            formType = Forms.MR09_01_2024;
                        else
                            formType = Forms.MR09_06_2014;
                    }
                    else
                    {
                        // formID 345 is decided by the clock, 179 gives MR09_06_2014, and anything
                        // else gives MR09.
                        if (formID == 345)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.MR09_01_2024;
                            else
                                formType = Forms.MR09_06_2014;
                        }
                        else if (formID == 179)
                            formType = Forms.MR09_06_2014;
                        else
                            formType = Forms.MR09;
                    }
                    break;

                // This is the same pattern as mr09, with formIDs 346 and 180.
                case "mr10":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                            formType = Forms.MR10_01_2024;
                        else
                            formType = Forms.MR10_06_2014;
                    }
                    else
                    {
                        if (formID == 346)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.MR10_01_2024;
                            else
                                formType = Forms.MR10_06_2014;
                        }
                        else if (formID == 180)
                            formType = Forms.MR10_06_2014;
                        else
                            formType = Forms.MR10;
                    }
                    break;

                // llmr01 to llmr03 mirror mr01 to mr03. formID gates the date test even in
                // READYTOSTORE, here with 335 and 181.
                case "llmr01":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (formID == 335)
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                                formType = Forms.LLMR01_01_2024;
                            else
                                formType = Forms.LLMR01_06_2014;
                        }
                        else
                        {
                            if (formID == 181)
                                formType = Forms.LLMR01_06_2014;
                            else
                                formType = Forms.LLMR01;
                        }
                    }
                    else
                    {
                        if (formID == 335)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.LLMR01_01_2024;
                            else
                                formType = Forms.LLMR01_06_2014;
                        }
                        else if (formID == 181)
                            formType = Forms.LLMR01_06_2014;
                        else
                            formType = Forms.LLMR01;
                    }
                    break;

                // The IDs here are 336 for the dated choice and 182 for LLMR02_06_2014.
                case "llmr02":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (formID == 336)
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                                formType = Forms.LLMR02_01_2024;
                            else
                                formType = Forms.LLMR02_06_2014;
                        }
                        else
                        {
                            if (formID == 182)
                                formType = Forms.LLMR02_06_2014;
                            else
                                formType = Forms.LLMR02;
                        }
                    }
                    else
                    {
                        if (formID == 336)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.LLMR02_01_2024;
                            else
                                formType = Forms.LLMR02_06_2014;
                        }
                        else if (formID == 182)
                            formType = Forms.LLMR02_06_2014;
                        else
                            formType = Forms.LLMR02;
                    }
                    break;

                // The IDs here are 337 for the dated choice and 183 for LLMR03_06_2014.
                case "llmr03":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (formID == 337)
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                                formType = Forms.LLMR03_01_2024;
                            else
                                formType = Forms.LLMR03_06_2014;
                        }
                        else
                        {
                            if (formID == 183)
                                formType = Forms.LLMR03_06_2014;
                            else
                                formType = Forms.LLMR03;
                        }
                    }
                    else
                    {
                        if (formID == 337)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.LLMR03_01_2024;
                            else
                                formType = Forms.LLMR03_06_2014;
                        }
                        else if (formID == 183)
                            formType = Forms.LLMR03_06_2014;
                        else
                            formType = Forms.LLMR03;
                    }
                    break;

                // llmr04, llmr05 and llmr07 depend only on formID (184, 185 and 186 respectively).
                case "llmr04":
                    if (formID == 184)
                        formType = Forms.LLMR04_06_2014;
                    else
                        formType = Forms.LLMR04;
                    break;

                case "llmr05":
                    if (formID == 185)
                        formType = Forms.LLMR05_06_2014;
                    else
                        formType = Forms.LLMR05;
                    break;

                case "llmr06":
                    formType = Forms.LLMR06;
                    break;

                case "llmr07":
                    if (formID == 186)
                        formType = Forms.LLMR07_06_2014;
                    else
                        formType = Forms.LLMR07;
                    break;

                // Unlike mr08, llmr08 checks formID 341 before the date even in READYTOSTORE, so
                // any other ID gives LLMR08 whatever the date.
                case "llmr08":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (formID == 341)
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                                formType = Forms.LLMR08_01_2024;
                            else
                                formType = Forms.LLMR08;
                        }
                        else
                            formType = Forms.LLMR08;
                    }
                    else
                    {
                        if (formID == 341)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.LLMR08_01_2024;
                            else
                                formType = Forms.LLMR08;
                        }
                        else
                            formType = Forms.LLMR08;
                    }
                    break;

                // Unlike mr09, llmr09 gates the READYTOSTORE date test on formID 342. ID 187 gives
                // LLMR09_06_2014 and other IDs give LLMR09.
                case "llmr09":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (formID == 342)
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                                formType = Forms.LLMR09_01_2024;
                            else
                                formType = Forms.LLMR09_06_2014;
                        }
                        else
                        {
                            if (formID == 187)
                                formType = Forms.LLMR09_06_2014;
                            else
                                formType = Forms.LLMR09;
                        }
                    }
                    else
                    {
                        if (formID == 342)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.LLMR09_01_2024;
                            else
                                formType = Forms.LLMR09_06_2014;
                        }
                        else if (formID == 187)
                            formType = Forms.LLMR09_06_2014;
                        else
                            formType = Forms.LLMR09;
                    }
                    break;

                // This is the same as llmr09, with formIDs 343 and 188.
                case "llmr10":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (formID == 343)
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                                formType = Forms.LLMR10_01_2024;
                            else
                                formType = Forms.LLMR10_06_2014;
                        }
                        else
                        {
                            if (formID == 188)
                                formType = Forms.LLMR10_06_2014;
                            else
                                formType = Forms.LLMR10;
                        }
                    }
                    else
                    {
                        if (formID == 343)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.LLMR10_01_2024;
                            else
                                formType = Forms.LLMR10_06_2014;
                        }
                        else if (formID == 188)
                            formType = Forms.LLMR10_06_2014;
                        else
                            formType = Forms.LLMR10;
                    }
                    break;

                // vs01 and llvs01 are direct mappings.
                case "vs01":
                    formType = Forms.VS01;
                    break;

                case "llvs01":
                    formType = Forms.LLVS01;
                    break;

                //CR040.0 - PSC Forms
                case "psc01":
                    // psc01 to psc07 and llpsc01 to llpsc07 share one four-step READYTOSTORE
                    // ladder: VIDATE, then november09_2017, then june26_2017, then the base form.
                    // Each of the two oldest steps sets checkDate to the cutover just above it.
                    _formDescription = "PSC01 - Notice of individual person with significant control (PSC)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.PSC01_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.PSC01_11_2017;
                        else
                        {
                            // For example, a filing that passes the june26_2017 test but fails the
                            // november09_2017 test gets PSC01_06_2017, with checkDate set to
                            // november09_2017. One that fails both gets PSC01, with checkDate set
                            // to june26_2017.
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.PSC01_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.PSC01;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        // IDs are checked from newest to oldest: 375 gives VIDATE, 290 gives
                        // 11_2017 and 270 gives 06_2017. Any other ID gives PSC01.
                        if (formID == 375)
                            formType = Forms.PSC01_VIDATE;
                        else if (formID == 290)
                            formType = Forms.PSC01_11_2017;
                        else if (formID == 270)
                            formType = Forms.PSC01_06_2017;
                        else
                            formType = Forms.PSC01;
                    }
                    break;

                // This is the same ladder as psc01. The non-READYTOSTORE IDs are 376, 291 and 271.
                case "psc02":
                    _formDescription = "PSC02 - Notice of relevant legal entity (RLE) with significant control";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.PSC02_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.PSC02_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.PSC02_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.PSC02;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 376)
                            formType = Forms.PSC02_VIDATE;
                        else if (formID == 291)
                            formType = Forms.PSC02_11_2017;
                        else if (formID == 271)
                            formType = Forms.PSC02_06_2017;
                        else
                            formType = Forms.PSC02;
                    }
                    break;

                // This is the same ladder. The IDs are 377, 292 and 272.
                case "psc03":
                    _formDescription = "PSC03 - Notice of other registrable person (ORP) with significant control";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.PSC03_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.PSC03_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.PSC03_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.PSC03;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 377)
                            formType = Forms.PSC03_VIDATE;
                        else if (formID == 292)
                            formType = Forms.PSC03_11_2017;
                        else if (formID == 272)
                            formType = Forms.PSC03_06_2017;
                        else
                            formType = Forms.PSC03;
                    }
                    break;

                // This is the same ladder. The IDs are 378, 293 and 273.
                case "psc04":
                    _formDescription = "PSC04 - Change of details of individual person with significant control (PSC)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.PSC04_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.PSC04_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.PSC04_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.PSC04;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 378)
                            formType = Forms.PSC04_VIDATE;
                        else if (formID == 293)
                            formType = Forms.PSC04_11_2017;
                        else if (formID == 273)
                            formType = Forms.PSC04_06_2017;
                        else
                            formType = Forms.PSC04;
                    }
                    break;

                // This is the same ladder. The IDs are 379, 294 and 274.
                case "psc05":
                    _formDescription = "PSC05 - Change of details of relevant legal entity (RLE) with significant control";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.PSC05_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.PSC05_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.PSC05_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.PSC05;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 379)
                            formType = Forms.PSC05_VIDATE;
                        else if (formID == 294)
                            formType = Forms.PSC05_11_2017;
                        else if (formID == 274)
                            formType = Forms.PSC05_06_2017;
                        else
                            formType = Forms.PSC05;
                    }
                    break;

                // This is the same ladder. The IDs are 380, 295 and 275.
                case "psc06":
                    _formDescription = "PSC06 - Change of details of other registrable person (ORP) with significant control";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.PSC06_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.PSC06_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.PSC06_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.PSC06;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 380)
                            formType = Forms.PSC06_VIDATE;
                        else if (formID == 295)
                            formType = Forms.PSC06_11_2017;
                        else if (formID == 275)
                            formType = Forms.PSC06_06_2017;
                        else
                            formType = Forms.PSC06;
                    }
                    break;

                // This is the same ladder. The IDs are 381, 296 and 276.
                case "psc07":
                    _formDescription = "PSC07 - Notice of ceasing to be an individual person with significant control (PSC), relevant legal entity (RLE), or other registrable person (ORP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.PSC07_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.PSC07_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.PSC07_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.PSC07;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 381)
                            formType = Forms.PSC07_VIDATE;
                        else if (formID == 296)
                            formType = Forms.PSC07_11_2017;
                        else if (formID == 276)
                            formType = Forms.PSC07_06_2017;
                        else
                            formType = Forms.PSC07;
                    }
                    break;

                // psc08 and psc09 drop the november09_2017 step and have three variants. Only the
                // base form records checkDate, set to june26_2017.
                case "psc08":
                    _formDescription = "PSC08 - Notification of PSC statements";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.PSC08_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            formType = Forms.PSC08_06_2017;
                        else
                        {
                            formType = Forms.PSC08;
                            checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                        }
                    }
                    else
                    {
                        // formID 382 gives PSC08_VIDATE, 277 gives PSC08_06_2017, and others give
                        // PSC08.
                        if (formID == 382)
                            formType = Forms.PSC08_VIDATE;
                        else if (formID == 277)
                            formType = Forms.PSC08_06_2017;
                        else
                            formType = Forms.PSC08;
                    }
                    break;

                // This matches psc08, and the IDs are 383 and 278.
                case "psc09":
                    _formDescription = "PSC09 - Update to PSC statements";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.PSC09_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            formType = Forms.PSC09_06_2017;
                        else
                        {
                            formType = Forms.PSC09;
                            checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                        }
                    }
                    else
                    {
                        if (formID == 383)
                            formType = Forms.PSC09_VIDATE;
                        else if (formID == 278)
                            formType = Forms.PSC09_06_2017;
                        else
                            formType = Forms.PSC09;
                    }
                    break;

                // This is the LLP copy of the psc01 ladder. The non-READYTOSTORE IDs are 384, 297
                // and 279.
                case "llpsc01":
                    _formDescription = "LL PSC01 - Notice of individual person with significant control (PSC) of a limited liability partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLPSC01_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.LLPSC01_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.LLPSC01_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.LLPSC01;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 384)
                            formType = Forms.LLPSC01_VIDATE;
                        else if (formID == 297)
                            formType = Forms.LLPSC01_11_2017;
                        else if (formID == 279)
                            formType = Forms.LLPSC01_06_2017;
                        else
                            formType = Forms.LLPSC01;
                    }
                    break;

                // The LLP ladder again, with IDs 385, 298 and 280.
                case "llpsc02":
                    _formDescription = "LL PSC02 - Notice of relevant legal entity (RLE) with significant control of a limited liability partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLPSC02_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.LLPSC02_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.LLPSC02_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.LLPSC02;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 385)
                            formType = Forms.LLPSC02_VIDATE;
                        else if (formID == 298)
                            formType = Forms.LLPSC02_11_2017;
                        else if (formID == 280)
                            formType = Forms.LLPSC02_06_2017;
                        else
                            formType = Forms.LLPSC02;
                    }
                    break;

                // The LLP ladder, with IDs 386, 299 and 281.
                case "llpsc03":
                    _formDescription = "LL PSC03 - Notice of other registrable person (ORP) with significant control of a limited liability partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLPSC03_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.LLPSC03_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.LLPSC03_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.LLPSC03;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 386)
                            formType = Forms.LLPSC03_VIDATE;
                        else if (formID == 299)
                            formType = Forms.LLPSC03_11_2017;
                        else if (formID == 281)
                            formType = Forms.LLPSC03_06_2017;
                        else
                            formType = Forms.LLPSC03;
                    }
                    break;

                // The LLP ladder, with IDs 387, 300 and 282.
                case "llpsc04":
                    _formDescription = "LL PSC04 - Change of details of individual person with significant control (PSC) of a limited liability partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLPSC04_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.LLPSC04_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.LLPSC04_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.LLPSC04;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 387)
                            formType = Forms.LLPSC04_VIDATE;
                        else if (formID == 300)
                            formType = Forms.LLPSC04_11_2017;
                        else if (formID == 282)
                            formType = Forms.LLPSC04_06_2017;
                        else
                            formType = Forms.LLPSC04;
                    }
                    break;

                // The LLP ladder, with IDs 388, 301 and 283.
                case "llpsc05":
                    _formDescription = "LL PSC05 - Change of details of relevant legal entity (RLE) with significant control of a limited liability partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLPSC05_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.LLPSC05_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.LLPSC05_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.LLPSC05;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 388)
                            formType = Forms.LLPSC05_VIDATE;
                        else if (formID == 301)
                            formType = Forms.LLPSC05_11_2017;
                        else if (formID == 283)
                            formType = Forms.LLPSC05_06_2017;
                        else
                            formType = Forms.LLPSC05;
                    }
                    break;

                // The LLP ladder, with IDs 389, 302 and 284.
                case "llpsc06":
                    _formDescription = "LL PSC06 - Change of details of other registrable person (ORP) with significant control of a limited liability partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLPSC06_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.LLPSC06_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.LLPSC06_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.LLPSC06;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 389)
                            formType = Forms.LLPSC06_VIDATE;
                        else if (formID == 302)
                            formType = Forms.LLPSC06_11_2017;
                        else if (formID == 284)
                            formType = Forms.LLPSC06_06_2017;
                        else
                            formType = Forms.LLPSC06;
                    }
                    break;

                // The LLP ladder, with IDs 390, 303 and 285.
                case "llpsc07":
                    _formDescription = "LL PSC07 - Notice of ceasing to be an individual person with significant control (PSC), relevant legal entity (RLE), or other registrable person (ORP) of a limited liability partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLPSC07_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.november09_2017))
                            formType = Forms.LLPSC07_11_2017;
                        else
                        {
                            if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            {
                                formType = Forms.LLPSC07_06_2017;
                                checkDate = DataAccessWrappers.BRAROZO.november09_2017;
                            }
                            else
                            {
                                formType = Forms.LLPSC07;
                                checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                            }
                        }
                    }
                    else
                    {
                        if (formID == 390)
                            formType = Forms.LLPSC07_VIDATE;
                        else if (formID == 303)
                            formType = Forms.LLPSC07_11_2017;
                        else if (formID == 285)
                            formType = Forms.LLPSC07_06_2017;
                        else
                            formType = Forms.LLPSC07;
                    }
                    break;

                // This is the three-step LLP form of psc08, with IDs 391 and 286.
                case "llpsc08":
                    _formDescription = "LL PSC08 - Notification of PSC statements for a limited liability partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLPSC08_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            formType = Forms.LLPSC08_06_2017;
                        else
                        {
                            formType = Forms.LLPSC08;
                            checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                        }
                    }
                    else
                    {
                        if (formID == 391)
                            formType = Forms.LLPSC08_VIDATE;
                        else if (formID == 286)
                            formType = Forms.LLPSC08_06_2017;
                        else
                            formType = Forms.LLPSC08;
                    }
                    break;

                // This is the three-step LLP form of psc09, with IDs 392 and 287.
                case "llpsc09":
                    _formDescription = "LL PSC09 - Update to PSC statements for a limited liability partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date))
                            formType = Forms.LLPSC09_VIDATE;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            formType = Forms.LLPSC09_06_2017;
                        else
                        {
                            formType = Forms.LLPSC09;
                            checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                        }
                    }
                    else
                    {
                        if (formID == 392)
                            formType = Forms.LLPSC09_VIDATE;
                        else if (formID == 287)
                            formType = Forms.LLPSC09_06_2017;
                        else
                            formType = Forms.LLPSC09;
                    }
                    break;

                case "cs01":
                    // This gate runs before any formType logic. A filing in any state other than
                    // NEW that fails ValidateIncorporationDateForECCTASchema is blocked. A NEW
                    // filing skips the gate whatever the validation result.
                    if (!Common.Common_new.CommonFunctions.ValidateIncorporationDateForECCTASchema(brarozoObj, DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date) && brarozoObj.CHState != FilingCore.FormState.NEW)
                    {
                        allowFormProduction = false;
                        allowEfileSend = false;
                        // The early return leaves formType, _formDescription and checkDate as they
                        // were before the call. Callers must check the two allow flags rather than
                        // formType.
                        return;
                    }

                    // Set only after the gate, so a blocked cs01 filing does not get this
                    // description.
                    _formDescription = "CS01 - Confirmation Statement";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        // The Feb01_2026 and NCO tests share the same two extra conditions: no
                        // IN01 or CS01 filed since ECCT_Verification_ID_Update_date, and some
                        // non-corporate involvements. For example, a filing that passes both date
                        // tests but has no non-corporate involvements fails both and continues to
                        // the may01_2024 test.
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.Feb01_2026) && !Common.Common_new.CommonFunctions.IN01OrCS01FiledSinceDate(brarozoObj, DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date, true) && Common.Common_new.CommonFunctions.HasNonCorporateInvolvements(brarozoObj))
                            formType = Forms.CS01_Feb2026;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date) && !Common.Common_new.CommonFunctions.IN01OrCS01FiledSinceDate(brarozoObj, DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date, true) && Common.Common_new.CommonFunctions.HasNonCorporateInvolvements(brarozoObj))
                            formType = Forms.CS01_NCO;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                            formType = Forms.CS01_01_2024;
                        else if (brarozoObj.Is_CS01_ECCTBillDateOrLater())
                            formType = Forms.CS01_ECCT;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.brexit_date) && FilingCore.Common.IsNoDealBrexit())
                        {
                            // The no-deal Brexit variant points checkDate at CS01_ECCT_bill_date,
                            // the cutover tested two steps above.
                            formType = Forms.CS01_10_19;
                            checkDate = DataAccessWrappers.BRAROZO.CS01_ECCT_bill_date;
                        }
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                        {
                            // CS01_06_17 points checkDate at brexit_date whether or not the
                            // no-deal flag is on.
                            formType = Forms.CS01_06_17;
                            checkDate = DataAccessWrappers.BRAROZO.brexit_date;
                        }
                        else
                        {
                            // This is the oldest cs01 variant. checkDate points to june26_2017.
                            formType = Forms.CS01_26_02_17;
                            checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                        }
                    }
                    else
                    {
                        // The non-READYTOSTORE mapping pairs most IDs with a clock cutover. For
                        // example, formID 358 gives CS01_01_2024 before
                        // ECCT_Verification_ID_Update_date and CS01_NCO from then on.
                        if (formID == 409)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.Feb01_2026)
                                formType = Forms.CS01_Feb2026;
                            else
                                formType = Forms.CS01_NCO;
                        }
                        else if (formID == 358)
                        {
                            // From here on the IDs get older, and each one moves to the next newer
                            // variant once the clock passes its cutover.
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date)
                                formType = Forms.CS01_NCO;
                            else
                                formType = Forms.CS01_01_2024;
                        }
                        else if (formID == 333)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.CS01_01_2024;
                            else
                                formType = Forms.CS01_ECCT;
                        }
                        else if (formID == 324)
                        {
                            // formID 324 compares with ECCT_bill_date here, whereas the llcs01
                            // case uses CS01_ECCT_bill_date for its counterpart ID 327.
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.ECCT_bill_date)
                                formType = Forms.CS01_ECCT;
                            else
                                formType = Forms.CS01_10_19;
                        }
                        else if (formID == 314)
                            formType = Forms.CS01_10_19;
                        else if (formID == 268)
                            formType = Forms.CS01_06_17;
                        else
                            formType = Forms.CS01_26_02_17;
                    }
                    break;
                // llcs01 begins with the same incorporation-date gate as cs01, and a failure there
                // leaves formType unchanged.
                case "llcs01":
                    if (!Common.Common_new.CommonFunctions.ValidateIncorporationDateForECCTASchema(brarozoObj, DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date) && brarozoObj.CHState != FilingCore.FormState.NEW)
                    {
                        allowFormProduction = false;
                        allowEfileSend = false;
                        return;
                    }
                    
                    _formDescription = "LL CS01 - Confirmation Statement for a Limited Liability Partnership (LLP)";
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        // This is the same ladder as cs01 but without a Brexit step, so after the
                        // Is_CS01_ECCTBillDateOrLater test comes june26_2017 directly.
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.Feb01_2026) && !Common.Common_new.CommonFunctions.IN01OrCS01FiledSinceDate(brarozoObj, DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date, true) && Common.Common_new.CommonFunctions.HasNonCorporateInvolvements(brarozoObj))
                            formType = Forms.LLCS01_Feb2026;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date) && !Common.Common_new.CommonFunctions.IN01OrCS01FiledSinceDate(brarozoObj, DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date, true) && Common.Common_new.CommonFunctions.HasNonCorporateInvolvements(brarozoObj))
                            formType = Forms.LLCS01_NCO;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.may01_2024))
                            formType = Forms.LLCS01_01_2024;
                        else if (brarozoObj.Is_CS01_ECCTBillDateOrLater())
                            formType = Forms.LLCS01_ECCT;
                        else if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                        {
                            // LLCS01_06_2017 points checkDate at CS01_ECCT_bill_date, the cutover
                            // tested just above it.
                            formType = Forms.LLCS01_06_2017;
                            checkDate = DataAccessWrappers.BRAROZO.CS01_ECCT_bill_date;
                        }
                        else
                        {
                            formType = Forms.LLCS01_26_02_17;
                            checkDate = DataAccessWrappers.BRAROZO.june26_2017;                            
                        }                                                
                    }
                    else
                    {
                        // formID 410 checks the clock against Feb01_2026, 359 against
                        // ECCT_Verification_ID_Update_date and 334 against may01_2024. Each one
                        // picks the newer or the older of two variants.
                        if (formID == 410)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.Feb01_2026)
                                formType = Forms.LLCS01_Feb2026;
                            else
                                formType = Forms.LLCS01_NCO;
                        }
                        else if (formID == 359)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.ECCT_Verification_ID_Update_date)
                                formType = Forms.LLCS01_NCO;
                            else
                                formType = Forms.LLCS01_01_2024;
                        }
                        else if (formID == 334)
                        {
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.may01_2024)
                                formType = Forms.LLCS01_01_2024;
                            else
                                formType = Forms.LLCS01_ECCT;
                        }
                        else if (formID == 327)
                        {
                            // For example, formID 327 before CS01_ECCT_bill_date by the clock
                            // gives LLCS01_06_2017, and on or after it gives LLCS01_ECCT.
                            if (DateTime.Now >= DataAccessWrappers.BRAROZO.CS01_ECCT_bill_date)
                                formType = Forms.LLCS01_ECCT;
                            else
                                formType = Forms.LLCS01_06_2017;
                        }
                        else if (formID == 269)
                            formType = Forms.LLCS01_06_2017;
                        else
                            formType = Forms.LLCS01_26_02_17;
                    }
                    break;

                //END CR040.0

                //for new code of practice and ELECTRONIC ONLY ELECTION FORMS
                case "eh01":
                    // The election and withdrawal codes from here on are direct mappings, except
                    // for eh04 and lleh04, which have dated variants.
                    formType = Forms.EH01;
                    break;

                case "eh02":
                    formType = Forms.EH02;
                    break;

                case "eh03":
                    formType = Forms.EH03;
                    break;

                // eh04 has two variants split at june26_2017. Only the older one records
                // checkDate.
                case "eh04":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            formType = Forms.EH04_06_2017;
                        else
                        {
                            formType = Forms.EH04;
                            checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                        }
                    }
                    else
                    {
                        // formID 288 gives EH04_06_2017, and any other ID gives EH04.
                        if (formID == 288)
                            formType = Forms.EH04_06_2017;
                        else
                            formType = Forms.EH04;
                    }
                    break;

                case "eh05":
                    formType = Forms.EH05;
                    break;

                case "eh06":
                    formType = Forms.EH06;
                    break;

                case "ew01":
                    formType = Forms.EW01;
                    break;

                case "ew02":
                    formType = Forms.EW02;
                    break;

                case "ew03":
                    formType = Forms.EW03;
                    break;

                case "ew04":
                    formType = Forms.EW04;
                    break;

                case "ew05":
                    formType = Forms.EW05;
                    break;


                // The LLP election codes below are direct mappings, except for lleh04.
                case "lleh01":
                    formType = Forms.LLEH01;
                    break;

                case "lleh02":
                    formType = Forms.LLEH02;
                    break;

                // This mirrors eh04, and the ID outside READYTOSTORE is 289.
                case "lleh04":
                    if (brarozoObj.CHState == FilingCore.FormState.READYTOSTORE)
                    {
                        if (brarozoObj.IsDateOrLater(DataAccessWrappers.BRAROZO.june26_2017))
                            formType = Forms.LLEH04_06_2017;
                        else
                        {
                            formType = Forms.LLEH04;
                            checkDate = DataAccessWrappers.BRAROZO.june26_2017;
                        }
                    }
                    else
                    {
                        if (formID == 289)
                            formType = Forms.LLEH04_06_2017;
                        else
                            formType = Forms.LLEH04;
                    }
                    break;

                // llew01, llew02 and llew04 map straight to their Forms values.
                case "llew01":
                    formType = Forms.LLEW01;
                    break;

                case "llew02":
                    formType = Forms.LLEW02;
                    break;

                case "llew04":
                    formType = Forms.LLEW04;
                    break;

                // should never get here
                default:
                    // Any code not listed above, after lowercasing, ends here and aborts the call
                    // with the original formDesc text in the message. A null formDesc never
                    // reaches this line, because ToLower throws NullReferenceException first.
                    throw new ApplicationException(string.Format("Invalid form identifier {0}", formDesc));
            }
        }
    }
}

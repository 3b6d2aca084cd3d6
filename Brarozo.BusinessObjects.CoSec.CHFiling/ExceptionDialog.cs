/*
 * Shows an exception to the user in one of three ways, chosen by Mode before ShowDialog is called:
 * a short e-file failure box, a basic error box, or, in Detailed mode, the inherited full dialog
 * when a development environment variable is set to Y, with the basic box otherwise. Both message
 * boxes read the Message of the exception kept by the constructor.
 */
using System;
using System.Windows.Forms;

using Brarozo.IfxLite.Framework;

using System.Security;

namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    internal class ExceptionDialog : Brarozo.IfxLite.Framework.ExceptionManagerDialog
    {
        private const string TT_DEVELOP = "TT_DEVELOP";
        private const string TT_DEVELOP_COSEC_EX = "TT_DEVELOP_COSEC_EX";  
        private Exception _exception;
        public enum eMessageType
        {
            General,
            EfileFailure,
            Detailed
        }
        /// <summary>
        /// Detailed is the default, so callers that never set Mode get the environment-variable
        /// check.
        /// </summary>
        private eMessageType _Mode = eMessageType.Detailed;

        public eMessageType Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        public ExceptionDialog(Exception exception) :
            base(exception)
        {   
            _exception = exception;
        }

        /// <summary>
        /// Hides rather than overrides the base ShowDialog, so a call through a base-class
        /// reference skips this mode logic. Returns OK unless the inherited dialog was shown, in
        /// which case its result is returned.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            base.ShowIcon = false;
            DialogResult r = DialogResult.OK;

            switch (Mode)
            {
                case eMessageType.EfileFailure:
                    ShowEFileFailedMessage();
                    break;

                case eMessageType.General:
                    ShowBasicExceptionMessageBox();
                    break;

                case eMessageType.Detailed:
                    if (ShowEnhancedMessage())
                    {
                        r = base.ShowDialog();
                    }
                    else
                    {
                        ShowBasicExceptionMessageBox();
                    }
                    break;

                // Reached only when Mode holds an integer cast to eMessageType that names none of
                // its three members.
                default:
                    r = base.ShowDialog();
                    break;
            }

            return r;
        }

        private void ShowBasicExceptionMessageBox()
        {
            MessageBox.Show( "Internal Exception Occurred: \n\n" + 
                _exception.Message + 
                "\n\nThe process has been terminated. For more information please contact BRAROZO support.",
                "Company Secretarial Forms",
                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
        private void ShowEFileFailedMessage()
        {
            MessageBox.Show("Efile test submission failed.\n\n"+_exception.Message,
                "Company Secretarial Forms",
                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
        /// <summary>
        /// True only when the variable is set and equals Y in either case; unset, empty, "YES" or
        /// "1" all give false.
        /// </summary>
        private bool TestEnvironmentVariable(string environmentVariable)
        {
            bool bShow = false;
            string TTEnv = Environment.GetEnvironmentVariable(environmentVariable);

            if (string.IsNullOrEmpty(TTEnv))
                bShow = false;
            else if (TTEnv.ToUpper() == "Y")
                bShow = true;
            else
                bShow = false;

            return bShow;
        }

        private bool ShowEnhancedMessage()
        {
            // Short-circuits, so the second variable is not read when the first is Y.
            return TestEnvironmentVariable(TT_DEVELOP) || TestEnvironmentVariable(TT_DEVELOP_COSEC_EX);
        }
    }
}

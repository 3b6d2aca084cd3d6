namespace Brarozo.BusinessObjects.CoSec.CHFiling
{
    /// <summary>
    /// Asked before an incorporation form is printed or saved: value is whether the request may proceed.
    /// </summary>
    public delegate void IncorporationPrintSaveCheck(out bool value);
}

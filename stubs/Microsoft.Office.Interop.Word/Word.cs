// Stand-in for Microsoft Word's interop types (Microsoft.Office.Interop.Word): placeholder until issue 6.
namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
    }
}

// Stand-in for the document management product's session object (Brarozo.DocManagement): owns nothing, must be disposable.
using System;

namespace Brarozo.DocManagement
{
    /// <summary>A document management session; it holds no resources.</summary>
    public class DocManager3WI : IDisposable
    {
        /// <summary>Ends the session; there is nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}

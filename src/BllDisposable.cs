using System;

namespace BLL
{
    /// <summary>
    /// Base class of the business-logic classes. It holds nothing to release; it makes an
    /// exporter disposable, so a caller can create it in a using block.
    /// </summary>
    public class BllDisposable : IDisposable
    {
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}

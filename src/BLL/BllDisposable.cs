/*
 * An IDisposable whose Dispose only calls GC.SuppressFinalize.
 */
using System;

namespace BLL
{
    public class BllDisposable : IDisposable
    {
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}

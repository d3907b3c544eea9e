/*
 * A shared do-nothing disposable that CryptoLogger returns from BeginScope, so scopes carry no
 * state.
 */
using System;

namespace CryptoServices.Compatibility.Logging
{
    internal sealed class NullScope : IDisposable
    {
        public static readonly NullScope Instance = new NullScope();
        public void Dispose()
        {
        }
    }
}

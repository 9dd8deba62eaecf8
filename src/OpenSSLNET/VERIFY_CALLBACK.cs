using System;
using System.Runtime.InteropServices;

namespace DRADEVIO.OpenAPISDK.OpenSSLNET
{
    /// <summary>
    /// OpenSSL's verify callback, as passed to SSL_CTX_set_verify.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int VERIFY_CALLBACK(int preverify_ok, IntPtr x509_store_ctx);
}

using System;

namespace DRADEVIO.OpenAPISDK.OpenSSLNET
{
    /// <summary>
    /// One entry of COpenSSL.error_table: an X509_V_ERR_* code with its short and long text.
    /// A value type, so create_verify_table can set the fields in place on the array elements.
    /// </summary>
    public struct SSLError
    {
        public int result_code;
        public String ssl_error;
        public String ssl_errordetail;
    }
}

/*
 * Declares P/Invoke bindings to the OpenSSL libraries named by Libeay and Ssleay, covering
 * certificates, contexts, sessions, I/O, extensions, random seeding and object lookup. It also
 * holds three static helpers that share the public error_table. seed_prng feeds random bytes from
 * .NET into OpenSSL's generator. create_verify_table fills error_table with verify result codes
 * and their messages. verify_ssl reads a session's verify result and looks up its message in that
 * table, so create_verify_table has to run first. Native handles travel as IntPtr, and callers
 * free them with the matching SSL_free, SSL_CTX_free or X509_free.
 */
namespace DRADEVIO.OpenAPISDK.OpenSSLNET
{
    using global::System;
    using global::System.Net;
    using global::System.IO;
    using global::System.Threading;
    using global::System.Runtime.InteropServices;
    using global::System.Security.Cryptography;
    using global::System.Text;
	/// <summary>
	/// 処理名      : COpenSSL<br />
	/// 処理概要    : OpenSSLを既存の関数を呼ぶため、C# でラップするものです。<br />
	/// </summary>
    public class COpenSSL
    {
        /// <summary>
        /// These names have no file extension; the runtime resolves them to the platform's library
        /// file on the first call, and a missing library surfaces then as a DllNotFoundException.
        /// </summary>
        private const string Libeay = "libeay32";
        private const string Ssleay = "ssleay32";

        /// <summary>
        /// Null until create_verify_table runs. Being public and static, it is shared by all
        /// callers, and a second create call replaces the whole array.
        /// </summary>
        public static SSLError[] error_table;

        //公開鍵証明書 -------------------------------------

        /// <summary>
        /// サブジェクトを返すが
        /// </summary>
        [DllImport(Libeay)]
        public static extern IntPtr X509_get_subject_name(IntPtr x509);

        /// <summary>
        /// 発行者リターンだ。
        /// </summary>
        [DllImport(Libeay)]
        public static extern IntPtr X509_get_issuer_name(IntPtr x509);

        /// <summary>
        /// Writes the name into buf, which holds at least size characters. IntPtr.Zero means failure.
        /// </summary>
        [DllImport(Libeay)]
        public static extern IntPtr X509_NAME_oneline(IntPtr x509_name, StringBuilder buf, int size);

        /// <summary>
        /// type selects the file encoding, PEM or ASN1, and a return of 1 means the certificate was
        /// loaded.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern int SSL_CTX_use_certificate_file(IntPtr ssl_ctx, string file, int type);

        /// <summary>
        /// Checks that the loaded private key matches the loaded certificate, so it only makes
        /// sense after both files have been loaded.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern int SSL_CTX_check_private_key(IntPtr ssl_ctx);

        [DllImport(Ssleay)]
        public static extern int SSL_get_shutdown(IntPtr ssl);

        [DllImport(Ssleay)]
        public static extern int SSL_clear(IntPtr ssl);

        /// <summary>
        /// meth normally comes from SSLv23_method. The context must outlive every session created
        /// from it with SSL_new and is released with SSL_CTX_free.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern IntPtr SSL_CTX_new(IntPtr meth);

        [DllImport(Ssleay)]
        public static extern int SSL_CTX_load_verify_locations(IntPtr ctx, string CAfile, string CApath);

        [DllImport(Ssleay)]
        public static extern int SSL_CTX_set_default_verify_paths(IntPtr ctx);

        [DllImport(Ssleay)]
        public static extern int SSL_CTX_use_certificate_chain_file(IntPtr ctx, string file);

        [DllImport(Ssleay)]
        public static extern int SSL_CTX_use_PrivateKey_file(IntPtr ctx, string file, int type);

        /// <summary>
        /// The delegate is marshalled to a native function pointer. The caller must keep a
        /// reference to it for as long as the context may call back, or the garbage collector can
        /// collect it.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern void SSL_CTX_set_verify(IntPtr ctx, int mode, VERIFY_CALLBACK callback);

        [DllImport(Ssleay)]
        public static extern void SSL_CTX_set_verify_depth(IntPtr ctx, int depth);

        /// <summary>
        /// parg is passed as a marshalled string, so this binding suits only ctrl commands whose
        /// argument is a string.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern int SSL_CTX_ctrl(IntPtr ctx, int cmd, int larg, string parg);

        [DllImport(Ssleay)]
        public static extern void SSL_CTX_free(IntPtr ctx);

        //コア ---------------------------------------------

        [DllImport(Ssleay)]
        public static extern int SSL_library_init();

        /// <summary>
        /// SSLエラー文字列
        /// </summary>
        [DllImport(Ssleay)]
        public static extern void SSL_load_error_strings();

        /// <summary>
        /// Creates a session from a context; each session is released with SSL_free after
        /// SSL_shutdown.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern IntPtr SSL_new(IntPtr ctx);

        [DllImport(Ssleay)]
        public static extern IntPtr SSLv23_method();

        /// <summary>
        /// fd is the native socket descriptor; the session then reads and writes that socket
        /// directly, outside any .NET stream.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern int SSL_set_fd(IntPtr ssl, int fd);

        //通信 ---------------------------------------------

        [DllImport(Ssleay)]
        public static extern IntPtr SSL_get_ciphers(IntPtr ssl);

        [DllImport(Ssleay)]
        public static extern int SSL_set_cipher_list(IntPtr s, string str);

        /// <summary>
        /// EntryPoint binds this C# name to the native SSL_CIPHER_get_version, whose capitalization
        /// differs.
        /// </summary>
        [DllImport(Ssleay, EntryPoint = "SSL_CIPHER_get_version")]
        public static extern IntPtr SSL_cipher_get_version(IntPtr c);

        /// <summary>
        /// Returns IntPtr.Zero when the peer sent no certificate; a non-zero result is released
        /// with X509_free.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern IntPtr SSL_get_peer_certificate(IntPtr ssl);

        /// <summary>
        /// Runs the server side of the handshake; a result of 1 means success, and other results
        /// are passed to SSL_get_error for the reason.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern int SSL_accept(IntPtr ssl);

        [DllImport(Ssleay)]
        public static extern int SSL_connect(IntPtr ssl);

        /// <summary>
        /// SSL読み込み。
        /// </summary>
        [DllImport(Ssleay)]
        public static extern int SSL_read(IntPtr ssl, IntPtr buf, int num);

        /// <summary>
        /// Same contract as SSL_read, but the data stays in the session so a later read returns it
        /// again.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern int SSL_peek(IntPtr ssl, IntPtr buf, int num);

        /// <summary>
        /// SSL書き込み
        /// </summary>
        [DllImport(Ssleay)]
        public static extern int SSL_write(IntPtr ssl, IntPtr buf, int num);

        [DllImport(Ssleay)]
        public static extern int SSL_ctrl(IntPtr ssl, int cmd, int larg, string parg);

        /// <summary>
        /// ret_code is the return value of the failing SSL call. The result can be compared against
        /// the values held by openSsl_Error_Define.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern int SSL_get_error(IntPtr ssl, int ret_code);

        /// <summary>
        /// Zero means the peer certificate verified. verify_ssl maps any other value through
        /// error_table.
        /// </summary>
        [DllImport(Ssleay)]
        public static extern int SSL_get_verify_result(IntPtr ssl);

        [DllImport(Ssleay)]
        public static extern int SSL_shutdown(IntPtr ssl);

        [DllImport(Ssleay)]
        public static extern void SSL_free(IntPtr ssl);

        //Certificate ---------------------------------------

        [DllImport(Libeay)]
        public static extern IntPtr X509_new();

        [DllImport(Libeay)]
        public static extern void X509_free(IntPtr a);

        [DllImport(Libeay)]
        public static extern int X509_get_ext_count(IntPtr x509);

        [DllImport(Libeay)]
        public static extern IntPtr X509_get_ext(IntPtr x509, int loc);

        [DllImport(Libeay)]
        public static extern IntPtr X509_EXTENSION_get_object(IntPtr x509_ext);

        [DllImport(Libeay)]
        public static extern IntPtr X509V3_EXT_get(IntPtr x509_ext);

        //ランダムジェネレータ
        [DllImport(Libeay)]
        public static extern void RAND_seed(IntPtr buf, int num);

        [DllImport(Libeay)]
        public static extern void RAND_add(IntPtr buf, int num, double entropy);

        [DllImport(Libeay)]
        public static extern int RAND_status();

        [DllImport(Libeay)]
        public static extern int RAND_poll();

        //SSLオブジェクト
        [DllImport(Libeay)]
        public static extern IntPtr OBJ_nid2sn(int n);

        [DllImport(Libeay)]
        public static extern int OBJ_obj2nid(IntPtr asn1_object);


        /// <summary>
        /// Seeds OpenSSL's generator from the .NET cryptographic generator. Marshal.SizeOf(short)
        /// is 2, so two random bytes are copied into a freshly allocated unmanaged block and passed
        /// to RAND_seed.
        /// </summary>
        public static void seed_prng()
        {
            RandomNumberGenerator randomGenerator = RandomNumberGenerator.Create();
            int buffSize = Marshal.SizeOf(typeof(short));
            byte[] buffDat = new byte[buffSize];

            // 乱数の生成
            randomGenerator.GetBytes(buffDat);

            IntPtr hGlobal = Marshal.AllocHGlobal(buffSize);
            IntPtr hWrite = hGlobal;
            // StructureToPtr writes one byte at hWrite, and the pointer then moves on one byte.
            // With buffSize 2 this writes offsets 0 and 1.
            for (int i = 0; i < buffSize; i++)
            {
                Marshal.StructureToPtr(buffDat[i], hWrite,
                   false);

                hWrite += Marshal.SizeOf(typeof(byte));
            }

            // The block is freed straight after RAND_seed returns.
            RAND_seed(hGlobal, buffSize);
            Marshal.FreeHGlobal(hGlobal);
        }

        /// <summary>
        /// SSLエラー・テーブルを作ろう
        /// </summary>
        public static void create_verify_table()
        {
            // Holds 32 entries. Index i from 0 to 30 holds result code i+2 (codes 2 to 32), and
            // index 31 holds 50. Codes such as 0, 1 or 33 have no entry.
            error_table = new SSLError[32];

            error_table[0].result_code = 2;
            error_table[0].ssl_error = "unable to get issuer certificate. ";
            error_table[0].ssl_errordetail = "the issuer certificate could not be found: this occurs if the issuer certificate of an untrusted certificate cannot be found.";

            error_table[1].result_code = 3;
            error_table[1].ssl_error = "unable to get certificate CRL. ";
            error_table[1].ssl_errordetail = "the CRL of a certificate could not be found. Unused.";

            error_table[2].result_code = 4;
            error_table[2].ssl_error = "unable to decrypt certificate's signature";
            error_table[2].ssl_errordetail = "the certificate signature could not be decrypted. This means that the actual signature value could not be determined rather than it not matching the expected value; this is only meaningful for RSA keys";

            error_table[3].result_code = 5;
            error_table[3].ssl_error = "unable to decrypt CRL's signature";
            error_table[3].ssl_errordetail = "the CRL signature could not be decrypted: this means that the actual signature value could not be determined rather than it not matching the expected value. Unused.";

            error_table[4].result_code = 6;
            error_table[4].ssl_error = "unable to decode issuer public key";
            error_table[4].ssl_errordetail = "the public key in the certificate SubjectPublicKeyInfo could not be read";

            error_table[5].result_code = 7;
            error_table[5].ssl_error = "certificate signature failure";
            error_table[5].ssl_errordetail = "the signature of the certificate is invalid";

            error_table[6].result_code = 8;
            error_table[6].ssl_error = "CRL signature failure";
            error_table[6].ssl_errordetail = "the signature of the certificate is invalid. Unused";

            error_table[7].result_code = 9;
            // Some messages are in Japanese and others in English; verify_ssl returns only
            // ssl_error, never ssl_errordetail.
            error_table[7].ssl_error = "証明書の有効期限が未来日付";
            error_table[7].ssl_errordetail = "証明書が有効になる開始日付にまだ達していません。時刻設定がおかしくない?";

            error_table[8].result_code = 10;
            error_table[8].ssl_error = "証明書の有効期限切れ";
            error_table[8].ssl_errordetail = "証明書が古いす";

            error_table[9].result_code = 11;
            error_table[9].ssl_error = "CRL is not yet valid";
            error_table[9].ssl_errordetail = "the CRL is not yet valid. Unused.";

            error_table[10].result_code = 12;
            error_table[10].ssl_error = "CRL has expired";
            error_table[10].ssl_errordetail = "the CRL has expired. Unused.";

            error_table[11].result_code = 13;
            error_table[11].ssl_error = "format error in certificate's notBefore field";
            error_table[11].ssl_errordetail = "the certificate notBefore field contains an invalid time";

            error_table[12].result_code = 14;
            error_table[12].ssl_error = "format error in certificate's notAfter field";
            error_table[12].ssl_errordetail = "the certificate notAfter field contains an invalid time.";

            error_table[13].result_code = 15;
            error_table[13].ssl_error = "format error in CRL's lastUpdate field";
            error_table[13].ssl_errordetail = "the CRL lastUpdate field contains an invalid time. Unused.";

            error_table[14].result_code = 16;
            error_table[14].ssl_error = "format error in CRL's nextUpdate field";
            error_table[14].ssl_errordetail = "the CRL nextUpdate field contains an invalid time. Unused.";

            error_table[15].result_code = 17;
            error_table[15].ssl_error = "メモリ不足";
            error_table[15].ssl_errordetail = "メモリを確保できませんでした。このエラーは発生するべきではありません。";

            error_table[16].result_code = 18;
            error_table[16].ssl_error = "self signed certificate";
            error_table[16].ssl_errordetail = "the passed certificate is self signed and the same certificate cannot be found in the list of trusted certificates.";

            error_table[17].result_code = 19;
            error_table[17].ssl_error = "self signed certificate in certificate chain";
            error_table[17].ssl_errordetail = "the certificate chain could be built up using the untrusted certificates but the root could not be found locally.";

            error_table[18].result_code = 20;
            error_table[18].ssl_error = "unable to get local issuer certificate";
            error_table[18].ssl_errordetail = "the issuer certificate of a locally looked up certificate could not be found. This normally means the list of trusted certificates is not complete.";

            error_table[19].result_code = 21;
            error_table[19].ssl_error = "unable to verify the first certificate";
            error_table[19].ssl_errordetail = "no signatures could be verified because the chain contains only one certificate and it is not self signed.";

            error_table[20].result_code = 22;
            error_table[20].ssl_error = "certificate chain too long";
            error_table[20].ssl_errordetail = "the certificate chain length is greater than the supplied maximum depth. Unused.";

            error_table[21].result_code = 23;
            error_table[21].ssl_error = "certificate revoked";
            error_table[21].ssl_errordetail = "the certificate has been revoked. Unused.";

            error_table[22].result_code = 24;
            error_table[22].ssl_error = "invalid CA certificate";
            error_table[22].ssl_errordetail = "a CA certificate is invalid. Either it is not a CA or its extensions are not consistent with the supplied purpose.";

            error_table[23].result_code = 25;
            error_table[23].ssl_error = "path length constraint exceeded";
            error_table[23].ssl_errordetail = "the basicConstraints pathlength parameter has been exceeded.";

            error_table[24].result_code = 26;
            error_table[24].ssl_error = "unsupported certificate purpose";
            error_table[24].ssl_errordetail = "the supplied certificate cannot be used for the specified purpose.";

            error_table[25].result_code = 27;
            error_table[25].ssl_error = "certificate not trusted";
            error_table[25].ssl_errordetail = "the root CA is not marked as trusted for the specified purpose.";

            error_table[26].result_code = 28;
            error_table[26].ssl_error = "証明書が拒絶された";
            error_table[26].ssl_errordetail = "the root CA is marked to reject the specified purpose.";

            error_table[27].result_code = 29;
            error_table[27].ssl_error = "subject issuer mismatch";
            error_table[27].ssl_errordetail = "the current candidate issuer certificate was rejected because its subject name did not match the issuer name of the current certificate. Only displayed when the -issuer_checks option is set.";

            error_table[28].result_code = 30;
            error_table[28].ssl_error = "authority and subject key identifier mismatch";
            error_table[28].ssl_errordetail = "the current candidate issuer certificate was rejected because its subject key identifier was present and did not match the authority key identifier current certificate. Only displayed when the -issuer_checks option is set.";

            error_table[29].result_code = 31;
            error_table[29].ssl_error = "authority and issuer serial number mismatch";
            error_table[29].ssl_errordetail = "the current candidate issuer certificate was rejected because its issuer name and serial number was present and did not match the authority key identifier of the current certificate. Only displayed when the -issuer_checks option is set.";

            error_table[30].result_code = 32;
            error_table[30].ssl_error = "key usage does not include certificate signing";
            error_table[30].ssl_errordetail = "the current candidate issuer certificate was rejected because its keyUsage extension does not permit certificate signing.";

            error_table[31].result_code = 50;
            error_table[31].ssl_error = "application verification failure";
            error_table[31].ssl_errordetail = "an application specific error. Unused.";
        }

        /// <summary>
        /// Returns the short message for the session's verify result. Example: a result of 10
        /// passes the non-zero check, the search stops at index 8, and that entry's ssl_error is
        /// returned with errcode set to 10.
        /// </summary>
        public static string verify_ssl(IntPtr ssl, ref int errcode)
        {
            // A null session or an unbuilt table returns null before errcode is touched, so the
            // caller's value is left as it was.
            if (ssl == IntPtr.Zero || error_table == null)
                return null;

            errcode = SSL_get_verify_result(ssl); //結果の取得

            // A result of 0 (verified) skips the search and returns null, as does a code with no
            // table entry.
            if (errcode != 0)
            {
                // A linear search that returns the first entry whose code matches.
                for (int count = 0; count < error_table.Length; count++)
                {
                    if (error_table[count].result_code == errcode)
                        return error_table[count].ssl_error;
                }
            }
            return null;
        }
    }
}

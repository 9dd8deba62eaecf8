/*
 * Stand-in for OpenSSL 1.0's ssleay32, built as libssleay32.so on Linux.
 * COpenSSL imports "ssleay32"; Debian ships OpenSSL 3, where the three entry
 * points below are macros rather than exports.  This file defines only those,
 * handing on to OpenSSL 3.  It is linked with --no-as-needed against libssl and
 * libcrypto, so every other import of COpenSSL resolves through this library.
 */
#include <openssl/ssl.h>

#undef SSL_library_init
#undef SSL_load_error_strings
#undef SSLv23_method

int SSL_library_init(void)
{
    return OPENSSL_init_ssl(0, NULL);
}

void SSL_load_error_strings(void)
{
    OPENSSL_init_ssl(OPENSSL_INIT_LOAD_SSL_STRINGS | OPENSSL_INIT_LOAD_CRYPTO_STRINGS, NULL);
}

const SSL_METHOD *SSLv23_method(void)
{
    return TLS_method();
}

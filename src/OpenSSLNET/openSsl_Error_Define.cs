/*
 * Holds the numeric values of eight SSL_get_error result names as read-only longs. The default
 * constructor fills them with 0 through 7. The other constructor instead reads them by name from a
 * given enum type, so the values follow whatever that enum defines. Values are set only during
 * construction and cannot change afterwards, since every property has a getter only.
 */
using System;

namespace DRADEVIO.OpenAPISDK.OpenSSLNET
{
	/// <summary>
	/// 処理名      :openSsl_Error_Define<br />
	/// 処理概要    :ssl error type<br />
	/// </summary>
    public class openSsl_Error_Define
    {
        /// <summary>
        /// コンストラクタデフォルト値定義。
        /// </summary>
        public openSsl_Error_Define()
        {
            // Produces the fixed values 0 to 7, each matching the number in its field comment.
            setDefaultValue();
        }

        /// <summary>
        /// コンストラクタ - パラメタがあるバージョン。
        /// </summary>
        public openSsl_Error_Define(Type typErr)
        {
            // For an enum type the converter parses member names, so each field is looked up by
            // its exact SSL_ERROR_ name.
            System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typErr);

            // A type that is not an enum is ignored, and the default values are used instead.
            if (typErr.IsEnum)
            {
                // Every one of the eight names must exist in the enum. An unknown name makes
                // ConvertFromString throw, so construction fails and no partly filled instance is
                // produced. Each converted value is cast to long.
                m_Val_SSL_ERROR_NONE = (long)converter.ConvertFromString("SSL_ERROR_NONE");
                m_Val_SSL_ERROR_SSL = (long)converter.ConvertFromString("SSL_ERROR_SSL");
                m_Val_SSL_ERROR_WANT_READ = (long)converter.ConvertFromString("SSL_ERROR_WANT_READ");
                m_Val_SSL_ERROR_WANT_WRITE = (long)converter.ConvertFromString("SSL_ERROR_WANT_WRITE");
                m_Val_SSL_ERROR_WANT_X509_LOOKUP = (long)converter.ConvertFromString("SSL_ERROR_WANT_X509_LOOKUP");
                m_Val_SSL_ERROR_SYSCALL = (long)converter.ConvertFromString("SSL_ERROR_SYSCALL");
                m_Val_SSL_ERROR_ZERO_RETURN = (long)converter.ConvertFromString("SSL_ERROR_ZERO_RETURN");
                m_Val_SSL_ERROR_WANT_CONNECT = (long)converter.ConvertFromString("SSL_ERROR_WANT_CONNECT");
            }
            else
            {
                // Falls back to the same values the default constructor uses, so a non-enum
                // argument behaves like calling the default constructor.
                setDefaultValue();
            }
        }

        //****************************************************************************
        // テータースが読み込み専用で定義しました。
        //****************************************************************************

        /// <summary>
        /// SSL_ERROR_NONE読み込み専用項目。
        /// </summary>
        public long SslErrorNone
        {
            // All eight properties only return the stored field, so values read from an instance
            // stay fixed for its lifetime.
            get { return m_Val_SSL_ERROR_NONE; }
        }

        /// <summary>
        /// SSL_ERROR_SSL読み込み専用項目。
        /// </summary>
        public long SslErrorSSL
        {
            get { return m_Val_SSL_ERROR_SSL; }
        }

        /// <summary>
        /// SSL_ERROR_WANT_READ読み込み専用項目。
        /// </summary>
        public long SslErrorWantRead
        {
            get { return m_Val_SSL_ERROR_WANT_READ; }
        }

        /// <summary>
        /// SSL_ERROR_WANT_WRITE読み込み専用項目。
        /// </summary>
        public long SslErrorWantWrite
        {
            get { return m_Val_SSL_ERROR_WANT_WRITE; }
        }

        /// <summary>
        /// SSL_ERROR_WANT_X509_LOOKUP読み込み専用項目。
        /// </summary>
        public long SslErrorWantX509Lookup
        {
            get { return m_Val_SSL_ERROR_WANT_X509_LOOKUP; }
        }

        /// <summary>
        /// SSL_ERROR_ZERO_RETURN読み込み専用項目。
        /// </summary>
        public long SslErrorZeroReturn
        {
            get { return m_Val_SSL_ERROR_ZERO_RETURN; }
        }

        /// <summary>
        /// SSL_ERROR_SYSCALL読み込み専用項目。
        /// </summary>
        public long SslErrorSyscall
        {
            get { return m_Val_SSL_ERROR_SYSCALL; }
        }

        /// <summary>
        /// SSL_ERROR_WANT_CONNECT読み込み専用項目。
        /// </summary>
        public long SslErrorWantConnect
        {
            get { return m_Val_SSL_ERROR_WANT_CONNECT; }
        }

        /// <summary>
        /// デフォルト値を設定する
        /// </summary>
        private void setDefaultValue()
        {
            // デフォルト値設定。
            m_Val_SSL_ERROR_NONE = 0;
            // All eight fields are set together here, and the enum constructor also sets all
            // eight, so an instance never mixes default and enum-derived values.
            m_Val_SSL_ERROR_SSL = 1;
            m_Val_SSL_ERROR_WANT_READ = 2;
            m_Val_SSL_ERROR_WANT_WRITE = 3;
            m_Val_SSL_ERROR_WANT_X509_LOOKUP = 4;
            m_Val_SSL_ERROR_SYSCALL = 5;
            m_Val_SSL_ERROR_ZERO_RETURN = 6;
            m_Val_SSL_ERROR_WANT_CONNECT = 7;
        }

        //*********************************************
        // 内部管理する項目一覧
        //*********************************************

        /// <summary>
        /// SSL_ERROR = 0
        /// </summary>
        private long m_Val_SSL_ERROR_NONE;

        /// <summary>
        /// SSL_ERROR = 1
        /// </summary>
        private long m_Val_SSL_ERROR_SSL;

        /// <summary>
        /// SSL_ERROR = 2
        /// </summary>
        private long m_Val_SSL_ERROR_WANT_READ;

        /// <summary>
        /// SSL_ERROR = 3
        /// </summary>
        private long m_Val_SSL_ERROR_WANT_WRITE;

        /// <summary>
        /// SSL_ERROR = 4
        /// </summary>
        private long m_Val_SSL_ERROR_WANT_X509_LOOKUP;

        /// <summary>
        /// SSL_ERROR = 5
        /// </summary>
        private long m_Val_SSL_ERROR_SYSCALL;

        /// <summary>
        /// SSL_ERROR = 6
        /// </summary>
        private long m_Val_SSL_ERROR_ZERO_RETURN;

        /// <summary>
        /// SSL_ERROR = 7
        /// </summary>
        private long m_Val_SSL_ERROR_WANT_CONNECT;
    }
}

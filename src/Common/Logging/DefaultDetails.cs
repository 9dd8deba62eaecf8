/*
 * Holds a log comment and an optional exception, and ToString renders them as one tab-separated
 * line.
 */
using System;
using System.Text;

namespace DRADEVIO.OpenAPISDK.Common.Logging
{
    internal class DefaultDetails : LogDetails
    {
        /// <summary>
        /// Chains with no exception, so ToString yields only the comment and a trailing tab.
        /// </summary>
        public DefaultDetails(string comment)
            : this(comment, null)
        {
        }

        public DefaultDetails(string comment, Exception ex)
        {
            m_Comment = comment;
            m_Exception = ex;
        }

        #region Data objects

        private string m_Comment = null;
        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }

        private Exception m_Exception = null;
        public Exception Exception
        {
            get { return m_Exception; }
            set { m_Exception = value; }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(m_Comment);
            sb.Append("\t");
            
            // With an exception, its message follows, and then either the inner exception's
            // message and source or, when there is no inner exception, the outer stack trace,
            // never both; for example "Save failed" with "IO error" and no inner gives "Save
            // failed\tIO error\t" plus the stack trace.
            if (m_Exception != null)
            {
                sb.Append(m_Exception.Message);
                sb.Append("\t");
                if (m_Exception.InnerException != null)
                {
                    sb.Append(m_Exception.InnerException.Message);
                    sb.Append("\t");
                    sb.Append(m_Exception.InnerException.Source);
                }
                else
                {
                    sb.Append(m_Exception.StackTrace);
                }
            }

            return sb.ToString();
        }

        #endregion
    }
}

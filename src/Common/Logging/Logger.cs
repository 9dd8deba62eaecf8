using System;
using System.IO;

namespace DRADEVIO.OpenAPISDK.Common.Logging
{
    /// <summary>
    /// 処理名      :Logger<br />
    /// 処理概要    :Writes one line a call to the caller's TextWriter: time, level, host, details.<br />
    /// </summary>
    public class Logger
    {
        private TextWriter m_Writer;

        public Logger(TextWriter writer)
        {
            m_Writer = writer;
        }

        public void Trace(String host, String comment)
        {
            Write("TRACE", host, new DefaultDetails(comment));
        }

        public void Info(String host, String comment)
        {
            Write("INFO", host, new DefaultDetails(comment));
        }

        public void Error(String host, String comment)
        {
            Write("ERROR", host, new DefaultDetails(comment));
        }

        public void Fatal(String host, String comment, Exception ex)
        {
            Write("FATAL", host, new DefaultDetails(comment, ex));
        }

        private void Write(String level, String host, LogDetails details)
        {
            lock (m_Writer)
            {
                m_Writer.WriteLine("{0:yyyy/MM/dd HH:mm:ss.fff}\t{1}\t{2}\t{3}", DateTime.Now, level, host, details);
                m_Writer.Flush();
            }
        }
    }
}

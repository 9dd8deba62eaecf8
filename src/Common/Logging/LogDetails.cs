using System;

namespace DRADEVIO.OpenAPISDK.Common.Logging
{
    /// <summary>
    /// The details part of a log line; ToString gives its text.
    /// </summary>
    internal abstract class LogDetails
    {
    }
}

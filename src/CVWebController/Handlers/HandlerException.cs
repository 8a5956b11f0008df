/*
 * Exception raised by handlers, which passes its message and inner exception to the base
 * Exception.
 */
using System;
using System.Net;

namespace GALLANIX.WebServer.Handlers
{
    public class HandlerException : Exception
    {
        public HandlerException(HttpStatusCode httpStatusCode, int nErrorCode, string sErrorMessage, Exception innerException)
            : base(sErrorMessage, innerException)
        {
        }
    }
}

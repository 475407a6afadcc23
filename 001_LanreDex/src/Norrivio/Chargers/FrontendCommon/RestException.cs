/*
 * An exception that carries an HTTP status code and an error payload. Its Message is the payload's
 * Error text, so Message needs a non-null Error.
 */
using Norrivio.Chargers.BackendCommon;
using System;
using System.Net;

namespace Norrivio.Chargers.FrontendCommon
{
    public class RestException : Exception
    {
        public RestException(HttpStatusCode statusCode, RestApiErrorMessage error)
        {
            StatusCode = statusCode;
            Error = error;
        }

        public HttpStatusCode StatusCode { get; set; }

        public RestApiErrorMessage Error { get; set; }

        public override string Message => Error.Error;
    }
}

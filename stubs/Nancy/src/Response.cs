// Stand-in for Nancy 1.x: Nancy.Response and Nancy.HttpStatusCode (the response a route returns).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Nancy
{
    /// <summary>
    /// Models a route's answer as a status, content type, headers, cookie strings and a body
    /// writer; the status enum holds only nine codes, unlike Nancy's full list.
    /// </summary>
    public enum HttpStatusCode
    {
        OK = 200,
        NoContent = 204,
        SeeOther = 303,
        BadRequest = 400,
        Unauthorized = 401,
        NotFound = 404,
        UnprocessableEntity = 422,
        InternalServerError = 500,
        NotImplemented = 501,
    }

    public class Response
    {
        public Response()
        {
            StatusCode = HttpStatusCode.OK;
            ContentType = "text/html";
            Contents = s => { };
            Headers = new Dictionary<string, string>();
            Cookies = new List<string>();
        }

        public HttpStatusCode StatusCode { get; set; }

        public string ContentType { get; set; }

        /// <summary>Writes the body; called when the response is sent.</summary>
        public Action<Stream> Contents { get; set; }

        public IDictionary<string, string> Headers { get; set; }

        /// <summary>Set-Cookie header values.</summary>
        public IList<string> Cookies { get; private set; }

        public static implicit operator Response(string contents)
        {
            byte[] data = Encoding.UTF8.GetBytes(contents ?? "");
            return new Response { ContentType = "text/html; charset=utf-8", Contents = s => s.Write(data, 0, data.Length) };
        }

        public static implicit operator Response(HttpStatusCode statusCode)
        {
            return new Response { StatusCode = statusCode };
        }

        internal static Response Redirect(string location)
        {
            var r = new Response { StatusCode = HttpStatusCode.SeeOther };
            r.Headers["Location"] = location;
            return r;
        }
    }
}

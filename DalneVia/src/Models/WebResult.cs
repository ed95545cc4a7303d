/*
 * HTTP result carrying Data; IsSuccess holds only for status 200, so 201 or 204 count as failure.
 */
using System.Net;

namespace DalneVia.Models
{
    public class WebResult<T>
    {
        public bool IsSuccess => StatusCode == HttpStatusCode.OK;
        public T Data { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string Message { get; set; }
    }
}

/*
 * Same shape as WebResult but exposes the payload as Obj; success means exactly status 200.
 */
using System.Net;

namespace DalneVia.Models
{
    public class WebResultObj<T>
    {
        public bool IsSuccess => StatusCode == HttpStatusCode.OK;
        public T Obj { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string Message { get; set; }
    }
}

/*
 * Result envelope for API calls: Status holds the HTTP code, IsSuccess is true only for exactly
 * 200 OK, and ErrorMessage and Details describe failures, while Response<T> adds a typed Data
 * payload.
 */
using System.Net;

namespace BrokerInterfaceMibeVio.Api
{
    public class Base
    {
        public bool IsSuccess
        {
            get
            {
                // A new instance has Status 0, so IsSuccess stays false until a caller sets OK.
                return Status == HttpStatusCode.OK;
            }
        }

        public HttpStatusCode Status { get; set; }

        public string ErrorMessage { get; set; }

        public object Details { get; set; }

        public Base()
        {
        }

        public Base( HttpStatusCode code, string errorMessage )
        {
            Status = code;
            ErrorMessage = errorMessage;
        }

    }

    public class Response : Base
    {

        public Response()
        {

        }
    }

    public class Response<T> : Base
    {

        public T Data { get; set; }

        public Response( HttpStatusCode code, string errorMessage ) : base( code, errorMessage )
        {

        }

        public Response()
        {

        }

    }
}

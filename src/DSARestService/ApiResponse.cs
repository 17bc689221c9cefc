/*
 * Holds a status code, a message and an optional response object. Populate overwrites all three
 * and returns the same instance so calls can be chained, and every constructor and overload goes
 * through the three-argument Populate, passing a null body where none is given.
 */
namespace DSARestService
{
    public class ApiResponse
    {
        public int StatusCode { get; set; }

        public string Message { get; set; }

        public object Response { get; set; }

        public ApiResponse()
        {
        }

        public ApiResponse(int statusCode, string message)
            : this(statusCode, message, null)
        {
        }

        public ApiResponse(int statusCode, string message, object body)
        {
            Populate(statusCode, message, body);
        }

        public ApiResponse Populate(int statusCode, string message)
        {
            return Populate(statusCode, message, null);
        }

        public ApiResponse Populate(int statusCode, string message, object body)
        {
            StatusCode = statusCode;
            Message = message;
            Response = body;

            return this;
        }
    }
}

/*
 * Holds a numeric code and a message, and its ToString renders both as JSON through Newtonsoft's
 * serializer.
 */
namespace TellaVio.Web.Libs
{
    public class ErrorDto
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public override string ToString()
        {
           return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

    }
}

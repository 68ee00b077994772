/*
 * Shape of an API reply: status, reason, message and an arbitrary data payload.
 */
namespace SOLLAVO.Core.Entities
{
    public class ApiWrapperResponse
    {
        public string status { get; set; }
        public string reason { get; set; }
        public string message { get; set; }
        public object data { get; set; }
    }
}

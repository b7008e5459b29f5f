/*
 * Carries an HTTP status code and message read from JSON.
 */
using Newtonsoft.Json;

namespace Renriro.RequestService
{
    public class HttpStatusInfo
    {
        
        /// <summary>
        /// Unknown is one shared instance with Code -1 and an empty Message; its setters are
        /// internal.
        /// </summary>
        private static readonly HttpStatusInfo _unknown = new HttpStatusInfo { Code = -1, Message = "" };
        public static HttpStatusInfo Unknown { get { return _unknown; } }

        [JsonProperty]
        public int Code { get; internal set; }


        [JsonProperty]
        public string Message { get; internal set; }
    }
}

/*
 * Turns a request's parameter dictionary into a body in one of three forms: BSON in a stream, a
 * JSON string, or UTF-8 JSON bytes that can be LZ4-wrapped. All three use the same date format
 * string.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using LZ4;


namespace Renriro.RequestService.Utils
{
	static class RequestUtils
	{
        public static Stream CreateBsonContent(ClientRequestBase request)
        {
            var ms = new MemoryStream();
            using (BsonDataWriter writer = new BsonDataWriter(ms))
            {
                // Keeps the MemoryStream open when the writer is disposed at the end of the using
                // block, so it can still be returned.
                writer.CloseOutput = false;

                var jsonSerializerSettings = new JsonSerializerSettings ();
                jsonSerializerSettings.DateFormatString = ClientRequestBase.DefaultDateTimeFormat;
                var serializer = JsonSerializer.Create (jsonSerializerSettings);
                serializer.Serialize (writer, request.Parameters);

                writer.Flush ();
            }

            // Rewinds the stream so the caller reads the BSON from the start and not from the end.
            ms.Position = 0;
            return ms;
        }

        public static string CreateJsonContent (ClientRequestBase request)
        {
            var settings = new JsonSerializerSettings ();
            // Dates are written with the pattern "yyyy-MM-dd HH:mm:ss".
            settings.DateFormatString = ClientRequestBase.DefaultDateTimeFormat;
            return JsonConvert.SerializeObject (request.Parameters, settings);
        }

        /// <summary>
        /// Produces UTF-8 JSON bytes; passing compressed as true wraps them with LZ4, as
        /// FileSource.Compress does.
        /// </summary>
        public static byte [] CreateBinaryContent (ClientRequestBase request, bool compressed = false)
        {
            string json = CreateJsonContent (request);
            byte [] bytes = Encoding.UTF8.GetBytes(json);
            if (compressed)
            {
                // The wrapped array replaces the plain bytes, so the receiver must unwrap it
                // before it can parse the JSON.
                return LZ4Codec.Wrap (bytes, 0, bytes.Length);
            }
            return bytes;
        }

	}
}

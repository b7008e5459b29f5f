/*
 * Defines the result envelope for service calls and its JSON mapping with Json.NET. Response
 * carries the error, HTTP status, completion flag, timestamp and raw text, Response<T> adds a
 * typed Result, and IsValid folds these into one success test. UnixEpochMillisecondsConverter
 * stores Time as milliseconds since 1970, converting to UTC when writing and to local time when
 * reading.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Renriro.RequestService
{
    /// <summary>
    /// Request-response class.
    /// </summary>
    public class Response
    {
        public Response()
        {
            // These defaults keep RawResult and EndPoint non-null and stamp local creation time.
            // Completed stays false, so a fresh response is not valid.
            Time = DateTime.Now;
            HttpStatus = HttpStatusInfo.Unknown;
            RawResult = "";
            EndPoint = "";
        }

        public Response(ResponseError error)
            : this()
        {
            Error = error;
        }

        /// <summary>
        /// The message comes first here, while ResponseError's constructor takes the id first.
        /// </summary>
        public Response(string errorMessage, int errorId)
            : this()
        {
            Error = new ResponseError(errorId, errorMessage);
        }

        internal virtual bool IsValid()
        {
            return Error == null && Completed;
        }

        [JsonIgnore]
        public bool HasError
        {
            get { return Error != null; }
        }

        /// <summary>
        /// [JsonProperty] lets Json.NET fill internal setters during deserialization. RawResult and
        /// EndPoint lack it, so they are written to JSON but not read back.
        /// </summary>
        [JsonProperty("Error")]
        public ResponseError Error { get; internal set; }

        [JsonProperty("HttpStatus")]
        public HttpStatusInfo HttpStatus { get; internal set; }

        [JsonProperty("Completed")]
        public bool Completed { get; internal set; }
        
        [JsonProperty("Time")]
        [JsonConverter(typeof(UnixEpochMillisecondsConverter))]
        public DateTime Time { get; internal set; }

        public string RawResult { get; internal set; }

        public string EndPoint { get; internal set; }
    }

    /// <summary>
    /// Generic response class.
    /// </summary>
    /// <typeparam name="T">The type of the "Result" object.</typeparam>
    public class Response<T> : Response
    {
        public Response()
        {
            Result = default(T);
        }

        public Response(T result)
            : this()
        {
            Result = result;
        }

        public Response(ResponseError error)
            : base(error)
        {
            Result = default(T);
        }

        public Response(string errorMessage, int errorId)
            : base(errorMessage, errorId)
        {
            Result = default(T);
        }

        internal override bool IsValid()
        {
            // A Result is also required. For a non-nullable value type T the null test always
            // passes, so a default 0 or false still counts.
            return Error == null && Completed && Result != null;
        }

        [JsonProperty("Result")]
        public T Result { get; internal set; }
    }

    public class ResponseError
    {
        public ResponseError()
        {
        }

        public ResponseError(int id, string message)
        {
            Id = id;
            Message = message;
        }

        [JsonProperty]
        public int Id { get; internal set; }

        [JsonProperty]
        public string Message { get; internal set; }
    }

    public class UnixEpochMillisecondsConverter : JsonConverter
    {
        /// <summary>
        /// Its Kind is Unspecified, which ToLocalTime treats as UTC and ToUniversalTime treats as
        /// local.
        /// </summary>
        private static readonly DateTime UnixEpochMinValue = new DateTime(1970, 1, 1, 0, 0, 0);

        public static DateTime FromUnixEpoch(double milliseconds)
        {
            var span = TimeSpan.FromMilliseconds(milliseconds);
            // For example, 86400000 ms gives 1970-01-02 00:00 taken as UTC, then shifted to the
            // machine's zone.
            return (UnixEpochMinValue + span).ToLocalTime();
        }

        public static DateTime FromUnixEpoch(string milliseconds)
        {
            double doubleMilliseconds;

			// A comma becomes a dot, so "1500,5" parses as 1500.5 ms. No sign or exponent is
			// allowed, so "-5" or "1e3" returns the epoch.
			var convertedMilliseconds = milliseconds.Replace (',', '.');
			if (!double.TryParse (convertedMilliseconds, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out doubleMilliseconds))
				return UnixEpochMinValue;

            var span = TimeSpan.FromMilliseconds(doubleMilliseconds);
            return (UnixEpochMinValue + span).ToLocalTime();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The time is moved to UTC before subtracting; a UTC value of 1970-01-01 00:00:01
            // writes 1000.
            var d = ((DateTime)value).ToUniversalTime();
            var diff = d - UnixEpochMinValue;
            writer.WriteValue(diff.TotalMilliseconds);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.Float)
            {
                return FromUnixEpoch(Convert.ToDouble(reader.Value));
            }

            // string
            if (reader.TokenType == JsonToken.String)
            {
                return FromUnixEpoch(reader.Value as string);
            }

            // nothing: the epoch, as for a string that does not parse
            return UnixEpochMinValue;
        }

        public override bool CanConvert(Type objectType)
        {
            // Json.NET consults this only for converters in a serializer's list; the attribute on
            // Time applies the converter directly.
            return (typeof(long) == objectType || typeof(int) == objectType || typeof(float) == objectType || typeof(double) == objectType);
        }
    }
}

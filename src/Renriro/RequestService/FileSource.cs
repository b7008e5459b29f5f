/*
 * Wraps a named file's bytes for JSON transfer and tracks whether Data is currently LZ4-wrapped.
 * Both factories start uncompressed. Compress and Decompress switch the state and do nothing when
 * it already matches.
 */
using System.IO;
using Newtonsoft.Json;
using LZ4;

namespace Renriro.RequestService
{
    public class FileSource
    {
        /// <summary>
        /// Reads from the current position to the end of the stream.
        /// </summary>
        public static FileSource FromStream (string filename, Stream stream)
        {
            // The whole remaining stream is buffered in memory, and the stream is not rewound or
            // closed.
            var memory = new MemoryStream ();
            stream.CopyTo (memory);
            byte[] bytes = memory.ToArray ();

            return new FileSource (filename, bytes, false);
        }

        public static FileSource FromArray (string filename, byte [] data)
        {
            return new FileSource (filename, data, false);
        }

        [JsonProperty]
        public bool IsCompressed { get; internal set; }

        [JsonProperty]
        public string Filename { get; internal set; }

        [JsonProperty]
        public byte [] Data { get; internal set; }

        /// <summary>
        /// The JSON constructor lets deserialization restore IsCompressed as it was sent, so the
        /// receiver knows whether to call Decompress.
        /// </summary>
        [JsonConstructor]
        FileSource (string filename, byte [] data, bool isDataCompressed)
        {
            Filename = filename;
            Data = data;
            IsCompressed = isDataCompressed;
        }

        public void Compress ()
        {
            if (IsCompressed)
                return;

            // Data is replaced in place, so callers holding the old array keep the uncompressed
            // bytes.
            Data = LZ4Codec.Wrap (Data, 0, int.MaxValue);
            IsCompressed = true;
        }

        public void Decompress ()
        {
            if (!IsCompressed)
                return;

            Data = LZ4Codec.Unwrap (Data, 0);
            IsCompressed = false;
        }
    }
}

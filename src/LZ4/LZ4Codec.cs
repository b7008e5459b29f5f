using System;
using K4os.Compression.LZ4;

namespace LZ4
{
    /// <summary>
    /// Wraps a buffer into a self-describing LZ4 block that carries its original length, and
    /// unwraps it again.
    /// </summary>
    public static class LZ4Codec
    {
        public static byte [] Wrap (byte [] inputBuffer, int inputOffset, int inputLength)
        {
            // The length is clamped to the buffer, so int.MaxValue means "to the end".
            inputLength = Math.Min (inputLength, inputBuffer.Length - inputOffset);
            return LZ4Pickler.Pickle (inputBuffer, inputOffset, inputLength);
        }

        public static byte [] Unwrap (byte [] inputBuffer, int inputOffset)
        {
            return LZ4Pickler.Unpickle (inputBuffer, inputOffset, inputBuffer.Length - inputOffset);
        }
    }
}

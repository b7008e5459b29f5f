/*
 * Declares an LZ4 codec contract. Each method reads an offset-and-length slice of an input array,
 * writes into an offset-and-length slice of an output array and returns an int. Decode also takes
 * a flag saying whether the output length is known.
 */
using System.Diagnostics.CodeAnalysis;

namespace LZ4
{
	[SuppressMessage ("Microsoft.StyleCop.CSharp.OrderingRules",
		"SA1200:UsingDirectivesMustBePlacedWithinNamespace", 
		Justification = "Reviewed. Suppression is OK here.")]
	internal interface ILZ4Service
	{
        string CodecName { get; }

        /// <summary>
        /// Encode memory.
        /// </summary>
        int Encode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength);

        /// <summary>
        /// High-compression counterpart of Encode, with the same slice parameters.
        /// </summary>
        int EncodeHC(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength);

        /// <summary>
        /// Decode memory.
        /// </summary>
        int Decode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength,
            bool knownOutputLength);
	}
}

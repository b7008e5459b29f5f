/*
 * Defines the options for LZ4 streams: a direction (compress or decompress) and a set of flag bits
 * that can be combined bitwise.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace LZ4
{
	[SuppressMessage ("Microsoft.StyleCop.CSharp.OrderingRules",
		"SA1200:UsingDirectivesMustBePlacedWithinNamespace", 
		Justification = "Reviewed. Suppression is OK here.")]
    public enum LZ4StreamMode
    {
        Compress = 0,
        Decompress = 1
    }

	[SuppressMessage ("Microsoft.StyleCop.CSharp.OrderingRules",
		"SA1200:UsingDirectivesMustBePlacedWithinNamespace", 
		Justification = "Reviewed. Suppression is OK here.")]
    [Flags]
    public enum LZ4StreamFlags
    {
        None = 0,

        InteractiveRead = 0x0001,
        HighCompression = 0x0002,
        IsolateInnerStream = 0x0004,

        /// <summary>
        /// Default is an alias of None, so no flag bits are set by default.
        /// </summary>
        Default = None
    }
}

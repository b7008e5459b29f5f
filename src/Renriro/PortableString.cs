/*
 * Wraps string.IsNullOrWhiteSpace in one internal helper for this library.
 */
namespace Renriro
{
    static class PortableString
    {
        public static bool IsNullOrWhiteSpace (string value)
        {
            return string.IsNullOrWhiteSpace (value);
        }
    }
}

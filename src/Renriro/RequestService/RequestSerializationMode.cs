/*
 * Selects how request parameters are encoded for sending.
 */
namespace Renriro.RequestService
{
    public enum RequestSerializationMode
    {
        Json = 0,
        Bson = 1,
        Compressed = 2
    }
}

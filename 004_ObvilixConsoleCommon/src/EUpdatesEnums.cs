/*
 * Two enums: an updates response format and an updates testing code.
 */
namespace Obvilix.Console.Common
{

    public enum EUpdatesResponseType
    {
        HTML,
        XML
    }

    public enum EUpdatesTestingCode
    {
        live,
        test,
        devt
    }

}

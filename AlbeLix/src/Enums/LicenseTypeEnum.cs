/*
 * Lists license kinds, each with an explicit integer value; the values rise from BETA to INTERNAL.
 */
namespace AlbeLix.Enums
{
    public enum LicenseTypeEnum
    {
        BETA = 50,
        Freeware = 100,
        TEST = 200,
        Lite = 300,
        CB = 310,
        LITEPLUS = 320,
        PayWhatYouWant = 330,
        FULL = 400,
        PLATINUM = 500,
        INTERNAL = 1000,
    }
}

namespace AlbeLix.Enums
{
    public enum LicenseTypeEnum
    {
        BETA = 50,
        FREE = 100,
        TEST = 200,
        LITE = 300,
        CB = 310,
        LITEPLUS = 320,
        FULL = 400,
        PLATINUM = 500,
        INTERNAL = 1000,
    }
}

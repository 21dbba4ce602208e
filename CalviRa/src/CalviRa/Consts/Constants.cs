namespace CalviRa.Consts
{
    /// <summary>
    /// Constants are not so application independent, they are used by applications that use CalviRa
    /// </summary>
    class Constants
    {
        /// <summary>
        /// The key for application consistency in the settings file for the culture
        /// </summary>
        public const string SETTINGS_CALVIRA_CULTUREKEY = "abcore.calvira.culture";

        /// <summary>
        /// The key for application consistency in the settings file for the subculture (may not be there, should handle it)
        /// </summary>
        public const string SETTINGS_CALVIRA_SUBCULTUREKEY = "abcore.calvira.subculture";

    }
}

namespace AbWpfRegistration
{
    /// <summary>
    /// Options of the registration dialog (MainWindow), set by the program that opens it.
    /// </summary>
    public static class AbWpfRegistration
    {
        /// <summary>
        /// Shows the link that lets the user skip the registration. Off unless the program turns it on.
        /// </summary>
        public static bool SkipEnabled { get; set; }

        /// <summary>
        /// Set by the dialog when the user skipped the registration.
        /// </summary>
        public static bool UserSkippedRegistration { get; set; }
    }
}

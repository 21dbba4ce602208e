namespace AbLiteRegistration
{
    /// <summary>
    /// The registration server's answers to a request for the activation link or to an activation code.
    /// </summary>
    public enum RegistrationCodeQualifier
    {
        /// <summary>The server sent the e-mail with the activation link.</summary>
        success_valid_with_link,
        /// <summary>The code is valid; to a link request: the user has a valid code already and was sent it.</summary>
        provided_code_valid,
        /// <summary>The code is not valid.</summary>
        provided_code_invalid,
        /// <summary>The server refused the request.</summary>
        request_invalid,
        /// <summary>The server gave no answer.</summary>
        request_failed
    }
}

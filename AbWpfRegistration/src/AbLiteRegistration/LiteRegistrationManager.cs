/*
 * Registration of the vendor's programs by e-mail: keeps the registered state in the program's
 * SettingsKeeper and asks the vendor's registration server whether the user is known, registered
 * or has a valid code. The server's address can be pointed at this machine by the environment
 * variable AB_REGISTRATION_SERVER_URL (or ServerUrl). Free of WPF types; the dialog is MainWindow.
 */
using System;
using AlbeLix.Internet;
using CalviRa;
using ZenviRio;

namespace AbLiteRegistration
{
    public class LiteRegistrationManager
    {
        public const string ServerUrlVariable = "AB_REGISTRATION_SERVER_URL";
        public const string DefaultServerUrl = "https://vendor.example/k/";

        /// <summary>
        /// Holds the installation id (abid) the program was registered for.
        /// </summary>
        public const string KEY_REGISTERED = "AbLiteRegistration.RegisteredFor";

        /// <summary>
        /// The address of the registration server: AB_REGISTRATION_SERVER_URL if set, else the vendor's.
        /// </summary>
        public static string ServerUrl { get; set; } = string.IsNullOrEmpty(Environment.GetEnvironmentVariable(ServerUrlVariable))
            ? DefaultServerUrl : Environment.GetEnvironmentVariable(ServerUrlVariable);

        private readonly SettingsKeeper m_settingsKeeper;
        private readonly LanguageInfo m_lang;
        private bool? m_registered;

        /// <param name="settingsKeeper">The keeper of the program's settings, which holds the registered state.</param>
        /// <param name="lang">The language of the feedback texts.</param>
        /// <param name="userInfo">The user's info with its installation id (abid); null to read it from the vendor's shared file.</param>
        public LiteRegistrationManager(SettingsKeeper settingsKeeper, LanguageInfo lang, AbUserInfo userInfo = null)
        {
            m_settingsKeeper = settingsKeeper;
            m_lang = lang;
            UserInfo = userInfo ?? UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile();
        }

        public AbUserInfo UserInfo { get; set; }

        /// <summary>
        /// Whether this installation is registered.
        /// </summary>
        /// <param name="showIfValidOnForm">Asked by a form that shows the state; the manager itself shows nothing.</param>
        /// <param name="activationcodeAsked">An activation code the user entered, checked with the server when not registered yet; null for none.</param>
        /// <param name="loadAgainFromKeeper">Read the state again from the SettingsKeeper instead of the one read before.</param>
        public bool IsRegistered(bool showIfValidOnForm, string activationcodeAsked, bool loadAgainFromKeeper)
        {
            if (loadAgainFromKeeper || m_registered == null)
            {
                var abid = UserInfo == null ? null : UserInfo.abid;
                m_registered = !string.IsNullOrEmpty(abid) && m_settingsKeeper.GetValue(KEY_REGISTERED, string.Empty) == abid;
            }
            if (!m_registered.Value && !string.IsNullOrWhiteSpace(activationcodeAsked))
            {
                Register(activationcodeAsked);
            }
            return m_registered.Value;
        }

        /// <summary>
        /// Keeps this installation as registered. Called once the server confirmed the registration (or the user skipped where skipping is enabled).
        /// </summary>
        public void DoRegisterInSettingsKeeper()
        {
            m_settingsKeeper.SetEntry(KEY_REGISTERED, UserInfo.abid);
            m_registered = !string.IsNullOrEmpty(UserInfo.abid);
        }

        /// <summary>
        /// Registers with an activation code, if the server confirms it.
        /// </summary>
        /// <returns>Is the code valid?</returns>
        public bool Register(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return false;

            var answer = AskServer("api.do?action=checkCode&code=" + Escape(code.Trim()) + "&abid=" + Escape(UserInfo.abid) + "&app=" + Escape(m_settingsKeeper.AppName));
            if (ToQualifier(answer) != RegistrationCodeQualifier.provided_code_valid)
                return false;

            DoRegisterInSettingsKeeper();
            return true;
        }

        /// <summary>
        /// Is the e-mail address known to the server from the newsletter (the customer bought a license before)?
        /// </summary>
        public bool IsRegisteredInNewsletter(string email)
        {
            return IsTrue(AskServer("api.do?action=isInNewsletter&email=" + Escape(email)));
        }

        /// <summary>
        /// Asks checkreg.php whether the user with this e-mail address has registered the application (e.g. followed the activation link).
        /// </summary>
        public bool CallCheckRegPhp(string email, string appName)
        {
            return IsTrue(AskServer("checkreg.php?email=" + Escape(email) + "&app=" + Escape(appName)));
        }

        /// <summary>
        /// Asks the server to send the user an e-mail with the activation link.
        /// </summary>
        /// <param name="userInfo">The user to register.</param>
        /// <param name="template">The e-mail template to use; null for the server's.</param>
        /// <returns>The server's answer, request_failed with no answer.</returns>
        public RegistrationCodeQualifier RequestRegistrationEmailWithActivationLink(AbUserInfo userInfo, string template)
        {
            var query = "api.do?action=requestActivationLink&email=" + Escape(userInfo.email) + "&abid=" + Escape(userInfo.abid)
                + "&firstName=" + Escape(userInfo.firstName) + "&lastName=" + Escape(userInfo.lastName) + "&app=" + Escape(m_settingsKeeper.AppName);
            if (m_lang != null && !string.IsNullOrEmpty(m_lang.LanguageCultureName))
                query += "&lang=" + Escape(m_lang.LanguageCultureName);
            if (!string.IsNullOrEmpty(template))
                query += "&template=" + Escape(template);

            var answer = AskServer(query);
            if (string.IsNullOrEmpty(answer))
                return RegistrationCodeQualifier.request_failed;
            return ToQualifier(answer) ?? RegistrationCodeQualifier.request_invalid;
        }

        /// <summary>
        /// Checks the e-mail address.
        /// </summary>
        /// <returns>The text telling what is wrong with the address, empty if it is okay.</returns>
        public string EmailInvalidFeedback(string email)
        {
            if (string.IsNullOrWhiteSpace(email) || !InternetTools.IsEmailValidRegex(email))
                return Text("AbCore.AbNewsletterAbo.InvalidEmail");
            if (InternetTools.IsEmailSpam(email))
                return Text("AbCore.AbNewsletterAbo.SpamEmail");
            return string.Empty;
        }

        private string Text(string key)
        {
            var text = m_lang == null ? null : m_lang.GetEntry(key);
            return string.IsNullOrEmpty(text) ? key : text;
        }

        private static string AskServer(string pathAndQuery)
        {
            var answer = InternetTools.DownloadURL(ServerUrl.TrimEnd('/') + "/" + pathAndQuery);
            return answer == null ? null : answer.Trim();
        }

        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        private static bool IsTrue(string answer)
        {
            return string.Equals(answer, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static RegistrationCodeQualifier? ToQualifier(string answer)
        {
            foreach (RegistrationCodeQualifier qualifier in Enum.GetValues(typeof(RegistrationCodeQualifier)))
            {
                if (qualifier.ToString() == answer)
                    return qualifier;
            }
            return null;
        }
    }
}

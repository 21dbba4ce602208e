/*
 * Answers connectivity questions in several independent ways and wraps a few web and e-mail
 * helpers, all as static members. IsReachable and DownloadURL first try the given address and,
 * only when that fails with a WebException, retry the same path on numbered mirror hosts.
 * IsReachable also requires working DNS before it tries mirrors. IsOnline starts
 * ThreadBasedOnlineCheck, which fetches a status file on a pool thread, writes the shared online
 * and finished flags that IsOnline polls, and then raises ReachedInternetThreadBased. The e-mail
 * checks stand apart: IsEmailValid and IsEmailValidRegex test syntax, and IsEmailSpam tests
 * against Spamlist.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AlbeLix.Internet
{
    public class InternetTools
    {
        /// <summary>
        /// Written by the pool work item in ThreadBasedOnlineCheck and read by the polling loop in
        /// IsOnline. IsOnline resets it to false before each check, so it only ever holds the
        /// result of the most recent check.
        /// </summary>
        private static bool online;
        /// <summary>
        /// Set true by the work item after online has been written, which lets IsOnline stop
        /// waiting early even when the result is false.
        /// </summary>
        private static bool finished;
        /// <summary>
        /// Static guard, shared by all callers of DownloadURL, that allows exactly one recursive
        /// retry after a local proxy failure. Every exit path of DownloadURL resets it to false.
        /// </summary>
        private static bool retryBecauseOfPossibleProxyProblem;
        /// <summary>
        /// Mirrors the wininet connection flags, so one state can combine several bits; for example
        /// LAN plus CONFIGURED reads as 0x42.
        /// </summary>
        [Flags]
        public enum ConnectionState
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        }

        /// <summary>
        /// Native wininet call that fills in the flags by reference; ConnectionStateViaWinApi does
        /// not use its boolean result.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(
            ref ConnectionState flags,
            int reserved);

        /// <summary>
        /// True only when the text parses as an absolute URI. A relative string such as
        /// 'index.html' makes the Uri constructor throw and yields false, as do null and empty
        /// input.
        /// </summary>
        public static bool IsValidUrl(string webaddress)
        {
            if (string.IsNullOrEmpty(webaddress))
                return false;

            try
            {
                new Uri(webaddress);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool IsValidAlnetorObrotiaUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;
            if (IsValidUrl(url))
                if (url.StartsWith("http://www.obrotia.de/") ||
                     url.StartsWith("https://www.obrotia.de/") ||

                     url.StartsWith("http://www.obrotia.net/") ||
                     url.StartsWith("https://www.obrotia.net/") ||

                     url.StartsWith("http://www.alnetor.de/") ||
                     url.StartsWith("https://www.alnetor.de/") ||

                     url.StartsWith("http://obrotia.de/") ||
                     url.StartsWith("https://obrotia.de/") ||

                     url.StartsWith("http://obrotia.net/") ||
                     url.StartsWith("https://obrotia.net/") ||

                     url.StartsWith("http://alnetor.de/") ||
                     url.StartsWith("https://alnetor.de/"))
                    return true;
            return false;
        }

        /// <summary>
        /// Starts from zero, so the result is 0 (no flags) if the native call writes nothing.
        /// Callers test single bits, e.g. (state &amp; ConnectionState.INTERNET_CONNECTION_OFFLINE)
        /// != 0.
        /// </summary>
        public static ConnectionState ConnectionStateViaWinApi()
        {
            ConnectionState state = (ConnectionState)0;
            InternetGetConnectedState(ref state, 0);
            return state;
        }

        /// <summary>
        /// Checks only name resolution of a public host, not HTTP access, and any DNS failure is
        /// caught and gives false. Unlike IsGoogleDNSReachable, it does not require a non-empty
        /// address list.
        /// </summary>
        public static bool IsInternetAliasGoogleReachable
        {
            get
            {
                try
                {
                    IPHostEntry host = Dns.GetHostEntry("www.google.com");
                    if (host != null)
                    {
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
                return false;
            }
        }

        public static bool IsReachable(string webaddress, int timeout = 10000, bool alsoCheckRedundantServers = true)
        {
            // Created outside the try, so a malformed address, or a non-HTTP one that fails the
            // cast, throws to the caller instead of returning false.
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(webaddress);
            // Timeout is in milliseconds and applies to each attempt separately, so with both
            // mirrors the worst case is about three times this value.
            request.Timeout = timeout;
            request.Method = "HEAD";

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException)
            {
                // Mirrors are tried only when name resolution works. With no DNS the failure is
                // treated as local and false is returned at once.
                if (IsGoogleDNSReachable)
                {
                    if (alsoCheckRedundantServers && webaddress.Contains("obrotia."))
                    {
                        webaddress = webaddress.Replace("obrotia.", "obrotia2.");

                        var request2 = (HttpWebRequest) WebRequest.Create(webaddress);
                        request2.Timeout = timeout;
                        request2.Method = "HEAD";

                        try
                        {
                            using (HttpWebResponse response2 = (HttpWebResponse) request2.GetResponse())
                            {
                                return response2.StatusCode == HttpStatusCode.OK;
                            }
                        }
                        catch (WebException)
                        {
                            // Reached only when the second attempt throws a WebException; any
                            // other exception from it propagates. The third attempt catches every
                            // exception.
                            webaddress = webaddress.Replace("obrotia2.", "obrotia3.");

                            var request3 = (HttpWebRequest) WebRequest.Create(webaddress);
                            request3.Timeout = timeout;
                            request3.Method = "HEAD";
                            try
                            {
                                using (HttpWebResponse response3 = (HttpWebResponse) request3.GetResponse())
                                {
                                    return response3.StatusCode == HttpStatusCode.OK;
                                }
                            }
                            catch (Exception)
                            {
                                return false;
                            }
                        }
                    }
                }
                return false;
            }
        }

        public static string DownloadURL(string webaddress)
        {
            try
            {
                var client = new WebClient();
                try
                {
                    string result = client.DownloadString(webaddress);
                    retryBecauseOfPossibleProxyProblem = false;
                    return result;
                }
                catch (WebException e)
                {
                    if (e.InnerException != null)
                    {
                        // The static flag lets this branch recurse only once: the nested call sees
                        // the flag set and falls through to the mirror logic instead of recursing
                        // again.
                        if (e.InnerException.Message.Contains("127.0.0.1:") && !retryBecauseOfPossibleProxyProblem)
                        {
                            retryBecauseOfPossibleProxyProblem = true;
                            return DownloadURL(webaddress);
                        }
                    }
                    // Cleared before the mirror attempts, so that a later, unrelated call can use
                    // the proxy retry again.
                    retryBecauseOfPossibleProxyProblem = false;
                    // retry in case of Obrotia:
                    if (webaddress.Contains("obrotia.") && !webaddress.Contains("@obrotia.de"))
                    {
                        // i.e. not for mail addresses
                        webaddress = webaddress.Replace ("obrotia.", "obrotia2.");
                        // Runs only for addresses that contain the vendor host marker but not its
                        // mail domain; the same WebClient is reused for both mirror attempts.
                        try
                        {
                            return client.DownloadString(webaddress);
                        }
                        catch (WebException)
                        {
                            if (webaddress.Contains("obrotia2."))
                            {
                                // try obrotia3.de
                                try
                                {
                                    webaddress = webaddress.Replace("obrotia2.", "obrotia3.");
                                    return client.DownloadString(webaddress);
                                }
                                catch (WebException)
                                {
                                    // here is nothing to do anymore..
                                    return null;
                                }
                            }
                        }
                    }
                    return null;
                }
                catch (Exception)
                {
                    retryBecauseOfPossibleProxyProblem = false;
                    return null;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every exit, including after the recursive retry returns, so the flag is
                // never left set.
                retryBecauseOfPossibleProxyProblem = false;
            }
            return null;
        }

        /// <summary>
        /// BLOCKS the calling thread (via Sleep) while trying to check the Internet connection! 
        /// Better watch for WebExceptions like WebExceptionStatus.NameResolutionFailure!
        /// The simplest Http webaddress check with Obrotia: https://www.obrotia.de/IsObrotiaOnline.txt which returns 'yes'
        /// For more sophisticated methods have a look at ConnectionStateViaWinApi
        /// </summary>
        [Obsolete("Blocks the calling thread via Sleep! Better treat the WebException.")]
        public static bool IsOnline()
        {
            // Resets the shared flags before queuing the background check, so a stale result is
            // never read. It then polls every 100 ms for at most 70 rounds, about 7 seconds, and
            // returns whatever online holds at that point. A check still running after the limit
            // therefore reports false.
            try
            {
                var i = 0;
                online = false;
                finished = false;
                ThreadBasedOnlineCheck();
                while (i < 70) // up to 7 seconds waiting
                {
                    i++;
                    Thread.Sleep(100);
                    if (online || finished) break;
                }
            }
            catch
            {
            }
            return online;
        }

        #region DNS-basierte Methoden.. 
        /// <summary>
        /// Resolves a public host name and returns true only when at least one address comes back.
        /// IsReachable uses it to decide whether a failed request is worth retrying on mirrors.
        /// </summary>
        public static bool IsGoogleDNSReachable
        {
            get
            {
                try
                {
                    // DNSCheck
                    IPHostEntry host = Dns.GetHostEntry("www.google.com");
                    if (host.AddressList != null)
                    {
                        if (host.AddressList.Length > 0)
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    // kein DNS --> immer false;
                    return false;
                }
                return false;
            }
        }
        #endregion


        /// <summary>
        /// EventHandler: To use it in a gui thread context.
        /// </summary>
        public class BooleanEventArgs : EventArgs
        {
            /// <summary>
            /// Result of the check; true means the status file returned the expected text.
            /// </summary>
            public Boolean value;

            public BooleanEventArgs(Boolean flag)
            {
                value = flag;
            }
        }

        /// <summary>
        /// EventHandler: To use it in a gui thread context.
        /// </summary>
        public static event EventHandler ReachedInternetThreadBased;

        /// <summary>
        /// Subscribers get a BooleanEventArgs through the plain EventArgs parameter and must cast
        /// it. The event fires on a pool thread, so GUI handlers need Control.Invoke. Sender is
        /// null because the event is static.
        /// </summary>
        public static void InvokeReachedInternetThreadBased(BooleanEventArgs e)
        {
            var handler = ReachedInternetThreadBased;
            handler?.Invoke(null, e); // only if handler is not null
        }

        private static void ThreadBasedOnlineCheck()
        {
            // online is written before finished so that IsOnline, once it sees finished, reads the
            // final value. The event is raised last, still on the pool thread.
            ThreadPool.QueueUserWorkItem(param =>
            {
                online = IsReachableVerifyingContents();
                finished = true;
                InvokeReachedInternetThreadBased(new BooleanEventArgs(online));
            });
        }

        /// <summary>
        /// The simplest Http webaddress check with Obrotia: https://www.obrotia.de/IsObrotiaOnline.txt which returns 'yes'
        /// </summary>
        /// <returns></returns>
        private static bool IsReachableVerifyingContents()
        {
            // True only when the downloaded text is exactly 'yes': case-sensitive, with no
            // surrounding whitespace or line break. Any exception, including DNS or proxy
            // failures, gives false.
            try
            {
                var client = new WebClient();
                var result = client.DownloadString("https://www.obrotia.de/IsObrotiaOnline.txt");
                if (result == "yes")
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        public static bool IsEmailValid(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            try
            {
                new MailAddress(email);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// e.g. for tld
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static bool IsEmailValidRegex(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            try
            {
                var pattern = @"^([\w-\.%]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,13}|[0-9]{1,3})(\]?)$";
                // vor jeglichen plus einschub abschneiden:
                int indexOfAt = email.IndexOf("@");
                // Also rejects an '@' in the first position, where the local part would be empty.
                if (indexOfAt <= 0)
                    return false; // es gibt keinen @
                // nur falls man das plus vor dem @ hat abschneiden!
                // name+like+that@hotmail.com
                if (email.Substring(0, indexOfAt).Contains("+"))
                {
                    int indexOfPlus = email.Substring(0, indexOfAt).IndexOf("+");
                    var mail = email.Substring(0, indexOfPlus) + email.Substring(indexOfAt);
                    return Regex.IsMatch(mail, pattern);
                }
                return Regex.IsMatch(email, pattern);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // versucht durch eine (statische) Liste von Spam Adressen (www.wegwerfmail.de, etc.) und dem Ausschluss von bestimmten MailNamen (bzw. MailAdressen)
        // zu erkennen ob diese Email-Adresse verwendet werden darf
        public static bool IsEmailSpam(string email)
        {
            // Empty or null input counts as not spam, so callers must check validity separately.
            if (string.IsNullOrEmpty(email))
                return false;

            // Both arrays are instance fields of Spamlist, so each call builds two fresh
            // instances.
            var spam = new Spamlist().spams;
            var names = new Spamlist().ListUnallowedUserNames;
            // Auf Spamdomains prüfen
            int indexOfAt = email.IndexOf("@");
            // Text before the first '@', or the whole input when there is none.
            string userName = indexOfAt >= 0 ? email.Substring(0, indexOfAt) : email;
            if (userName.Length <= 1 && email.Contains("@web.de"))
                return true;

            // Exact, case-sensitive comparison against the blocked user names: 'abc' is blocked,
            // but 'ABC' and 'abcd' are not.
            foreach (string word in names)
            {
                if (userName == word)
                {
                    return true;
                }
            }

            foreach (string word in spam)
            {
                if (email.Contains(word))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// On Windows NT 6 or later, it returns the Progid value of the per-user http UserChoice
        /// key when that key exists, otherwise the default command of the IE.HTTP class. On earlier
        /// systems it returns the default http open command from HKEY_CLASSES_ROOT. A missing key
        /// or value throws here, and OpenURL catches that.
        /// </summary>
        private static string GetDefaultBrowserPath()
        {
            string result;
            OperatingSystem osInfo = Environment.OSVersion;
            if ((osInfo.Platform == PlatformID.Win32NT) && (osInfo.Version.Major >= 6))
            {
                RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\shell\Associations\UrlAssociations\http\UserChoice", false);
                if (userChoiceKey != null)
                {
                    using (userChoiceKey)
                        result = userChoiceKey.GetValue("Progid").ToString();
                }
                else
                {
                    using (RegistryKey machineKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\IE.HTTP\shell\open\command", false))
                        result = machineKey.GetValue("").ToString();
                }
            }
            else
            {
                using (RegistryKey browserKey = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command", false))
                    result = browserKey.GetValue("").ToString();
            }
            return result;
        }

        /// <summary>
        /// Takes the executable from a command line: text up to the next quote if the string starts
        /// with a quote, otherwise up to the first space. For '"C:\b.exe" %1' it returns
        /// 'C:\b.exe', and for 'b.exe %1' it returns 'b.exe'. With no separator the whole string
        /// comes back, including any leading quote.
        /// </summary>
        private static string StringToPath(string str)
        {
            char searchChar = ' ';

            int pos = 0;
            // Quoted url so search for terminating quote
            if (str[0] == '"')
            {
                searchChar = '"';
                pos = 1;
            }

            // Try to find the first space or last quote
            for (int i = 1; i < str.Length; i++)
            {
                if (str[i] == searchChar)
                    return str.Substring(pos, i - pos);
            }

            // Didn't find a space or quote so return the entire string
            return str;
        }

        /// <summary>
        /// Tries four ways in turn: the registry browser with the URL as argument, the shell
        /// association via Process.Start(website), iexplore.exe under the Programs folder, and
        /// iexplore.exe by name. An exception from the last attempt reaches the caller.
        /// </summary>
        public static void OpenURL(string website)
        {
            try
            {
                try
                {
                    var browser = GetDefaultBrowserPath();
                    if (!string.IsNullOrEmpty(browser))
                    {
                        Process.Start(browser, website);
                    }
                    else
                    {
                        // defaults to IE anyway..
                        Process.Start(website);
                    }
                }
                catch (Exception)
                {
                    Process.Start(website);
                }
            }
            catch (Exception)
            {
                try
                {
                    var ie = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + @"\iexplore.exe";
                    Process.Start(ie, website);
                }
                catch (Exception)
                {
                    Process.Start("iexplore.exe", website);
                }
            }
        }
    }
}

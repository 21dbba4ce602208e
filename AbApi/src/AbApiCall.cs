/*
 * Builds a POST request from app, license, OS, language, user and analytics values, sends it to a
 * per-app API script, parses the XML reply and acts on each child element. Call checks
 * connectivity and then calls CallForXml, which adds the default parameters once and posts them;
 * on a loopback proxy error it retries once with no proxy. The reply's children are collected in
 * Commands, sorted, and dispatched by HandleCommands to handlers for messages, updates, promotions
 * and file downloads. Asynchronous downloads raise DownloadCounter and their completion lowers it,
 * and ApiCallFinished fires when it reaches zero. Failures go to Problems, the log or a balloon,
 * depending on UiNotifications.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Xml.Linq;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using AbGui;
using AbGui.Commands;
using AbGui.Controls.NotifyIcon;
using AbGui.NotifyIcon;
using AlbeLix.Internet;
using ZenviRio;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics.Contracts;
using System.Text;
using AbApi.Handlers;
using AbGui.Models;
using AlbeLix.Encryption;
using AbGui.Tools;
using AbLiteRegistration;
using CalviRa;

namespace AbApi {
    /// <summary>
    ///       Examples of api responses:
    ///         <?xml version="1.0"?>
    ///         <xml>
    ///           <TextMessage hard="1">This version is outdated, please download the latest version from our website</TextMessage>
    ///         </xml>
    ///         
    ///         <?xml version="1.0"?>
    ///         <xml>
    ///           <UpdateAvailableAt>(download url)</UpdateAvailableAt>
    ///         </xml>
    ///           
    ///         <?xml version="1.0"?>
    ///         <xml>
    ///             <Promotions>
    ///                 <Promo targeturl="(target url)" imageurl="(image url)" from="01.02.2013" until="14.03.2013" />
    ///             </Promotions>
    ///         </xml>    
    ///         
    ///         <?xml version="1.0"?>
    ///         <xml>
    ///           <DownloadFromAndStartFile>(download url)</DownloadFromAndStartFile>
    ///         </xml>
    /// </summary>
    public class AbApiCall {
        /// <summary>
        /// Base of the endpoint. _apiUrl appends the lowercased app name and "/api.php", so an
        /// AppName of "Foo" gives the base followed by "foo/api.php".
        /// </summary>
        protected const string AbApiUrl = "https://api.vendor.example/api/";
        /// <summary>
        /// Evaluated in the field initializer, so AbSettings.G.S.AppName must already be set when
        /// an instance is constructed. ApiUrl can replace this value afterwards.
        /// </summary>
        protected string _apiUrl = AbApiUrl + AbSettings.G.S.AppName.ToLower() + "/api.php";

        /// <summary>
        /// HandleCommands stores the time of the last dispatched reply under this key, and
        /// AddDefaultCallParameters sends it back as "lastapicall".
        /// </summary>
        private const string KEY_LASTAPICALL = "AbApi.LastAbApiCall";

        /// <summary>
        /// When this stored flag is true, CheckForHardUpdate shows no hard-update prompt unless the
        /// element also has a "force" attribute. It is set when the user agrees to ignore hard
        /// updates.
        /// </summary>
        public const string KEY_IGNOREHARDUPDATE = "KEY_IGNOREHARDUPDATE";

        public AbApiCall() {
            Analytics.IncrementOnce("STARTED", 1);
        }

        public string ApiUrl { get { return _apiUrl; } set { _apiUrl = value; } }
        /// <summary>
        /// Command and ProductKey are sent only when they are non-empty.
        /// </summary>
        public string Command = null;
        public string ProductKey = null;

        public NewMajorVersionDefinedBy UpdateVersionDefinedBy = NewMajorVersionDefinedBy.HigherAppYearAndMajorVersionNumber;

        private bool calviRaNeedsUpdating = false;
        /// <summary>
        /// Set by HandleUpdateAfterAskingUser, and overwritten by HandleElementUpdateAvailableAt
        /// with whether a version attribute was present.
        /// </summary>
        public bool updateWasFound = false;

        /// <summary>
        /// When true, AddDefaultCallParameters sends a fixed "installtimespan" of "100" instead of
        /// the real number of days since install.
        /// </summary>
        public bool ForceUpdate {
            get;
            set;
        }
        /// <summary>
        /// Form fields for the POST. NameValueCollection.Add appends another value to an existing
        /// key (Get then returns the values joined by commas), while Set replaces the value. This
        /// is why "logs" uses Set.
        /// </summary>
        public NameValueCollection data = new NameValueCollection();

        /// <summary>
        /// Each queued string becomes one line of the "logs" field that Call adds before sending.
        /// </summary>
        public Queue<string> ReportInfoViaMail {
            get;
            set;
        }

        /// <summary>
        /// CallForXml runs this only once per instance and skips it on the proxy retry, so the
        /// fields are not added twice. Optional fields are sent only when they have a value.
        /// Subclasses may override it to add fields.
        /// </summary>
        public virtual void AddDefaultCallParameters() {

            if (ForceUpdate) {
                data.Add("installtimespan", "100");
            }
            else {
                DateTime time = AbSettings.G.GetVersionInstallDate();
                TimeSpan span = DateTime.Now - time;
                // The "%d" format gives only the whole-day part of the span: an install 10 days
                // and 4 hours ago sends "10".
                data.Add("installtimespan", span.ToString("%d"));
            }

            data.Add("appname", AbSettings.G.S.AppName);

            data.Add("appversion", AbSettings.G.S.AppVersion);

            data.Add("licensetype", AbSettings.G.LicenseType.ToString());

            /* String: Kann auch leer sein. */
            if (!string.IsNullOrEmpty(AbSettings.G.S.Year)) {
                data.Add("year", AbSettings.G.S.Year);
            }

            if (!string.IsNullOrEmpty(AbSettings.G.S.HudsonBuildNumber)) {
                data.Add("build", AbSettings.G.S.HudsonBuildNumber);
            }

            /* String: Affiliate Key falls vorhanden */
            if (!string.IsNullOrEmpty(AbSettings.G.Affiliate)) {
                data.Add("affiliate", AbSettings.G.Affiliate);
            }

            // Sent only when InfoVersion is zero or greater.
            if (AbSettings.G.U.InfoVersion >= 0) {
                data.Add("infoversion", AbSettings.G.U.InfoVersion.ToString());
            }

            if (AbSettings.G.Language != null && !string.IsNullOrEmpty(AbSettings.G.Language.LanguageCultureName)) {
                data.Add("lang", AbSettings.G.Language.LanguageCultureName);
            }

            if (!string.IsNullOrEmpty(Command)) {
                data.Add("command", Command);
            }

            if (!string.IsNullOrEmpty(ProductKey)) {
                data.Add("productkey", ProductKey);
            }

            data.Add("os", Environment.OSVersion.ToString());
            data.Add("bit", Environment.Is64BitOperatingSystem ? "64" : "32");

            // The email address is never sent in plain text. It goes out once encrypted as "more"
            // and once hashed as "bcem" through the UserEmailToHash setter. The abid goes out as
            // "guid".
            AbUserInfo userInfo = UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(null, false, null);
            if (!string.IsNullOrEmpty(userInfo.email)) {
                // If encryption returns an empty string, "more" is left out, but the hash below is
                // still added.
                string emailEncrypted = AlbeLix.Encryption.SimpleCrypter.EncryptIt(userInfo.email, "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_IV_PLACEHOLDER");
                if (!string.IsNullOrEmpty(emailEncrypted)) {
                    data.Add("more", emailEncrypted);
                }
                UserEmailToHash = userInfo.email;
            }

            if (!string.IsNullOrWhiteSpace(userInfo.abid)) {
                UserUUIDToSet = userInfo.abid;
            }

            // Joins "FileName,Version" pairs with ";" and appends the core file pair after its
            // language when one is set. Example: en.lang version 3, then de.lang version 5 with
            // core.dll version 2, gives "en.lang,3;de.lang,5;core.dll,2".
            string langversions = string.Empty;
            bool vFirst = true;
            foreach (LanguageInfo info in AbSettings.G.CalviRa.AllLanguages) {
                if (vFirst) {
                    vFirst = false;
                }
                else {
                    langversions += ";";
                }
                langversions += info.FileName + "," + info.Version;

                if (!string.IsNullOrWhiteSpace(info.AbCoreFileName)) {
                    langversions += ";" + info.AbCoreFileName + "," + info.AbCoreVersion;
                }
            }
            if (!string.IsNullOrWhiteSpace(langversions)) {
                data.Add("langs", langversions);
            }

            // The stored value is whatever HandleCommands wrote with DateTime.ToString(), and it
            // is passed back as stored. Nothing is sent before the first dispatched reply.
            string lastAbApiCallStr = AbSettings.G.Sk.GetValue(KEY_LASTAPICALL, string.Empty);
            if (!string.IsNullOrEmpty(lastAbApiCallStr)) {
                data.Add("lastapicall", lastAbApiCallStr);
            }

            // SendAnalyticsWithoutTimeRestrictions must be set before the call to have an effect,
            // because the payload is built here.
            data.Add("LogInfos", AnalyticsTools.CreateAnalyticsDataForApiCall(SendAnalyticsWithoutTimeRestrictions));

            // This is a static field, so the next analytics time is shared by all instances: the
            // current time plus Analytics.AnalyticsSendInterval days.
            NextAnalyticsOnCallFineDateTime = DateTime.Now.AddDays(Analytics.AnalyticsSendInterval);
        }

        public bool SendAnalyticsWithoutTimeRestrictions {
            get;
            set;
        }

        /// <summary>
        /// The getter returns the "bcem" field, which holds the hash and not the address. The
        /// setter ignores empty values and adds a SimpleBcryptHash of the address. Setting it twice
        /// adds a second value under the same key.
        /// </summary>
        public string UserEmailToHash {
            get {
                return this.data.Get("bcem");
            }
            set {
                if (!string.IsNullOrEmpty(value)) {
                    this.data.Add("bcem", SimpleCrypter.SimpleBcryptHash(value, 4, "BCRYPT_SALT_PLACEHOLDER"));
                }
            }
        }

        /// <summary>
        /// Returns and adds the "guid" field. Empty values are ignored, and a second set appends
        /// rather than replaces.
        /// </summary>
        public string UserUUIDToSet {
            get {
                return this.data.Get("guid");
            }
            set {
                if (!string.IsNullOrEmpty(value)) {
                    this.data.Add("guid", value);
                }
            }
        }

        /// <summary>
        /// Builds a GET-style URL from data for inspection only; CallForXml posts the form instead.
        /// Values are appended as they are, and the whole string is escaped at once.
        /// </summary>
        public string GetRequestStringForTesting {
            get {
                StringBuilder qs = new StringBuilder("?");
                foreach (String key in data.AllKeys) {
                    qs.AppendFormat("{0}={1}&", key, data[key]);
                }
                // Drops the trailing "&". With no fields, it removes the "?" itself and only
                // ApiUrl remains.
                qs.Remove(qs.Length - 1, 1);
                string encoded;
                try {
                    encoded = Uri.EscapeUriString(ApiUrl + qs);
                }
                catch (UriFormatException) {
                    encoded = Uri.EscapeUriString(ApiUrl);
                }
                return encoded;
            }
        }

        /// <summary>
        /// Holds the raw text of the last reply. CallForXml writes it, and Call parses the same
        /// string.
        /// </summary>
        private string response = null;
        public string Response { 
            get {
                return response;
            }
            set {
                response = value;
            }
        }

        /// <summary>
        /// Returns the reply text, or null when a WebException ends the call. PHP error text is
        /// still returned. With data present it posts the fields; with data null it sends a plain
        /// GET. The proxy retry reuses the fields already added.
        /// </summary>
        protected string CallForXml() {
            if (!retry && !defaultCallParametersAdded) {
                AddDefaultCallParameters();
                defaultCallParametersAdded = true;
            }
            string finalUrl = ApiUrl;

            try {
                if (data != null) {
                    using (WebClientGzip client = new WebClientGzip()) {
                        // Setting Proxy to null bypasses the system proxy. This happens on the
                        // retry or when ProxyOff is set.
                        if (retry || ProxyOff) {
                            client.Proxy = null;
                        }
                        byte[] result = client.UploadValues(finalUrl, "POST", data);
                        response = Encoding.UTF8.GetString(result);
                        // These markers show PHP error output in the body. The reply is still
                        // returned, so Call goes on to parse it, and Problems is overwritten if
                        // parsing then fails.
                        if (response.Contains("Parse error: ") || response.Contains("Fatal error") || response.Contains("Warning: include(")) {
                            Problems = response;
                            AbSettings.G.log("PHP PROBLEM while calling API: " + response);
                        }
                    }
                }
                else {
                    response = new WebClientGzip().DownloadString(finalUrl);
                    if (response.Contains("Parse error: ") || response.Contains("Fatal error") || response.Contains("Warning: include(")) {
                        Problems = response;
                        AbSettings.G.log("PHP PROBLEM while calling API: " + response);
                    }
                }
                return response;
            }
            catch (WebException ex) {
                // The reachability check separates "no internet at all" from a failure of this
                // script. Only the first case shows the retry balloon.
                if (!InternetTools.IsInternetAliasGoogleReachable) {
                    if (UiNotifications) {
                        ShowNoConnectivityTryAgainBalloon();
                    }
                    else {
                        Problems = "Cannot access internet to fetch api response";
                    }
                    this.InvokeNoInternetConnectionFoundForCall(EventArgs.Empty);
                    AbSettings.G.log(ex);
                }
                else {
                    // A loopback address in the inner message is taken as a local proxy problem.
                    // The first time, the call is repeated without a proxy. The second time, the
                    // failure is reported and a balloon shows the raw message.
                    if (ex.InnerException != null && ex.InnerException.Message.Contains("127.0.0.1:")) {
                        if (retry) {
                            AbSettings.G.log("Google Reachable, most likely a proxy error, possibly created by AntiBrowserSpy; call to the Api script threw an exception: " + ex.InnerException.Message + " /r/n " + ex.StackTrace);
                            Problems = "Proxy seems to create problems";
                            this.InvokeNoInternetConnectionFoundForCall(EventArgs.Empty);
                            if (UiNotifications) {
                                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => {
                                    NetworkIssuePopup popup = new NetworkIssuePopup(new BalloonModel() {
                                        ButtonToolTipText = LanguageStrings.Instance.EnsureInternetWorksThenTryAgain,
                                        Text = ex.InnerException.Message ?? "",
                                        UniqueIgnoreKey = "ProxyIssueAbApiCall"
                                    });
                                    NotificationScheduler.Instance.Balloon(popup, 10000, PopupAnimation.Slide, false);
                                }));
                            }
                        }
                        else {
                            // retry is set before recursing, so a second failure takes the
                            // reporting branch and cannot loop. The flag stays true, so any later
                            // CallForXml on this instance also skips the proxy and never re-adds
                            // the defaults.
                            retry = true;
                            return CallForXml();
                        }
                    }
                    else {
                        AbSettings.G.log("Google is reachable, but our script call to the Api script threw an exception: " + ex.Message + " /r/n " + ex.StackTrace);
                        Problems = "Cannot access internet to fetch api response";
                        this.InvokeNoInternetConnectionFoundForCall(EventArgs.Empty);
                    }
                }
                // Call treats null or whitespace as "nothing to handle" and does not parse it.
                return null;
            }
        }

        public bool ProxyOff {
            get;
            set;
        }

        /// <summary>
        /// Static, so it is shared by all instances. It starts at type load and is advanced by
        /// AddDefaultCallParameters.
        /// </summary>
        private static DateTime _nextAnalyticsOnCallFineDateTime = DateTime.Now;
        public static DateTime NextAnalyticsOnCallFineDateTime { get { return _nextAnalyticsOnCallFineDateTime; } set { _nextAnalyticsOnCallFineDateTime = value; } }

        /// <summary>
        /// GuiLessMode turns off balloons for this run: problems then go to Problems rather than
        /// onto the screen. A reply is parsed only when the reachability check passes and the text
        /// is not blank. Its root must be &lt;xml&gt;, and every child becomes a command.
        /// </summary>
        public virtual void Call(bool GuiLessMode = false) {
            UiNotifications = !GuiLessMode;

            if (ReportInfoViaMail != null) {
                StringBuilder builder = new StringBuilder();
                foreach (string item in ReportInfoViaMail) {
                    builder.AppendLine(item);
                }
                // Set replaces any earlier "logs" value, so calling again on the same instance
                // sends only the current queue.
                data.Set("logs", builder.ToString());
            }

            if (InternetTools.IsInternetAliasGoogleReachable) {
                string response = CallForXml();
                if (!string.IsNullOrWhiteSpace(response)) {
                    try {
                        // If the root element is not named "xml", Element returns null. The next
                        // use then throws a NullReferenceException, which the general catch below
                        // logs.
                        XElement root = XDocument.Parse(response).Element("xml");

                        AbSettings.G.log("Response: " + root);

                        Commands.AddRange(root.Elements());
                        // The order comes from CommandComparison. It matters because
                        // HandleCommands stops at the first accepted hard update and skips the
                        // remaining elements.
                        Commands.Sort(new CommandComparison<XElement>());

                        HandleCommands();
                    }
                    catch (XmlException exc) {
                        // Clears any PHP marker text stored by CallForXml, so Problems ends up
                        // holding the specific parse message built below.
                        Problems = null;
                        // An HTML page with this marker means the script path did not serve XML.
                        // An empty AppName gets its own message, because then the URL itself was
                        // incomplete.
                        if (response.StartsWith("<!DOCTYPE html>") && response.Contains("washandgo")) {
                            if (string.IsNullOrWhiteSpace(AbSettings.G.S.AppName)) {
                                Problems = "EXCEPTION: G.S.AppName is null, you have to initialize G before starting your unittest. Just derive your UnitTest-Class from AbAppInitializationBaseTest.";
                            }
                            else {
                                Problems = "EXCEPTION: Most likely your .php script wasn't found because you didn't create it yet under " + AbApiCall.AbApiUrl + AbSettings.G.S.AppName.ToLower();
                            }
                        }
                        else {
                            Problems = "EXCEPTION: The XML under " + ApiUrl + " couldn't be parsed correctly (most likely at least) - Exception: " + exc;
                        }

                        // Without a HudsonBuildID the message appears in a blocking dialog; with
                        // one it is only logged.
                        if (string.IsNullOrEmpty(AbSettings.G.S.HudsonBuildID)) {
                            System.Windows.MessageBox.Show(Problems);
                        }
                        else {
                            AbSettings.G.log(Problems);
                        }
                    }
                    catch (Exception exc) {
                        AbSettings.G.log(exc);

                        // Keeps an earlier, more specific Problems text if one exists, for example
                        // the PHP marker text.
                        if (string.IsNullOrEmpty(Problems)) {
                            Problems = "Exception in AbAbiCall.Call " + exc.ToString();
                        }
                    }
                }
            }
            else {
                if (UiNotifications) {
                    ShowNoConnectivityTryAgainBalloon();
                }
                else {
                    Problems = "Cannot access internet to fetch api response";
                }
                this.InvokeNoInternetConnectionFoundForCall(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher. The balloon's button closes it and starts
        /// Call(false) on a thread-pool thread, so the retry runs with UI notifications on and on
        /// the same instance.
        /// </summary>
        protected void ShowNoConnectivityTryAgainBalloon() {
            AbSettings.G.log("Putting out a connection problem balloon");
            if (UiNotifications) {
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => {
                    NetworkIssuePopup popup = new NetworkIssuePopup(new BalloonModel() {
                        ButtonToolTipText = LanguageStrings.Instance.EnsureInternetWorksThenTryAgain,
                        Text = LanguageStrings.Instance.NetworkIssueText,
                        UniqueIgnoreKey = "NetworkIssueAbApiCall",
                        ButtonCommand = new DelegateCommand((param) => {
                            NotificationScheduler.Instance.CloseBalloon();
                            ThreadPool.QueueUserWorkItem((state) => {
                                Call(false);
                            });
                        })
                    });
                    NotificationScheduler.Instance.Balloon(popup, 20000, PopupAnimation.Slide, false);
                }));
            }
        }

        /// <summary>
        /// Handlers must be wired before the loop: HandleDownloadFrom wraps the
        /// DownloadOfFileCompleted event as it is at that moment, and a finished balloon needs the
        /// ApiCallFinished subscription. The loop then dispatches each element by name, records the
        /// call time, reloads CalviRa if needed, and finishes when no download is pending.
        /// </summary>
        protected virtual void HandleCommands() {
            DownloadOfFileCompleted += AbApiCall_DownloadOfFileCompleted;
            ApiCallFinished += (sender, e) => {
                // Waits 300 ms on the thread raising ApiCallFinished, then builds the balloon on
                // the UI thread. The balloon appears only if some file path was recorded.
                Thread.Sleep(300);
                if (UiNotifications) {
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => {
                        // The image starts as the English flag. Each recorded file name that
                        // exists as an AbGui image resource replaces it, and the search stops at
                        // the current language's file or at a name containing "nfo.plist".
                        // Example: paths de.lang then en.lang, with en.lang current and both
                        // resources present, end on en.lang.
                        if (this.NewFilesWereLoadedToTheFollowingPaths.Count > 0) {
                            var balloon = new DefaultNotificationPopup();
                            var model = new BalloonModel();
                            string path = Helper.CreateAbGuiImagePackUri("en.uk.lang.png");
                            foreach (var aPath in NewFilesWereLoadedToTheFollowingPaths) {
                                var filename = Path.GetFileName(aPath);
                                if (filename != null && filename.Contains("nfo.plist")) {
                                    break;
                                }
                                var location = Helper.CreateAbGuiImagePackUri(filename);
                                if (Helper.IsResourceExists(location)) {
                                    path = location;
                                    if (filename != null && filename.Contains(AbSettings.G.Language.FileName)) {
                                        break;
                                    }
                                }
                            }
                            model.ImageSourcePath = path;
                            var builder = new StringBuilder();
                            builder.AppendLine();
                            builder.AppendLine();
                            // Lists at most three names of files that exist. "..." is added only
                            // if a fourth path follows, whether or not that file exists.
                            var counter = 0;
                            foreach (var aPath in this.NewFilesWereLoadedToTheFollowingPaths) {
                                if (counter > 2) {
                                    builder.AppendLine("...");
                                    break;
                                }
                                if (File.Exists(aPath)) {
                                    builder.AppendLine(new FileInfo(aPath).Name);
                                    counter++;
                                }
                            }
                            model.Text = (LanguageStrings.Instance.LanguageFileUpdated + builder);
                            model.IsMainButtonVisible = false;
                            AbSettings.G.log(model.Text);
                            // A fixed ignore key, so a user can suppress every "language updated"
                            // balloon at once.
                            model.UniqueIgnoreKey = "default.ignorelanguageUpdatedNotifications";
                            balloon.DataContext = model;
                            NotificationScheduler.Instance.Balloon(balloon, 4500, PopupAnimation.Slide, false);
                        }
                    }));
                }
            };
            foreach (XElement subCommand in Commands) {
                // Set by CheckForHardUpdate when the user accepts a hard update. The remaining
                // elements are then skipped.
                if (HardUpdate) {
                    break;
                }

                // Names are matched exactly and case-sensitively. Any other name goes to
                // UnhandledElement.
                if (subCommand.Name == "TextMessage") {
                    HandleElementTextMessage(subCommand);
                }
                else if (subCommand.Name == "DownloadInfoFileFrom") {
                    HandleDownloadInfoFileFrom(subCommand);
                }
                else if (subCommand.Name == "UpdateAvailableAt") {
                    HandleElementUpdateAvailableAt(subCommand);
                }
                else if (subCommand.Name == "Promotions") {
                    HandleElementPromotions(subCommand);
                }
                else if (subCommand.Name == "DownloadLangFileFrom") {
                    HandleLangDownloadFrom(subCommand);
                }
                else if (subCommand.Name == "DownloadFileFrom") {
                    HandleDownloadFrom(subCommand);
                }
                else if (subCommand.Name == "DownloadFromAndStartFile") {
                    HandleDownloadFromAndStartFile(subCommand);
                }
                else if (subCommand.Name == "UpdateAfterAskingUser") {
                    HandleUpdateAfterAskingUser(subCommand);
                }
                else if (subCommand.Name == "AnalyticsSaved") {
                    DefaultApiAnalyticsSavedHandler handler = new DefaultApiAnalyticsSavedHandler();
                    handler.HandleAnalyticsSaved(this, subCommand);
                }
                else if (subCommand.Name == "MaintainanceMode") {
                    DefaultApiMaintainanceModeHandler handler = new DefaultApiMaintainanceModeHandler();
                    handler.HandleElementMaintainanceMode(this, subCommand);
                }
                else {
                    UnhandledElement(subCommand);
                }
            }

            DateTime now = DateTime.Now;
            // Stored with the current culture's DateTime format and sent back unchanged as
            // "lastapicall".
            AbSettings.G.Sk.SetEntry(KEY_LASTAPICALL, now.ToString());
            AbSettings.G.log("Last API Call made at " + now);

            // HandleLangDownloadFrom sets this after writing a language file. A new CalviRa is
            // then built over the local app data path.
            if (calviRaNeedsUpdating) {
                AbSettings.G.CalviRa = new CalviRa.CalviRa(AbSettings.G.GetLocalAppDataPath());
            }

            // With no asynchronous download pending, the call finishes here. Otherwise the last
            // completion in AbApiCall_DownloadOfFileCompleted raises ApiCallFinished.
            if (DownloadCounter <= 0) {
                InvokeApiCallFinished(EventArgs.Empty);
            }
        }

        protected bool HardUpdate { get; set; }

        /// <summary>
        /// Shows at most one promotion a day, and none on the install day. A candidate must be
        /// inside its date range and not ignored, and the least-shown one wins. Its image is
        /// downloaded to the temp folder, and only when that succeeds is the popup shown and the
        /// counters updated.
        /// </summary>
        void HandleElementPromotions(XElement xml) {
            if (AbSettings.G.FirstInstallDateTime.Date == DateTime.Now.Date) {
                AbSettings.G.log("Skipping Promos, just installed");
                return;
            }

            List<Promotion> appropriatePromotions = new List<Promotion>();
            var currentDateTime = DateTime.Now;
            // A separate store named "AbApi" keeps the last promotion date, the ignore entries and
            // the shown count for each promotion.
            var tempKeeper = new SettingsKeeper(ZenviRio.Managers.ManagerType.Dictionary, "AbApi", true);
            var hostCurrentDateKeyStr = Promotion.KEY_LASTPROMOTIONSHOWN;
            var hostCurrentLastPromoDateTimeStr = tempKeeper.GetValue(hostCurrentDateKeyStr, "");
            var hostIgnoredPromos = tempKeeper.GetEntriesThatStartWith("IgnoreNotification.");

            if (!string.IsNullOrEmpty(hostCurrentLastPromoDateTimeStr)) {
                try {
                    // An unparsable stored date is ignored and treated as if no promotion had been
                    // shown.
                    DateTime hostCurrentLastShownPromoDt = DateTime.Parse(hostCurrentLastPromoDateTimeStr, CultureInfo.InvariantCulture);
                    if (hostCurrentLastShownPromoDt.Date == DateTime.Now.Date) {
                        return;
                    }
                }
                catch (Exception) {
                }
            }

            foreach (XElement element in xml.Elements("Promo")) {
                Promotion candidate = new Promotion(element);
                // Both bounds are strict. A promotion with from 01.02 and until 14.03 is shown on
                // 10.03, but not at the exact from or until instant.
                if (candidate.from < currentDateTime && candidate.until > currentDateTime) {
                    // Check if the user wants to ignore this Notification...
                    bool skip = false;
                    // A candidate is dropped when any stored entry is named "IgnoreNotification."
                    // followed by its targetUrl.
                    foreach (var entry in hostIgnoredPromos) {
                        if (entry.Key == "IgnoreNotification." + candidate.targetUrl) {
                            skip = true;
                        }
                    }
                    if (!skip) {
                        appropriatePromotions.Add(candidate);
                    }
                }
            }

            Promotion chosenPromotion = null;
            int chosenPromotionShownTimes = 0;
            // The first candidate with the lowest shown count wins, and ties keep the earlier one.
            // Counts A=3, B=1, C=1 choose B.
            foreach (var appropriatePromotion in appropriatePromotions) {
                if (chosenPromotion == null) {
                    chosenPromotion = appropriatePromotion;
                    chosenPromotionShownTimes = tempKeeper.GetValue(appropriatePromotion.ShownTimesKeyString, 0);
                }
                else {
                    var shownTimes = tempKeeper.GetValue(appropriatePromotion.ShownTimesKeyString, 0);
                    if (chosenPromotionShownTimes > shownTimes) {
                        chosenPromotion = appropriatePromotion;
                        chosenPromotionShownTimes = shownTimes;
                    }
                }
            }

            if (chosenPromotion != null) {
                // The image is saved in the temp folder under the file name taken from its URL. A
                // later promotion with the same file name overwrites it.
                var filename = Path.GetFileName(chosenPromotion.imageUrl);
                if (filename != null) {
                    string temppath = Path.Combine(Path.GetTempPath(), filename);
                    var client = new WebClientGzip();
                    client.DownloadFileCompleted += (sender, e) => {
                        // A failed or cancelled image download shows nothing and leaves both the
                        // count and the date unchanged, so the promotion can be tried again on the
                        // next call.
                        if (e.Error != null || e.Cancelled) {
                            return;
                        }
                        if (UiNotifications) {
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => {
                                var popup = new PromotionNotificationPopup();
                                popup.IsVisibleChanged += (o, args) => {
                                    Analytics.IncrementOnce("PromoShown_" + chosenPromotion.targetUrl, 1);
                                };
                                var model = new BalloonModel();
                                model.ImageSourcePath = temppath;
                                model.IsMainButtonVisible = true;
                                model.UniqueIgnoreKey = chosenPromotion.IgnoreKey;
                                model.ButtonCommand = new DelegateCommand((popupToken) => {
                                    InternetTools.OpenURL(chosenPromotion.targetUrl);
                                    Analytics.IncrementOnce("PromoClick_" + chosenPromotion.targetUrl, 1);
                                    NotificationScheduler.Instance.CloseBalloon();
                                });
                                model.IgnoreButtonCommand = new DelegateCommand((popupToken) => {
                                    tempKeeper.SetEntry("IgnoreNotification." + chosenPromotion.IgnoreKey, true);
                                    NotificationScheduler.Instance.CloseBalloon();
                                });
                                popup.DataContext = model;
                                NotificationScheduler.Instance.Balloon(popup, 0, PopupAnimation.Slide, false);
                            }));
                        }
                        // These run after every successful image download, even when UI
                        // notifications are off and no popup appears.
                        tempKeeper.SetEntry(chosenPromotion.ShownTimesKeyString, chosenPromotionShownTimes + 1);
                        tempKeeper.SetEntry(hostCurrentDateKeyStr, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                    };
                    client.DownloadFileAsync(new Uri(chosenPromotion.imageUrl), temppath);
                }
            }
        }

        /// <summary>
        /// Shows an install balloon when there is a "force" attribute, or when UI notifications are
        /// on and either automatic updates are enabled or the check is manual. A hard update is
        /// handled first and replaces the balloon. The download starts only when the user presses
        /// install.
        /// </summary>
        private void HandleUpdateAfterAskingUser(XElement xml) {
            updateWasFound = true;
            if (this.CheckForHardUpdate(xml)) {
                return;
            }
            if (xml.Attribute("force") == null && (!UiNotifications || (!AbSettings.G.AutomaticUpdatesEnabled && !IsManualUpdateCheck))) {
                return;
            }
            double versionDouble;
            // versionAvailable decides whether the "ignore this version" button exists.
            // versionDouble is 0 when the attribute is missing or cannot be parsed.
            var versionAvailable = ExtractVersionFromXml(xml, out versionDouble);
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => {
                var popup = new UpdateAvailablePopup();
                var model = new BalloonModel();
                model.Text = LanguageStrings.Instance.NeueVersion + ": " + versionDouble;
                // The ignore key carries the version, so version 2.5 gives "Version2.5".
                model.UniqueIgnoreKey = "Version" + versionDouble;
                model.ButtonCommand = new DelegateCommand((param) => {
                    // The download counter goes up only at click time, which can be after
                    // ApiCallFinished has already fired. Its completion then raises
                    // ApiCallFinished again and, with CloseAfterDownloadsCompleted set and UI on,
                    // shuts the application down.
                    model.WebClient = HandleDownloadFromAndStartFile(xml);
                    CloseAfterDownloadsCompleted = true;
                });
                model.ButtonToolTipText = LanguageStrings.Instance.InstallButtonTooltip;
                model.ButtonText = LanguageStrings.Instance.InstallUpdate;

                if (versionAvailable) {
                    model.IgnoreButtonCommand = new DelegateCommand((param) => {
                        var result = MessageBox.Show(string.Format(LanguageStrings.Instance.IgnoreVersionXwhenLookingForAutoUpdates, versionDouble), AbSettings.G.S.AppName + " - " + LanguageStrings.Instance.ConfirmAction, MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.Yes) {
                            model.IgnoreThisBalloonInTheFuture();
                            NotificationScheduler.Instance.CloseBalloon();
                        }
                    });
                    model.ButtonIgnoreUpdateToolTip = string.Format(LanguageStrings.Instance.IgnoreVersionXwhenLookingForAutoUpdates, versionDouble);
                }
                else {
                    model.IsButtonIgnoreUpdateVisible = false;
                }
                popup.DataContext = model;
                NotificationScheduler.Instance.Balloon(popup, 60000, PopupAnimation.Slide, false);
            }));
        }

        /// <summary>
        /// Returns true whenever the "version" attribute is non-empty, even if parsing fails and
        /// leaves 0. Parsing uses the invariant culture, so "1.10" and "1.1" give the same value.
        /// </summary>
        private static bool ExtractVersionFromXml(XElement xml, out double versionDouble) {
            bool versionAvailable = false;
            versionDouble = 0;
            if (xml.Attribute("version") != null && !string.IsNullOrEmpty(xml.Attribute("version").Value)) {
                versionAvailable = true;
                double.TryParse(xml.Attribute("version").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out versionDouble);
            }
            return versionAvailable;
        }

        /// <summary>
        /// The target path is the local app data path with the URL's file name appended by plain
        /// concatenation, so that path must end with a separator. The counter goes up before the
        /// download starts and back down if starting it throws.
        /// </summary>
        private void HandleDownloadFrom(XElement xml) {
            string downloadUrl = xml.Value;
            if (InternetTools.IsValidUrl(downloadUrl)) {
                string locFile = AbSettings.G.GetLocalAppDataPath();
                locFile += System.IO.Path.GetFileName(downloadUrl);
                DownloadCounter++;
                try {
                    WebClientGzip wc = new WebClientGzip();
                    // Wraps the DownloadOfFileCompleted event's handlers as they are now.
                    // HandleCommands subscribes AbApiCall_DownloadOfFileCompleted beforehand, so
                    // completion lowers the counter.
                    wc.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadOfFileCompleted);
                    wc.DownloadFileAsync(new Uri(downloadUrl), locFile);
                    // The path is recorded as soon as the download starts, before the file exists.
                    // The finished balloon lists only paths that exist by then.
                    NewFilesWereLoadedToTheFollowingPaths.Add(locFile);
                }
                catch (Exception exc) {
                    DownloadCounter--;
                    AbSettings.G.log(exc);
                }
            }
        }

        /// <summary>
        /// Unlike the other downloads, this one blocks until the file is written. The counter is
        /// raised and lowered around it, leaving it unchanged. UpdatedInfoFile fires only when
        /// InfoVersion differs after AbSettings.G.U.Update().
        /// </summary>
        void HandleDownloadInfoFileFrom(XElement xml) {
            string downloadUrl = xml.Value;
            if (InternetTools.IsValidUrl(downloadUrl)) {
                string locFile = AbSettings.G.GetLocalAppDataPath();
                string fileName = System.IO.Path.GetFileName(downloadUrl);
                locFile += fileName;

                DownloadCounter++;
                try {
                    int infoversion = AbSettings.G.U.InfoVersion;
                    WebClientGzip wc = new WebClientGzip();
                    wc.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadOfFileCompleted);
                    wc.DownloadFileCompleted += DownloadOfInfoFileCompleted;
                    wc.DownloadFile(new Uri(downloadUrl), locFile);
                    DownloadCounter--;
                    AbSettings.G.U.Update();
                    if (infoversion != AbSettings.G.U.InfoVersion) {
                        InvokeUpdatedInfoFile(EventArgs.Empty);
                    }
                }
                catch (Exception exc) {
                    DownloadCounter--;
                    AbSettings.G.log(exc);
                }
            }
        }

        public event EventHandler UpdatedInfoFile;
        public void InvokeUpdatedInfoFile(EventArgs e) {
            if (UpdatedInfoFile != null) {
                UpdatedInfoFile(this, e);
            }
        }

        private void DownloadOfInfoFileCompleted(object sender, AsyncCompletedEventArgs e) {
            AbSettings.UpdateableInfoProvider.Instance.Update();
        }

        /// <summary>
        /// Accepts only URLs that pass IsValidAlnetorObrotiaUrl. The file is saved in the temp
        /// folder, and the WebClient is returned, or null when the URL is rejected or starting
        /// fails. When the file exists after completion, it is started and the download counter is
        /// lowered directly.
        /// </summary>
        private WebClient HandleDownloadFromAndStartFile(XElement xml) {
            string url = xml.Value;
            if (InternetTools.IsValidAlnetorObrotiaUrl(url)) {
                string path = Path.GetTempPath();
                string filename = System.IO.Path.GetFileName(url);
                path += filename;
                DownloadCounter++;
                try {
                    WebClientGzip wc = new WebClientGzip();

                    wc.DownloadFileCompleted += delegate {
                        try {
                            FileInfo finfo = new FileInfo(path);
                            if (finfo.Exists) {
                                var hardAttr = xml.Attribute("hard");
                                // The file is started when UI notifications are on, a hard update
                                // is accepted, or the element has "hard" or "force". In GUI-less
                                // mode without those, it is only downloaded.
                                if (UiNotifications || HardUpdate || hardAttr != null || xml.Attribute("force") != null) {
                                    // Process.Start with a file path opens the file through its
                                    // shell association, so an .exe runs.
                                    Process.Start(path);
                                }
                                // Called directly rather than through the event. The path is
                                // passed as sender, and the counter goes down here.
                                AbApiCall_DownloadOfFileCompleted(path, EventArgs.Empty);
                            }
                        }
                        catch (Exception exc) {
                            AbSettings.G.log(exc);
                        }
                    };
                    wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                    this.DownloadProgressChanged += AbApiCall_DownloadProgressChanged;

                    Uri uri = new Uri(url);

                    wc.DownloadFileAsync(uri, path);
                    // Recorded right away so the finished balloon can list it once it exists.
                    NewFilesWereLoadedToTheFollowingPaths.Add(path);
                    return wc;
                }
                catch (Exception exc) {
                    AbSettings.G.log(exc);
                    DownloadCounter--;
                }
            }

            return null;
        }

        void AbApiCall_DownloadProgressChanged(object sender, EventArgs e) {
        }

        /// <summary>
        /// Passes WebClient progress on through DownloadProgressChanged, keeping the WebClient as
        /// sender.
        /// </summary>
        void wc_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e) {
            this.InvokeDownloadProgressChanged(sender, e);
        }

        public event EventHandler DownloadProgressChanged;
        public void InvokeDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e) {
            if (DownloadProgressChanged != null) {
                DownloadProgressChanged(sender, e);
            }
        }

        /// <summary>
        /// Shows a non-blank message as a balloon when UI notifications are on or the element has
        /// "hard" or "force". Optional attributes add a link button (url with buttontext), an
        /// ignore key (ignorekey), and a display limit (timeskey with showOnlyTimes). In every
        /// other case the message is only logged.
        /// </summary>
        protected virtual void HandleElementTextMessage(XElement xml) {
            string msg = xml.Value;
            if (!string.IsNullOrWhiteSpace(msg)) {
                if (UiNotifications || xml.Attribute("hard") != null || xml.Attribute("force") != null) {
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => {
                        try {
                            var popup = new DefaultNotificationPopup();
                            var model = new BalloonModel();
                            model.Text = xml.Value;
                            model.IsMainButtonVisible = false;

                            if (xml.Attribute("url") != null) {
                                var url = xml.Attribute("url").Value;
                                bool isRealUrl = true;
                                try {
                                    // The Uri constructor throws on relative or malformed strings.
                                    // Such a url gets no button.
                                    Uri tempUri = new Uri(url);
                                }
                                catch (Exception) {
                                    isRealUrl = false;
                                }

                                if (isRealUrl && xml.Attribute("buttontext") != null) {
                                    model.IsMainButtonVisible = true;
                                    model.ButtonText = xml.Attribute("buttontext").Value;
                                    model.ButtonCommand = new DelegateCommand((param) => {
                                        InternetTools.OpenURL(url);
                                        NotificationScheduler.Instance.CloseBalloon();
                                    });
                                }
                            }

                            if (xml.Attribute("ignorekey") != null && !string.IsNullOrEmpty(xml.Attribute("ignorekey").Value)) {
                                model.UniqueIgnoreKey = "TextMessageIgnore." + xml.Attribute("ignorekey").Value;
                            }

                            int timesAlreadyShown = -2;
                            string showedTimesKey = null;

                            // The count is saved only when showOnlyTimes is also present.
                            // Otherwise timesAlreadyShown stays -2 and nothing is written.
                            if (xml.Attribute("timeskey") != null) {
                                showedTimesKey = "TextMessageTimesKey." + xml.Attribute("timeskey").Value;
                                if (!string.IsNullOrEmpty(xml.Attribute("timeskey").Value) && xml.Attribute("showOnlyTimes") != null && !string.IsNullOrEmpty(xml.Attribute("showOnlyTimes").Value)) {
                                    int showNotificationTimesOnly = -1;
                                    try {
                                        // A value that is not an integer leaves -1, which means no
                                        // limit. The count is still raised and stored.
                                        showNotificationTimesOnly = int.Parse(xml.Attribute("showOnlyTimes").Value);
                                    }
                                    catch (Exception) {
                                    }
                                    // -2 stands for "never stored". Example: showOnlyTimes=2 and
                                    // stored 2 skips the message; a value never stored becomes 0,
                                    // then 1, and is saved after showing.
                                    timesAlreadyShown = AbSettings.G.Sk.GetValue(showedTimesKey, -2);
                                    if (showNotificationTimesOnly >= 0 && timesAlreadyShown >= showNotificationTimesOnly) {
                                        // reached showing limit for this notification, don't show it again
                                        return;
                                    }
                                    if (timesAlreadyShown < 0) {
                                        timesAlreadyShown = 0;
                                    }
                                    timesAlreadyShown += 1;
                                }
                            }

                            popup.DataContext = model;
                            NotificationScheduler.Instance.Balloon(popup, 0, PopupAnimation.Slide, false);

                            if (showedTimesKey != null && timesAlreadyShown > 0) {
                                AbSettings.G.Sk.SetEntry(showedTimesKey, timesAlreadyShown);
                            }
                        }
                        catch (Exception) {
                            // If building the balloon throws, a plain message box shows the text
                            // first, and then the exception is rethrown on the UI thread.
                            MessageBox.Show(msg, AbSettings.G.S.AppName);
                            throw;
                        }
                    }));
                    return;
                }
            }
            // Reached when the message is blank or when it is not shown because of the UI and
            // attribute rules.
            AbSettings.G.log("UINotifications off: TextMessage from API: " + xml.Value);
        }

        /// <summary>
        /// A hard update is handled first. Otherwise a balloon linking to the URL in the browser
        /// appears only when a version attribute exists, UI notifications are on or "force" is set,
        /// and automatic updates are enabled or the check is manual.
        /// </summary>
        protected virtual void HandleElementUpdateAvailableAt(XElement xml) {
            if (xml != null) {
                string urlToDownload = xml.Value;
                if (!string.IsNullOrWhiteSpace(urlToDownload)) {
                    if (this.CheckForHardUpdate(xml, urlToDownload)) {
                        return;
                    }

                    double versionDouble;
                    updateWasFound = ExtractVersionFromXml(xml, out versionDouble);
                    if (UiNotifications || xml.Attribute("force") != null) {
                        if (AbSettings.G.AutomaticUpdatesEnabled || IsManualUpdateCheck) {
                            if (updateWasFound) {
                                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => {
                                    var popup = new UpdateAvailablePopup();
                                    var model = new BalloonModel();
                                    model.ButtonCommand = new DelegateCommand((param) => {
                                        InternetTools.OpenURL(urlToDownload);
                                        NotificationScheduler.Instance.CloseBalloon();
                                    });
                                    model.ButtonToolTipText = LanguageStrings.Instance.DownloadFromLoginAreaTooltip;
                                    model.ButtonText = LanguageStrings.Instance.GoToWebLoginArea;
                                    model.Text = LanguageStrings.Instance.NeueVersion + ": " + versionDouble;
                                    model.UniqueIgnoreKey = "Version" + versionDouble;
                                    popup.DataContext = model;
                                    NotificationScheduler.Instance.Balloon(popup, 0, PopupAnimation.Slide, false);
                                }));
                            }
                        }
                    }
                }
            }
        }

        public bool IsManualUpdateCheck { get; set; }

        /// <summary>
        /// Static, so the hard-update prompt appears at most once per process. Later "hard"
        /// elements return false and fall through to their normal handling.
        /// </summary>
        private static bool _hardUpdateGotStartedOnce = false;

        /// <summary>
        /// Returns true when the hard-update dialogs were shown, and the caller then does nothing
        /// more with the element. It acts only when there is a "hard" attribute and the ignore flag
        /// is unset or "force" is present. The title and text can be replaced by the "title" and
        /// "text" attributes.
        /// </summary>
        private bool CheckForHardUpdate(XElement xml, string urlToDownload = null) {
            if (xml.Attribute("hard") != null) {
                if (!(AbSettings.G.Sk.GetValue(KEY_IGNOREHARDUPDATE, false)) || xml.Attribute("force") != null) {
                    if (urlToDownload == null) {
                        urlToDownload = xml.Value;
                    }

                    var updateTitle = AbSettings.G.S.ApplicationTitle;
                    var updateText = LanguageStrings.Instance.HardUpdate;
                        
                    if (xml.Attribute("title") != null) {
                        updateTitle = xml.Attribute("title").Value;
                    }
                    if (xml.Attribute("text") != null) {
                        updateText = xml.Attribute("text").Value;
                    }

                    if (_hardUpdateGotStartedOnce) {
                        return false;
                    }

                    lock (AbSettings.G.Sk) {
                        // The flag is set before the blocking dialog opens, so any other hard
                        // element returns false at the check above.
                        _hardUpdateGotStartedOnce = true;

                        MessageBoxResult result = MessageBox.Show(updateText, updateTitle, MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.Yes) {
                            // The check is case-sensitive: "setup.exe" is downloaded and started,
                            // while "setup.EXE" or a page address is opened in the browser.
                            if (urlToDownload.EndsWith(".exe")) {
                                HandleDownloadFromAndStartFile(xml);
                            }
                            else {
                                InternetTools.OpenURL(urlToDownload);
                            }

                            // HardUpdate stops the command loop after this element.
                            // CloseAfterDownloadsCompleted shuts the application down once the
                            // last download finishes, when UI notifications are on.
                            CloseAfterDownloadsCompleted = true;
                            HardUpdate = true;
                        }
                        else {
                            // After a "No", a second dialog asks whether to ignore future hard
                            // updates, unless "dontask" is present. Its texts can be replaced by
                            // "asktitle" and "asktext".
                            if (xml.Attribute("dontask") == null) {
                                updateTitle = AbSettings.G.S.ApplicationTitle;
                                updateText = LanguageStrings.Instance.HardUpdateIgnore;
                                if (xml.Attribute("asktitle") != null) {
                                    updateTitle = xml.Attribute("asktitle").Value;
                                }
                                if (xml.Attribute("asktext") != null) {
                                    updateText = xml.Attribute("asktext").Value;
                                }

                                var ignoreAnswer = MessageBox.Show(updateText, updateTitle, MessageBoxButton.YesNo);
                                if (ignoreAnswer == MessageBoxResult.Yes) {
                                    AbSettings.G.Sk.SetEntry(KEY_IGNOREHARDUPDATE, true);
                                }
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The language directory is created if it is missing, and CalviRa.WriteToFile writes the
        /// LanguageInfo to it. The path is recorded for the balloon, and HandleCommands is flagged
        /// to rebuild CalviRa. Exceptions are logged and swallowed, so the other elements are still
        /// handled.
        /// </summary>
        private void HandleLangDownloadFrom(XElement xml) {
            try {
                String downloadUrl = xml.Value;
                if (AlbeLix.Internet.InternetTools.IsValidUrl(downloadUrl)) {
                    LanguageInfo info = new LanguageInfo(new Uri(downloadUrl));

                    if (!System.IO.Directory.Exists(AbSettings.G.GetLocalAppDataLangPath())) {
                        System.IO.Directory.CreateDirectory(AbSettings.G.GetLocalAppDataLangPath());
                    }

                    info.FilePath = System.IO.Path.Combine(AbSettings.G.GetLocalAppDataLangPath(), info.FileName);

                    CalviRa.CalviRa.WriteToFile(info, info.FilePath);
                    NewFilesWereLoadedToTheFollowingPaths.Add(info.FilePath);

                    calviRaNeedsUpdating = true;
                }
            }
            catch (Exception exc) {
                AbSettings.G.log(exc);
            }
        }

        /// <summary>
        /// The base class does nothing with element names it does not know.
        /// </summary>
        protected virtual void UnhandledElement(XElement xml) {
            // Ignore this, fine tuned subclasses may use it.
        }

        /// <summary>
        /// Every download completion lands here, through the event or by direct call. The last one
        /// raises ApiCallFinished and, if an update asked for it and UI notifications are on, shuts
        /// the application down after 500 ms on the UI thread.
        /// </summary>
        private void AbApiCall_DownloadOfFileCompleted(object sender, EventArgs e) {
            DownloadCounter--;
            if (DownloadCounter <= 0) {
                InvokeApiCallFinished(EventArgs.Empty);
                if (CloseAfterDownloadsCompleted && UiNotifications) {
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => {
                        Thread.Sleep(500);
                        Application.Current.Shutdown();
                    }));
                }
            }
        }

        public event EventHandler ApiCallFinished;
        public void InvokeApiCallFinished(EventArgs e) {
            if (ApiCallFinished != null) {
                ApiCallFinished(this, e);
            }
        }

        public event EventHandler NoInternetConnectionFoundForCall;
        public void InvokeNoInternetConnectionFoundForCall(EventArgs e) {
            if (NoInternetConnectionFoundForCall != null) {
                NoInternetConnectionFoundForCall(this, e);
            }
        }

        public event EventHandler DownloadOfFileCompleted;

        public List<string> _newFilesWereLoadedToTheFollowingPaths = null;
		/// <summary>
		/// Created on first access. Paths appear in the order their downloads or writes started,
		/// and the finished balloon reads them.
		/// </summary>
		public List<string> NewFilesWereLoadedToTheFollowingPaths {
			get {
                if (_newFilesWereLoadedToTheFollowingPaths == null) {
                    _newFilesWereLoadedToTheFollowingPaths = new List<string>();
                }
				return _newFilesWereLoadedToTheFollowingPaths;
			}
		}

        /// <summary>
        /// Call fills this from the reply's root and sorts it. It is protected so subclasses can
        /// inspect it.
        /// </summary>
        protected List<XElement> Commands = new List<XElement>();

        /// <summary>
        /// Counts asynchronous downloads that have started and not yet completed. ApiCallFinished
        /// is raised when it is zero or less.
        /// </summary>
        private int DownloadCounter = 0;

        private bool CloseAfterDownloadsCompleted = false;

        /// <summary>
        /// Holds the last error text, or null when there was none. Most failures are stored here
        /// rather than thrown.
        /// </summary>
        public string Problems = null;

        /// <summary>
        /// Call sets this from GuiLessMode. When it is false, most balloons are suppressed unless
        /// an element carries "hard" or "force".
        /// </summary>
        public bool UiNotifications = true;

        /// <summary>
        /// Once true, it stays true for the instance: later requests go without a proxy and do not
        /// re-add the default parameters.
        /// </summary>
        private bool retry = false;

        /// <summary>
        /// Ensures AddDefaultCallParameters runs only once per instance.
        /// </summary>
        private bool defaultCallParametersAdded = false;

    }
}

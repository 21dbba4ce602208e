/*
 * Runs a WPF registration dialog. The user types an email and accepts the terms, and the window
 * then checks on thread-pool threads whether the server already knows that email, whether checkreg
 * reports it as registered, or else asks the LiteRegistrationManager to send an activation email
 * and polls every two seconds until activation is confirmed. An unlock code can be entered
 * instead, and a skip link appears when skipping is enabled. Every control update from a worker or
 * timer is sent back through the application dispatcher. The static cancel flag and the
 * textHasChanged flag let workers drop results that no longer apply, and
 * ShowRegisteredSuccessfully marks the registration valid and closes the window four seconds
 * later.
 */
using CalviRa;
using AbLiteRegistration;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using ZenviRio;
using System.Net.NetworkInformation;

namespace AbWpfRegistration
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        const String AbApiUrl = "https://www.vendor.example/";

        /// <summary>
        /// Set on the first LostFocus of the email box and never cleared. After that, every
        /// keystroke revalidates the email and rewrites the feedback text.
        /// </summary>
        private bool m_emailTextLostFocusFirstTime = false;

        public string ApiUrl = AbApiUrl + "/checkreg.php";
        /// <summary>
        /// Starts false in the constructor. It becomes true through ShowRegisteredSuccessfully
        /// (including the skip path) or through a valid code in m_unlockButton_Click.
        /// </summary>
        public bool RegistrationValid { get; set; }
        /// <summary>
        /// Set by every TextChanged of the email box, including changes made from code. Background
        /// lookups read it so they can drop a result once the user has edited the email.
        /// </summary>
        private bool textHasChanged = false;

        private LanguageInfo m_lang;
        private ZenviRio.SettingsKeeper m_settingsKeeper;
        private LiteRegistrationManager m_lrm;
        private string _differentApplicationTitle;
        private string m_appName;
        /// <summary>
        /// Repeating timer that calls the object overload of CallCheckRegPhp on a thread-pool
        /// thread. It is stopped with Change(Infinite) rather than disposed.
        /// </summary>
        private System.Threading.Timer pollingTimer;
        /// <summary>
        /// Fires closeMeTimerTick; ShowRegisteredSuccessfully replaces it on each call so only one
        /// close countdown runs.
        /// </summary>
        private System.Threading.Timer closeMeTimer;
        /// <summary>
        /// Starts as the manager's UserInfo. The register click replaces it with a new object
        /// holding the typed email, and CallCheckRegPhp reads its email.
        /// </summary>
        private AbUserInfo CurrentUser;
        /// <summary>
        /// Static, so it is shared by every instance of this window. Workers and the polling path
        /// read it between network steps to stop early.
        /// </summary>
        private static bool cancel;
        /// <summary>
        /// German-culture pages for terms and privacy, with counterparts for other cultures below;
        /// the culture choice is made in the click handlers.
        /// </summary>
        private string AgbLink = "http://www.vendor.example/agb";
        private string AgbLinkEn = "https://shop.vendor-net.example/agb";
        private string PrivacyLink = "http://www.vendor.example/privacy";
        private string PrivacyLinkEn = "https://shop.vendor-net.example/privacy";

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        /// <param name="lrm">The LiteRegistrationManager must already have AbUserInfo.</param>
        /// <param name="lang">A LanguageInfo.</param>
        /// <param name="settingsKeeper">A SettingsKeeper to use.</param>
        /// <param name="appName"> The name of the application that will be chekced for registration. Necessary for the check, whether the user has already been activated on the server and therefore no code is required.</param>
        /// <param name="prefilledEmailAddress">The email text box will be filled with this email</param>
        /// <param name="differentApplicationTitle">If the application to register is a different one then appName, differentApplicationTitle should be the title of that application.</param>
        public MainWindow(LiteRegistrationManager lrm, LanguageInfo lang, SettingsKeeper settingsKeeper, string appName, string prefilledEmailAddress = null, string differentApplicationTitle = null)
        {
            _differentApplicationTitle = differentApplicationTitle;
            m_appName = appName;
            RegistrationValid = false;
            m_lrm = lrm;
            m_lang = lang;
            m_settingsKeeper = settingsKeeper;
            // The manager must already carry UserInfo, since Grid_Loaded reads its fields without
            // a null check.
            CurrentUser = m_lrm.UserInfo;
            // InitLanguage writes into named controls, which exist only after InitializeComponent
            // has run.
            InitializeComponent();
            InitLanguage();
            // Progress, code entry, check icon and cancel button stay hidden until a registration
            // attempt or a result shows them.
            circularProgressBar.Visibility = Visibility.Hidden;
            gridUnlockCode.Visibility = Visibility.Hidden;
            imageCheckIcon.Visibility = Visibility.Hidden;
            buttonCancel.Visibility = Visibility.Hidden;

            // Grid_Loaded runs later and overwrites this when the stored user already has a
            // nonempty email.
            if (!string.IsNullOrEmpty(prefilledEmailAddress))
            {
                m_email.Text = prefilledEmailAddress;
            }

            // Cursors come from UserControl resources. A left press anywhere on the window starts
            // DragMove, so the window can be moved by any surface.
            this.MouseMove += (_, __) => this.Cursor = ((System.Windows.Controls.UserControl)Resources["CursorSmallHand"]).Cursor;
            this.MouseLeftButtonDown += (_, __) => { this.Cursor = ((System.Windows.Controls.UserControl)Resources["CursorGrabHand"]).Cursor; this.DragMove(); };
            this.MouseLeftButtonUp += (_, __) => this.Cursor = ((System.Windows.Controls.UserControl)Resources["CursorSmallHand"]).Cursor;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Fields are filled only from nonempty stored values, so a blank stored email keeps
            // any prefilled address.
            if (!String.IsNullOrEmpty(CurrentUser.email))
            {
                m_email.Text = CurrentUser.email;
            }
            if (!String.IsNullOrEmpty(CurrentUser.firstName))
            {
                m_firstName.Text = CurrentUser.firstName;
            }
            if (!String.IsNullOrEmpty(CurrentUser.lastName))
            {
                m_lastName.Text = CurrentUser.lastName;
            }
            textBlockFeedback.Text = String.Empty;

            // A different application title takes precedence over appName only in the heading. The
            // server checks still use m_appName.
            string appTitle = _differentApplicationTitle ?? m_appName;
            m_headingRegisterBig.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Window.Title") + " " + appTitle;
            m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.Intro");
            // Filling the text boxes above raises TextChanged, which sets this flag. Clearing it
            // here lets the lookup below proceed.
            textHasChanged = false;
            // Looks up the stored user's email, not the text now in the box, which may be the
            // prefilled one.
            LookForPreviousRegistration(CurrentUser.email);

            m_email.Focus();
            m_email.SelectAll();
        }

        /// <summary>
        /// Sometimes users are registered already on the server but don't have an activation code on their PC, because they accesed the same license on another PC.
        /// This method shows a message when the email entered was already subscribed to newsletter (customer previously bought a license).
        /// </summary>
        private void LookForPreviousRegistration(string email = "")
        {
            // The lookup runs only for an untouched, nonblank email that passes the regex and the
            // spam check. Any other case just restores the intro text.
            if (!textHasChanged && !String.IsNullOrWhiteSpace(email) && AlbeLix.Internet.InternetTools.IsEmailValidRegex(email) && !AlbeLix.Internet.InternetTools.IsEmailSpam(email))
            {
                ThreadPool.QueueUserWorkItem((s) =>
                {
                    // Runs on a pool thread. A known newsletter email is treated as already
                    // registered and leads to the auto-closing success display.
                    if (m_lrm.IsRegisteredInNewsletter(email))
                    {
                        // The user started editing while the request was running, so the result
                        // belongs to an old address and is dropped.
                        if (textHasChanged)
                        {
                            return;
                        }
                        Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
                        {
                            if (m_infoText != null)
                            {
                                m_infoText.Visibility = Visibility.Visible;
                                m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.KnownCustomer");
                            }
                            // Records the registration in the settings keeper and starts the
                            // four-second close countdown.
                            ShowRegisteredSuccessfully(true, false);
                        }));
                    }
                    else
                    {
                        // Not a newsletter subscriber, so checkreg is asked directly. On success
                        // that call itself already posts ShowRegisteredSuccessfully, so this
                        // branch only sets the messages.
                        if (!textHasChanged && CallCheckRegPhp(true))
                        {
                            if (textHasChanged)
                            {
                                return;
                            }
                            Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
                            {
                                // The dispatcher may run this after the window's controls are
                                // gone, so it leaves without touching them.
                                if (m_infoText == null || textBlockFeedback == null)
                                    return;

                                m_infoText.Visibility = Visibility.Visible;
                                m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.AlreadyRegisteredForProduct");
                                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.AlreadyRegisteredForProduct");
                            }));
                        }
                    }
                });
            }
            else
            {
                if (m_infoText == null)
                    return;

                // Replaces the "checking for automatic activation" text set in InitLanguage.
                m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.Intro");
            }
        }

        private void InitLanguage()
        {
            Title = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Window.Title");
            // Temporary text shown while the window loads; Grid_Loaded replaces it with the intro.
            m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.Intro.CheckingForAutomaticInternetActivation");
            m_emailText.Text = m_lang.GetEntry("AbCore.AbNewsletterAbo.EmailText");
            m_registerButtonNew.Content = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Button.Register");
            buttonCode.Content = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Button.RegisterUsingKey");
            textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.WaitingUntilOpenMailClick");
            m_unlockCodeText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.Code");
            m_unlockingText.Inlines.Clear();
            m_unlockingText.Inlines.Add(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.UnlockingTextRequestSupport"));
            m_firstNameText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.FirstName");
            m_lastNameText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.LastName");
            buttonCancel.Content = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Button.Cancel");
            hyperlink_NoInternetConnection.Inlines.Clear();
            hyperlink_NoInternetConnection.Inlines.Add(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Link.NoInternetConnection"));
            AgbTextBlock.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Checkbox.Terms");
            // Hyperlink captions are rebuilt as Runs after clearing, so the XAML placeholder
            // inlines are replaced, not appended to.
            Run agbTextName = new Run(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Link.Terms"));
            hyperlink_AGB.Inlines.Clear();
            hyperlink_AGB.Inlines.Add(agbTextName);
            Run ppTextName = new Run(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Link.PrivacyPolicy"));
            hyperlink_Privacy.Inlines.Clear();
            hyperlink_Privacy.Inlines.Add(ppTextName);

            // The skip link stays in its XAML visibility unless skipping is enabled.
            if (AbWpfRegistration.SkipEnabled)
            {
                Run skipText = new Run(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Link.Skip"));
                m_skipRegText.Inlines.Clear();
                m_skipRegText.Inlines.Add(skipText);
                m_skipRegTextBlock.Visibility = Visibility.Visible;
            }
        }

        public bool IsRegistered()
        {
            // Asks the manager directly, reloading from the keeper, so the answer does not depend
            // on RegistrationValid.
            return m_lrm.IsRegistered(showIfValidOnForm: true, activationcodeAsked: null, loadAgainFromKeeper: true);
        }

        private void m_registerButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears a cancel left over from an earlier attempt; otherwise the new worker would
            // return at its first check.
            cancel = false;
            // Writes the validation feedback and focuses the box when the email is rejected. The
            // terms check comes only after the email passes.
            if (CheckIsEmailOkayAndSetFeedback(true))
            {
                if (AgbCheckBox.IsChecked != true)
                {
                    textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.TermsWarning");
                    return;
                }
                // TextChanged disables the button while the text fails the regex; that state is
                // checked here before any request is sent.
                if (m_registerButtonNew.IsEnabled)
                {
                    // Names come from the manager's stored info, not from the name boxes. Only the
                    // email is taken from the form.
                    CurrentUser = new AbUserInfo()
                    {
                        abid = m_lrm.UserInfo.abid,
                        firstName = m_lrm.UserInfo.firstName,
                        lastName = m_lrm.UserInfo.lastName,
                        email = m_email.Text
                    };

                    // Controls stay disabled for the whole attempt. Only DoCancel re-enables them,
                    // either through the cancel button or after an empty server reply.
                    disableControls();
                    buttonCancel.Visibility = Visibility.Visible;
                    this.Cursor = Cursors.Wait;
                    circularProgressBar.Visibility = Visibility.Visible;
                    gridUnlockCode.Visibility = Visibility.Hidden;
                    m_unlockCode.Visibility = Visibility.Visible;
                    m_infoText.Visibility = Visibility.Hidden;

                    // Each step below is a blocking network call on a pool thread, with cancel
                    // checked between steps so a cancelled attempt stops at the next step.
                    ThreadPool.QueueUserWorkItem((s) =>
                    {
                        if (cancel)
                        {
                            return;
                        }
                        // TrimEnd avoids a double slash before api.do, and the email is
                        // URL-escaped, with null sent as an empty value.
                        var apiUrl = $"{LiteRegistrationManager.ServerUrl.TrimEnd('/')}/api.do?action=isActive&email={Uri.EscapeDataString(CurrentUser.email ?? string.Empty)}";
                        var responseFromServer = AlbeLix.Internet.InternetTools.DownloadURL(apiUrl);

                        // An empty reply is treated as a failure and rolls the UI back through
                        // DoCancel.
                        if (string.IsNullOrEmpty(responseFromServer))
                        {
                            Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
                            {
                                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbBugReporter.failure");
                                DoCancel();
                            }));
                        }
                        else
                        {
                            // Any reply containing "true" in any letter case counts as active, for
                            // example " TRUE\n".
                            if (responseFromServer.Trim().ToLower().Contains("true"))
                            {
                                Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
                                {
                                    // The form's email and names are written into the manager's
                                    // UserInfo and saved before success is shown.
                                    SaveUpdatedUserInfoToFile();
                                    ShowRegisteredSuccessfully(true, false);
                                    m_infoText.Visibility = Visibility.Visible;
                                    m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.KnownCustomer");
                                }));
                            }
                            else
                            {
                                if (cancel)
                                {
                                    return;
                                }
                                if (CallCheckRegPhp(true))
                                {
                                    Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
                                    {
                                        m_infoText.Visibility = Visibility.Visible;
                                        m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.AlreadyRegisteredForProduct");
                                        textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Success.AlreadyRegisteredForProduct");
                                    }));
                                }
                                else
                                {
                                    if (cancel)
                                    {
                                        return;
                                    }
                                    // Blocking request for an activation-link email that uses
                                    // DifferentEmailTemplate; the returned qualifier is examined
                                    // on the UI thread.
                                    RegistrationCodeQualifier rcq = m_lrm.RequestRegistrationEmailWithActivationLink(CurrentUser, DifferentEmailTemplate);
                                    Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
                                    {
                                        // A link success shows success at once, and the code after
                                        // the chain still saves and starts polling.
                                        if (rcq == RegistrationCodeQualifier.success_valid_with_link)
                                        {
                                            ShowRegisteredSuccessfully(true, false);
                                        }
                                        else if (rcq == RegistrationCodeQualifier.provided_code_valid)
                                        {
                                            MessageBox.Show(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.RequestValid.Notify"));
                                            m_infoText.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.RequestValid.Notify");
                                        }
                                        else if (rcq == RegistrationCodeQualifier.request_failed)
                                        {
                                            textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbNewsletterAbo.NeedInternetAccessToRegister");
                                            SaveUpdatedUserInfoToFile();
                                            return;
                                        }
                                        else
                                        {
                                            SaveUpdatedUserInfoToFile();
                                            MessageBox.Show(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.RequestInvalid") + "\n" + m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.SupportEmail"));
                                            return;
                                        }
                                        // Reached only for the two accepted qualifiers. Polling
                                        // calls checkreg two seconds after this and then every two
                                        // seconds until success or cancel.
                                        SaveUpdatedUserInfoToFile();
                                        pollingTimer = new System.Threading.Timer(CallCheckRegPhp, null, 2000, 2000);
                                    }));
                                }
                            }
                        }
                    });
                }
                else
                {
                    MessageBox.Show(m_lang.GetEntry("AbCore.AbNewsletterAbo.InvalidEmail"));
                }
                // Runs right after the work is queued, so the wait cursor lasts only for the
                // synchronous part of the click.
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Disables the inner grid, register button and terms box as one unit; enableControls below
        /// restores the same three.
        /// </summary>
        private void disableControls()
        {
            m_registerButtonNew.IsEnabled = false;
            innerGrid.IsEnabled = false;
            AgbCheckBox.IsEnabled = false;
        }
        private void enableControls()
        {
            m_registerButtonNew.IsEnabled = true;
            innerGrid.IsEnabled = true;
            AgbCheckBox.IsEnabled = true;
        }

        /// <summary>
        /// Without an argument, the three form fields are copied into the manager's UserInfo. With
        /// one, the whole UserInfo is replaced. Either way the result is then persisted.
        /// </summary>
        private void SaveUpdatedUserInfoToFile(AbUserInfo ui = null)
        {
            if (ui == null)
            {
                m_lrm.UserInfo.email = m_email.Text;
                m_lrm.UserInfo.firstName = m_firstName.Text;
                m_lrm.UserInfo.lastName = m_lastName.Text;
            }
            else
            {
                m_lrm.UserInfo = ui;
            }
            UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(m_lrm.UserInfo, false);
        }

        /// <summary>
        /// Calls checkreg.php with timer
        /// </summary>
        /// <param name="firstCall">Unnecessary, needed for Timer delegate.</param>
        public void CallCheckRegPhp(object firstCall)
        {
            // Adapter with the TimerCallback signature for pollingTimer; ticks always take the
            // non-first-call path.
            CallCheckRegPhp(false);
        }

        /// <summary>
        /// Calls checkreg.php
        /// </summary>
        /// <param name="firstCall">Is this the first call for this timer method?</param>
        /// <returns>Method successful?</returns>
        public bool CallCheckRegPhp(bool firstCall)
        {
            // A pending cancel makes this tick stop the timer and consume the flag by setting it
            // back to false on the UI thread.
            if (cancel)
            {
                Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
                {
                    if (pollingTimer != null)
                        pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    cancel = false;
                }));
                return false;
            }
            bool methodSuccessful = false;

            // With no current user nothing is sent and the result is false.
            if (CurrentUser != null)
                methodSuccessful = m_lrm.CallCheckRegPhp(CurrentUser.email, m_appName);

            if (methodSuccessful)
            {
                // Stops polling before showing success, so later ticks do not show success again.
                Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
                {
                    if (pollingTimer != null)
                        pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    ShowRegisteredSuccessfully(true, true);
                }));
            }
            return methodSuccessful;
        }

        /// <summary>
        /// Marks the registration valid even when the user skipped, and shows either the thanks or
        /// the please-register text depending on the skip flag.
        /// </summary>
        private void ShowRegisteredSuccessfully(bool setRegisteredInSettingsKeeper = true, bool addToNewsletter = true)
        {
            RegistrationValid = true;
            // Null checks let this run from dispatcher callbacks that may arrive while controls
            // are unavailable.
            if (buttonCancel != null)
                buttonCancel.Visibility = Visibility.Hidden;
            if (circularProgressBar != null)
                circularProgressBar.Visibility = Visibility.Hidden;
            if (gridUnlockCode != null)
                gridUnlockCode.Visibility = Visibility.Hidden;
            if (imageCheckIcon != null && !AbWpfRegistration.UserSkippedRegistration)
                imageCheckIcon.Visibility = Visibility.Visible;
            if (textBlockFeedback != null && !AbWpfRegistration.UserSkippedRegistration)
                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.ThanksForActivating");
            if (textBlockFeedback != null && AbWpfRegistration.UserSkippedRegistration)
                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.PleaseRegister");
            if (setRegisteredInSettingsKeeper && m_lrm != null)
                m_lrm.DoRegisterInSettingsKeeper();
            if (gridUnlockCode!=null)
                gridUnlockCode.Visibility = Visibility.Hidden;

            // A second call, for example from the lookup and the register path together, disposes
            // the earlier countdown so the window is closed only once.
            if (closeMeTimer != null)
                closeMeTimer.Dispose();
            closeMeTimer = new System.Threading.Timer(closeMeTimerTick, null, 4000, 4000);
        }
        private void closeMeTimerTick(object state)
        {
            // The timer fires on a pool thread, so closing is sent to the dispatcher. The timer is
            // stopped first so later ticks do not call Close again.
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                closeMeTimer.Change(Timeout.Infinite, Timeout.Infinite);
                Close();
            });
        }

        private void m_unlockButton_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            // The code is trimmed before checking. A valid code closes the window at once instead
            // of using the delayed success display.
            if (!m_lrm.Register(m_unlockCode.Text.Trim()))
            {
                MessageBox.Show(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Message.Code.Invalid"));
            }
            else
            {
                MessageBox.Show(m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Message.Code.Valid"));
                RegistrationValid = true;
                this.Close();
            }
            this.Cursor = Cursors.Arrow;
        }

        private void m_email_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Any edit, typed or set from code, marks pending lookup results as stale.
            textHasChanged = true;
            if (m_emailTextLostFocusFirstTime)
            {
                CheckIsEmailOkayAndSetFeedback(false);
            }

            // An empty box keeps the button enabled, so the click handler's own check reports on
            // it; other text must pass the regex.
            if (AlbeLix.Internet.InternetTools.IsEmailValidRegex(m_email.Text) || m_email.Text.Length == 0)
            {
                m_registerButtonNew.IsEnabled = true;
            }
            else
            {
                m_registerButtonNew.IsEnabled = false;
            }
        }
        /// <summary>
        /// Checks if the email is a valid email and also sets the feedback text.
        /// </summary>
        /// <param name="whileButtonPressed">Use different error messages, depending on whether this event was called by the button or not.</param>
        /// <returns>Is the Email okay?</returns>
        private bool CheckIsEmailOkayAndSetFeedback(bool whileButtonPressed = false)
        {
            // The email counts as okay exactly when the manager returns blank feedback. The
            // feedback text is written in both branches, so an okay email clears the message.
            var invalidFeedback = m_lrm.EmailInvalidFeedback(m_email.Text);
            var isEmailOkay = string.IsNullOrWhiteSpace(invalidFeedback);
            if (whileButtonPressed) //User clicked button
            {
                textBlockFeedback.Text = invalidFeedback;
                if (!isEmailOkay)
                {
                    Keyboard.Focus(m_email);
                }
            }
            else //User is typing
            {
                textBlockFeedback.Text = invalidFeedback;
            }
            return isEmailOkay;
        }

        /// <summary>
        /// Hides the link and the spinner and opens the unlock-code entry.
        /// </summary>
        private void m_text_MouseUp(object sender, RoutedEventArgs e)
        {
            m_link.Visibility = Visibility.Hidden;
            circularProgressBar.Visibility = Visibility.Hidden;
            gridUnlockCode.Visibility = Visibility.Visible;
        }

        private void buttonCode_Click(object sender, RoutedEventArgs e)
        {
            // Code entry also requires the accepted terms. Unlike the unlock button, this path
            // passes the code untrimmed and closes through the four-second countdown.
            if (AgbCheckBox.IsChecked != true)
            {
                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.TermsWarning");
                return;
            }
            if (m_lrm.Register(m_unlockCode.Text))
            {
                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Label.UnlockingText");
                ShowRegisteredSuccessfully(true, false);
            }
            else
            {
                textBlockFeedback.Text = m_lang.GetEntry("AbCore.AbLiteRegistrationGUI.Message.Code.Invalid");
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DoCancel();
        }

        /// <summary>
        /// Sets the shared flag that pool workers and the next poll tick read, stops polling at
        /// once and restores the form for another attempt.
        /// </summary>
        private void DoCancel()
        {
            cancel = true;
            if (pollingTimer != null)
                pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
            enableControls();
            buttonCancel.Visibility = Visibility.Hidden;
            this.Cursor = Cursors.Arrow;
            circularProgressBar.Visibility = Visibility.Hidden;
            m_link.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Needed for CheckIsEmailOkayAndSetFeedback logic. See Textbox text changedevent.
        /// </summary>
        private void m_email_LostFocus(object sender, RoutedEventArgs e)
        {
            m_emailTextLostFocusFirstTime = true;
        }

        /// <summary>
        /// Cultures whose string starts with "de" get the German contact page; all others get the
        /// alternative one.
        /// </summary>
        private void m_unlockingText_MouseUp(object sender, EventArgs e)
        {
            AlbeLix.Internet.InternetTools.OpenURL(m_lang.LanguageCultureString.StartsWith("de") ? "http://www.vendor.example/kontakt.php" : "http://www.vendor-net.example/kontakt.php");
        }

        /// <summary>
        /// A new command is built on every read. Closing through it first sets cancel, so running
        /// workers and poll ticks stop.
        /// </summary>
        public ICommand CloseCommand { get { return new InternalDelegateCommand(p => { cancel = true; this.Close(); }); } }
        private string _differentEmailTemplate;
        /// <summary>
        /// Passed to the activation-email request in the register click; left null unless a caller
        /// sets it.
        /// </summary>
        public string DifferentEmailTemplate { get => _differentEmailTemplate; set => _differentEmailTemplate = value; }

        private void hyperlink_AGB_Click(object sender, RoutedEventArgs e)
        {
            // Reachability is probed on the German terms page, whichever page is then opened by
            // culture.
            if (AlbeLix.Internet.InternetTools.IsReachable(AgbLink, 1000, false))
                AlbeLix.Internet.InternetTools.OpenURL(m_lang.LanguageCultureString.StartsWith("de") ? AgbLink : AgbLinkEn);
            else
                MessageBox.Show(m_lang.GetEntry("AbCore.LiteReg.NoInternet.Agb"));
        }

        private void hyperlink_Privacy_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the terms link: probe the German page, then open the page for the
            // current culture.
            if (AlbeLix.Internet.InternetTools.IsReachable(PrivacyLink, 1000, false))
                AlbeLix.Internet.InternetTools.OpenURL(m_lang.LanguageCultureString.StartsWith("de") ? PrivacyLink : PrivacyLinkEn);
            else
                MessageBox.Show(m_lang.GetEntry("AbCore.LiteReg.NoInternet.Privacy"));
        }

        private void skipClick(object sender, RoutedEventArgs e)
        {
            // Records the skip before the success display, which reads it to choose the
            // please-register text. The registration is still marked valid and written to the
            // keeper.
            AbWpfRegistration.UserSkippedRegistration = true;
            ShowRegisteredSuccessfully(true, false);
        }
    }
}

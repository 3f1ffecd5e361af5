/*
 * Process-wide application state, reached through the single instance in Current: screen
 * navigation over a history stack, the document version being read, the last request and search
 * URLs, and a custom header string. goToScreen and toPreviousScreen move through the history held
 * by stateMachine, update VisibleScreenType and notify the wifi controller after each change; only
 * goToScreen raises ScreenChanged. Setting the first document version records the URL to return to
 * when the document is closed.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Text;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Reader.ControlFlow.Events;

namespace Ralmetra.Reader.ControlFlow
{
	public class ApplicationState
	{
		WifiConnectionController wifiController;
        string currentEpubName = null;
        VersionInfo currVersion = null;
        protected StringBuilder customHeader = null;
        /// <summary>
        /// Backed by curr, which a static initializer creates once; the constructor is private, so
        /// no other instance exists.
        /// </summary>
        public static ApplicationState Current { get { return curr; } }

        public event Action<ApplicationState, ApplicationScreen, ApplicationScreen, bool> ScreenChanged;
        StateMachine stateMachine = new StateMachine();//Stos aktywności aplikacji z możliwością wrócenia sie do poprzedniego stanu

        private readonly object verLock = new object();
        private string docExitUrl = ""; //url, na który nastąpi powrót po zamknięciu dokumentu/artykułu
        private ApplicationState()
        {
            SynchronizationInProgress = false;
            ActivationInProgress = false;
            DeactivationInProgress = false;
            // Starts at the root path so that LastRequest has a value before any request is made.
            this.LastRequestUrl = new Url("/");

            this.wifiController = new WifiConnectionController(this);
            VisibleScreenType = ApplicationScreen.HOME;
        }
        public bool SynchronizationInProgress { get; internal set; }
        public bool ActivationInProgress { get; internal set; }
        public bool DeactivationInProgress { get; internal set; }
        public string CurrentEpubName { get { return currentEpubName; } set { currentEpubName = value; } }
        public ApplicationError LastError { get; set; }

        public string LastRequest { get { return LastRequestUrl.ToString(); } }
        public Url LastRequestUrl { get; set; }
        public Url LastSearchRequestUrl { get; set; }

        public string LastSearchPhrase { get; set; }

        public string CustomHeaderText { get { return customHeader == null ? null : customHeader.ToString(); } }
        public static string CustomHeader { get { return ApplicationState.Current.CustomHeaderText; } }

        /// <summary>
        /// Each value is followed by a semicolon: adding "a" then "b" gives "a;b;".
        /// </summary>
        public void AddCustomHeaderValue(string value)
        {
            if (customHeader == null) customHeader = new StringBuilder();
            customHeader.Append(value).Append(";");
        }

        /// <summary>
        /// Setting the builder to null makes CustomHeaderText and CustomHeader return null, not an
        /// empty string.
        /// </summary>
        public static void ClearCustomHeader()
        {
            Current.customHeader = null;
        }

        /// <summary>
        /// Checks the first, oldest history record and is false when the history is empty.
        /// </summary>
        public bool IsInCatalogue
        {
            get { return (this.stateMachine.screenHistory.Count == 0) ? false : this.stateMachine.screenHistory[0].Screen == ApplicationScreen.CATALOGUE; }
        }

        public DocumentInfo CurrentDocument
        {
            get { return currVersion == null ? null : currVersion.Document; }
        }

        public VersionInfo CurrentDocumentVersion
        {
            get
            {
                lock (verLock)
                {
                    return currVersion;
                }
            }
            // The exit URL is captured only on a change from no version to a version. Opening A
            // stores the current LastRequest, switching to B keeps it, and setting null leaves it
            // in place until the next open.
            set
            {
                lock (verLock)
                {
                    if (currVersion == null && value != null)
                        docExitUrl = this.LastRequest;

                    currVersion = value;
                }
            }
        }
        public ZipFile CurrentEpub { get; set; }
        public DocumentInfo IssueListObject { get; set; }
        public string DocumentExitUrl { get { return this.docExitUrl; } }
        public ApplicationScreen VisibleScreenType { get; internal set; }
        public IBookShelf CurrentShelf { get; set; }
        public SettingsTab CurrentSettingsPage { get; set; }
        public LibrarySettingPage CurrentLibrarySettingsPage { get; set; }

        /// <summary>
        /// The state machine decides whether the move counts as going back, and a move to HOME
        /// always does. VisibleScreenType is updated before ScreenChanged is raised, so subscribers
        /// see the new screen; the wifi controller is told last.
        /// </summary>
        public void goToScreen(ApplicationScreen dest)
        {
            bool isBack = this.stateMachine.stateTransition(this, dest);
            var oldScreenType = this.VisibleScreenType;
            if (dest == ApplicationScreen.HOME)
                isBack = true;
            VisibleScreenType = dest;
            if (ScreenChanged != null) ScreenChanged(this, oldScreenType, dest, isBack);
            this.wifiController.appStateChange();
        }

        /// <summary>
        /// Drops the newest history record and shows the one below it, or HOME when none is left.
        /// It returns the screen that was left and raises no ScreenChanged.
        /// </summary>
        public ApplicationScreen toPreviousScreen()
        {
            if (History.Count == 0) throw new Exception("nowhere to go");
            ApplicationScreen oldVisibleScreen = CurrentAppStateRecord.Screen;
            this.stateMachine.screenHistory.RemoveAt(this.stateMachine.screenHistory.Count - 1);
            this.VisibleScreenType = (this.CurrentAppStateRecord != null) ? this.CurrentAppStateRecord.Screen : ApplicationScreen.HOME;
            this.wifiController.appStateChange();
            return oldVisibleScreen;
        }
        public AppStateRecord CurrentAppStateRecord { get { return this.stateMachine.CurrentStateRecord; } }
        /// <summary>
        /// Returns a copy, so changing the returned list does not change the history.
        /// </summary>
        public List<AppStateRecord> History { get { return new List<AppStateRecord>(this.stateMachine.screenHistory); } }

        public string CurrentAppName { get; set; }

        /// <summary>
        /// Diagnostic dump in which missing values print as NULL.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("CurrentEpub:").AppendLine(this.CurrentEpubName != null ? this.CurrentEpubName : "NULL");
            sb.Append("CurrentApp:").AppendLine(this.CurrentAppName != null ? this.CurrentAppName : "NULL");
            sb.Append("LastRequest:").AppendLine(this.LastRequest != null ? this.LastRequest : "NULL");
            sb.Append("LastSearchRequestUrl:").AppendLine(this.LastSearchRequestUrl != null ? this.LastSearchRequestUrl.ToString() : "NULL");

            return sb.ToString();
        }

        private static ApplicationState curr = new ApplicationState();
	}

    /// <summary>
    /// One history entry: a screen and the argument stored with it.
    /// </summary>
    public class AppStateRecord
    {
        public object Arg { get; internal set; }
        public ApplicationScreen Screen { get; internal set; }
    }
}

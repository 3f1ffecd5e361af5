namespace Ralmetra.Kindle.Resources {
    using System;
    using System.Reflection;
    
    
    /// <summary>
    ///   Klasa zasobu wyszukująca ciągi z lokalizacji etc.
    /// </summary>
    public class TextResources {

        private static System.Globalization.CultureInfo _resourceCulture;

        public static System.Resources.ResourceManager ResourceManager {
            get {
                return _resourceManager.Value;
            }
        }
        
        public static System.Globalization.CultureInfo Culture {
            get {
                return _resourceCulture;
            }
            set {
                _resourceCulture = value;
            }
        }

        public static string Add {
            get {
                return GetString("Add");
            }
        }
        
        public static string AllBooksDownloaded {
            get {
                return GetString("AllBooksDownloaded");
            }
        }
        
        public static string AssignNewKindleConfirm {
            get {
                return GetString("AssignNewKindleConfirm");
            }
        }
        
        public static string AttachKindle {
            get {
                return GetString("AttachKindle");
            }
        }
        
        public static string AttachKindleText1 {
            get {
                return GetString("AttachKindleText1");
            }
        }
        
        public static string AttachKindleText2 {
            get {
                return GetString("AttachKindleText2");
            }
        }
        
        public static string AutoSync {
            get {
                return GetString("AutoSync");
            }
        }
        
        public static string AutoUpdate {
            get {
                return GetString("AutoUpdate");
            }
        }
        
        public static string BooksSelectWindowTitle {
            get {
                return GetString("BooksSelectWindowTitle");
            }
        }
        
        public static string BuyAbo {
            get {
                return GetString("BuyAbo");
            }
        }
        
        public static string Cancel {
            get {
                return GetString("Cancel");
            }
        }
        
        public static string CheckForUpdate {
            get {
                return GetString("CheckForUpdate");
            }
        }
        
        public static string CommonWindowTitle {
            get {
                return GetString("CommonWindowTitle");
            }
        }
        
        public static string ConfirmWindowTitle {
            get {
                return GetString("ConfirmWindowTitle");
            }
        }
        
        public static string ContactWithSupport {
            get {
                return GetString("ContactWithSupport");
            }
        }
        
        public static string ContactWithUs {
            get {
                return GetString("ContactWithUs");
            }
        }
        
        public static string CopyrightText1 {
            get {
                return GetString("CopyrightText1");
            }
        }
        
        public static string CopyrightText2 {
            get {
                return GetString("CopyrightText2");
            }
        }
        
        public static string DiskIsFull {
            get {
                return GetString("DiskIsFull");
            }
        }
        
        public static string DontHaveAccount {
            get {
                return GetString("DontHaveAccount");
            }
        }
        
        public static string ErrorOccured {
            get {
                return GetString("ErrorOccured");
            }
        }
        
        public static string Exit {
            get {
                return GetString("Exit");
            }
        }
        
        public static string ExpiryDate {
            get {
                return GetString("ExpiryDate");
            }
        }
        
        public static string HaveAbo {
            get {
                return GetString("HaveAbo");
            }
        }
        
        public static string Ignore {
            get {
                return GetString("Ignore");
            }
        }
        
        public static string KindleDetected {
            get {
                return GetString("KindleDetected");
            }
        }
        
        public static string KindleNotDetected {
            get {
                return GetString("KindleNotDetected");
            }
        }
        
        public static string LaunchOnStartup {
            get {
                return GetString("LaunchOnStartup");
            }
        }
        
        public static string LoggedAs {
            get {
                return GetString("LoggedAs");
            }
        }
        
        public static string Login {
            get {
                return GetString("Login");
            }
        }
        
        public static string LoginHeader {
            get {
                return GetString("LoginHeader");
            }
        }
        
        public static string LoginLabel {
            get {
                return GetString("LoginLabel");
            }
        }
        
        public static string LoginSuccesful {
            get {
                return GetString("LoginSuccesful");
            }
        }
        
        public static string LoginWindowTitle {
            get {
                return GetString("LoginWindowTitle");
            }
        }
        
        public static string Logout {
            get {
                return GetString("Logout");
            }
        }
        
        public static string LogoutSuccesful {
            get {
                return GetString("LogoutSuccesful");
            }
        }
        
        public static string MessageWindowTitle {
            get {
                return GetString("MessageWindowTitle");
            }
        }
        
        public static string NewKindleDetected {
            get {
                return GetString("NewKindleDetected");
            }
        }
        
        public static string Next {
            get {
                return GetString("Next");
            }
        }
        
        public static string No {
            get {
                return GetString("No");
            }
        }
        
        public static string NoUnlimited {
            get {
                return GetString("NoUnlimited");
            }
        }
        
        public static string Ok {
            get {
                return GetString("Ok");
            }
        }
        
        public static string OptionsHeader {
            get {
                return GetString("OptionsHeader");
            }
        }
        
        public static string Pack {
            get {
                return GetString("Pack");
            }
        }
        
        public static string Password {
            get {
                return GetString("Password");
            }
        }
        
        public static string PasswordRecovery {
            get {
                return GetString("PasswordRecovery");
            }
        }
        
        public static string PaymentMethod {
            get {
                return GetString("PaymentMethod");
            }
        }
        
        public static string Register {
            get {
                return GetString("Register");
            }
        }
        
        public static string RunOnStart {
            get {
                return GetString("RunOnStart");
            }
        }
        
        public static string See {
            get {
                return GetString("See");
            }
        }
        
        public static string SelectBtnText {
            get {
                return GetString("SelectBtnText");
            }
        }
        
        public static string Skip {
            get {
                return GetString("Skip");
            }
        }
        
        public static string SyncEnded {
            get {
                return GetString("SyncEnded");
            }
        }
        
        public static string Synchronize {
            get {
                return GetString("Synchronize");
            }
        }
        
        public static string SyncInProgress {
            get {
                return GetString("SyncInProgress");
            }
        }
        
        public static string Update {
            get {
                return GetString("Update");
            }
        }
        
        public static string VersionText1 {
            get {
                return GetString("VersionText1");
            }
        }
        
        public static string VersionText2 {
            get {
                return GetString("VersionText2");
            }
        }
        
        public static string WelcomeText1 {
            get {
                return GetString("WelcomeText1");
            }
        }
        
        public static string WelcomeText2 {
            get {
                return GetString("WelcomeText2");
            }
        }
        
        public static string WelcomeToRalmetra {
            get {
                return GetString("WelcomeToRalmetra");
            }
        }
        
        public static string WrongLoginOrPass {
            get {
                return GetString("WrongLoginOrPass");
            }
        }
        
        public static string Yes {
            get {
                return GetString("Yes");
            }
        }
        
        public static string YourPack {
            get {
                return GetString("YourPack");
            }
        }
        
        public static string StartSync {
            get {
                return GetString("StartSync");
            }
        }
        
        public static string ATTACHED {
            get {
                return GetString("ATTACHED");
            }
        }
        
        public static string BooksDownloaded {
            get {
                return GetString("BooksDownloaded");
            }
        }
        
        public static string BooksLeft {
            get {
                return GetString("BooksLeft");
            }
        }
        
        public static string BooksSelection {
            get {
                return GetString("BooksSelection");
            }
        }
        
        public static string GoToSite {
            get {
                return GetString("GoToSite");
            }
        }
        
        public static string KindleReader {
            get {
                return GetString("KindleReader");
            }
        }
        
        public static string LastSync {
            get {
                return GetString("LastSync");
            }
        }
        
        public static string LoadBooksOnSync {
            get {
                return GetString("LoadBooksOnSync");
            }
        }
        
        public static string NOT_ATTACHED {
            get {
                return GetString("NOT_ATTACHED");
            }
        }
        
        public static string Select {
            get {
                return GetString("Select");
            }
        }
        
        public static string SelectBooks {
            get {
                return GetString("SelectBooks");
            }
        }
        
        public static string BooksSelectionViewTitle {
            get {
                return GetString("BooksSelectionViewTitle");
            }
        }
        
        public static string SelectBooksText1 {
            get {
                return GetString("SelectBooksText1");
            }
        }
        
        public static string SelectBooksText2 {
            get {
                return GetString("SelectBooksText2");
            }
        }
        
        public static string About {
            get {
                return GetString("About");
            }
        }
        
        public static string OpenApp {
            get {
                return GetString("OpenApp");
            }
        }
        
        public static string OpenRalmetra {
            get {
                return GetString("OpenRalmetra");
            }
        }
        
        public static string Settings {
            get {
                return GetString("Settings");
            }
        }
        
        public static string UnknownError {
            get {
                return GetString("UnknownError");
            }
        }
        
        public static string SyncEndText {
            get {
                return GetString("SyncEndText");
            }
        }
        
        public static string SyncEndTitle {
            get {
                return GetString("SyncEndTitle");
            }
        }
        
        public static string SyncStartText {
            get {
                return GetString("SyncStartText");
            }
        }
        
        public static string SyncStartTitle {
            get {
                return GetString("SyncStartTitle");
            }
        }
        
        public static string AutoEachMonth {
            get {
                return GetString("AutoEachMonth");
            }
        }
        
        public static string none {
            get {
                return GetString("none");
            }
        }
        
        public static string NoRenewal {
            get {
                return GetString("NoRenewal");
            }
        }
        
        public static string OneTimePayment {
            get {
                return GetString("OneTimePayment");
            }
        }
        
        public static string PacketExpired {
            get {
                return GetString("PacketExpired");
            }
        }
        
        public static string PacketNotForKindle {
            get {
                return GetString("PacketNotForKindle");
            }
        }
        
        public static string PaymentRejected {
            get {
                return GetString("PaymentRejected");
            }
        }
        
        public static string trialPeriod {
            get {
                return GetString("trialPeriod");
            }
        }
        
        public static string TryForFreeText {
            get {
                return GetString("TryForFreeText");
            }
        }
        
        public static string never {
            get {
                return GetString("never");
            }
        }
        
        public static string PacketStateIsUnknown {
            get {
                return GetString("PacketStateIsUnknown");
            }
        }
        
        public static string UnlimitedBooksDownloaded {
            get {
                return GetString("UnlimitedBooksDownloaded");
            }
        }
        
        public static string EnterLoginPassword {
            get {
                return GetString("EnterLoginPassword");
            }
        }
        
        public static string CantConnectToServer {
            get {
                return GetString("CantConnectToServer");
            }
        }
        
        public static string PleaseAttatchKindle {
            get {
                return GetString("PleaseAttatchKindle");
            }
        }
        
        public static string NoKindleDetected {
            get {
                return GetString("NoKindleDetected");
            }
        }
        
        public static string AbonamentStateUpdated {
            get {
                return GetString("AbonamentStateUpdated");
            }
        }
        
        public static string SyncEndErrorText {
            get {
                return GetString("SyncEndErrorText");
            }
        }
        
        public static string SyncEndErrorTitle {
            get {
                return GetString("SyncEndErrorTitle");
            }
        }
        
        public static string BooksSelectionViewText {
            get {
                return GetString("BooksSelectionViewText");
            }
        }
        
        public static string SyncInterruptedText {
            get {
                return GetString("SyncInterruptedText");
            }
        }
        
        public static string SyncInterruptedTitle {
            get {
                return GetString("SyncInterruptedTitle");
            }
        }
        
        public static string AccessBlocked {
            get {
                return GetString("AccessBlocked");
            }
        }

        public static string String1 {
            get {
                return GetString("String1");
            }
        }

        public static string Hide {
            get {
                return GetString("Hide");
            }
        }
        
        public static string Install {
            get {
                return GetString("Install");
            }
        }
        
        public static string NoUpdateFound {
            get {
                return GetString("NoUpdateFound");
            }
        }
        
        public static string ProgressText {
            get {
                return GetString("ProgressText");
            }
        }
        
        public static string UpdateDownloaded {
            get {
                return GetString("UpdateDownloaded");
            }
        }
        
        public static string UpdateLoading {
            get {
                return GetString("UpdateLoading");
            }
        }
        
        public static string CheckingUpdate {
            get {
                return GetString("CheckingUpdate");
            }
        }
        
        public static string Save {
            get {
                return GetString("Save");
            }
        }
        
        public static string KindleIdFormatWrong {
            get {
                return GetString("KindleIdFormatWrong");
            }
        }
        
        public static string KindleIdLengthWrong {
            get {
                return GetString("KindleIdLengthWrong");
            }
        }
        
        public static string ProvideKindleId {
            get {
                return GetString("ProvideKindleId");
            }
        }
        
        public static string ProvideKindleIdHowTo {
            get {
                return GetString("ProvideKindleIdHowTo");
            }
        }
        
        public static string NetworkErrorLine1 {
            get {
                return GetString("NetworkErrorLine1");
            }
        }
        
        public static string NetworkErrorLine2 {
            get {
                return GetString("NetworkErrorLine2");
            }
        }
        
        public static string BooksSelectionViewNewAndPreviouslyAdded {
            get {
                return GetString("BooksSelectionViewNewAndPreviouslyAdded");
            }
        }
        
        public static string BooksSelectionViewPreviouslyAdded {
            get {
                return GetString("BooksSelectionViewPreviouslyAdded");
            }
        }
        
        public static string NeutralCommonWindowTitle {
            get {
                return GetString("NeutralCommonWindowTitle");
            }
        }
        
        public static string CountryChooseHeader1 {
            get {
                return GetString("CountryChooseHeader1");
            }
        }
        
        public static string CountryChooseMessage1 {
            get {
                return GetString("CountryChooseMessage1");
            }
        }
        
        public static string CountryChoosePolandItem {
            get {
                return GetString("CountryChoosePolandItem");
            }
        }
        
        public static string CountryChooseGermanyItem {
            get {
                return GetString("CountryChooseGermanyItem");
            }
        }
        
        public static string CountryChooseNextButton {
            get {
                return GetString("CountryChooseNextButton");
            }
        }
        
        public static string CountryChooseHeader2 {
            get {
                return GetString("CountryChooseHeader2");
            }
        }
        
        public static string CountryChooseMessage2 {
            get {
                return GetString("CountryChooseMessage2");
            }
        }
        
        public static string OptionsOtherHeader {
            get {
                return GetString("OptionsOtherHeader");
            }
        }
        
        public static string OptionsSyncHeader {
            get {
                return GetString("OptionsSyncHeader");
            }
        }
        
        public static string OptionsCountry {
            get {
                return GetString("OptionsCountry");
            }
        }
        
        public static string OptionsPoland {
            get {
                return GetString("OptionsPoland");
            }
        }
        
        public static string OptionsGermany {
            get {
                return GetString("OptionsGermany");
            }
        }
        
        public static string NeutralVersionText1 {
            get {
                return GetString("NeutralVersionText1");
            }
        }
        
        public static string NeutralVersionText2 {
            get {
                return GetString("NeutralVersionText2");
            }
        }
        
        public static string NeutralCopyrightText1 {
            get {
                return GetString("NeutralCopyrightText1");
            }
        }
        
        public static string NeutralContactWithUs {
            get {
                return GetString("NeutralContactWithUs");
            }
        }
        
        public static string NeutralAbout {
            get {
                return GetString("NeutralAbout");
            }
        }
        
        public static string NeutralOpenRalmetra {
            get {
                return GetString("NeutralOpenRalmetra");
            }
        }
        
        public static string NeutralExit {
            get {
                return GetString("NeutralExit");
            }
        }
        
        public static string NeutralRalmetraKindleAppName {
            get {
                return GetString("NeutralRalmetraKindleAppName");
            }
        }
        
        public static string DeviceBookStatusNew {
            get {
                return GetString("DeviceBookStatusNew");
            }
        }
        
        public static string DeviceBookStatusRemovedFromDevice {
            get {
                return GetString("DeviceBookStatusRemovedFromDevice");
            }
        }
        
        public static string DeviceBookStatusLoadedOnDevice {
            get {
                return GetString("DeviceBookStatusLoadedOnDevice");
            }
        }
        
        public static string SynchronizationProgress {
            get {
                return GetString("SynchronizationProgress");
            }
        }
        
        public static string Search {
            get {
                return GetString("Search");
            }
        }
        
        public static string NoSearchResultInfo {
            get {
                return GetString("NoSearchResultInfo");
            }
        }
        
        public static string Filters {
            get {
                return GetString("Filters");
            }
        }
        
        public static string FilterNew {
            get {
                return GetString("FilterNew");
            }
        }
        
        public static string FilterOnDevice {
            get {
                return GetString("FilterOnDevice");
            }
        }
        
        public static string FilterRemoved {
            get {
                return GetString("FilterRemoved");
            }
        }
        
        public static string FilterInPreparing {
            get {
                return GetString("FilterInPreparing");
            }
        }
        
        public static string DeviceBookStatusInPreparing {
            get {
                return GetString("DeviceBookStatusInPreparing");
            }
        }
        
        public static string FilterNewInfo {
            get {
                return GetString("FilterNewInfo");
            }
        }
        
        public static string FilterOnDeviceInfo {
            get {
                return GetString("FilterOnDeviceInfo");
            }
        }
        
        public static string FilterRemovedInfo {
            get {
                return GetString("FilterRemovedInfo");
            }
        }
        
        public static string FilterInPreparingInfo {
            get {
                return GetString("FilterInPreparingInfo");
            }
        }
        
        public static string FilterNewTitle {
            get {
                return GetString("FilterNewTitle");
            }
        }
        
        public static string FilterOnDeviceTitle {
            get {
                return GetString("FilterOnDeviceTitle");
            }
        }
        
        public static string FilterRemovedTitle {
            get {
                return GetString("FilterRemovedTitle");
            }
        }
        
        public static string FilterInPreparingTitle {
            get {
                return GetString("FilterInPreparingTitle");
            }
        }
        
        public static string DetectKindlePermissionErrorMessage {
            get {
                return GetString("DetectKindlePermissionErrorMessage");
            }
        }

        public static string Error {
            get {
                return GetString("Error");
            }
        }
        
        public static string UsbDetectionInterruptedMessage {
            get {
                return GetString("UsbDetectionInterruptedMessage");
            }
        }
        
        public static string TryAgain {
            get {
                return GetString("TryAgain");
            }
        }

        private static string GetString(string name) {
	        return ResourceManager.GetString(name, _resourceCulture);
        }

        private static global::System.Lazy<global::System.Resources.ResourceManager> _resourceManager = new global::System.Lazy<global::System.Resources.ResourceManager>(() => new global::System.Resources.ResourceManager("Ralmetra.Kindle.Resources.TextResources", typeof(TextResources).GetTypeInfo().Assembly));
    }
}

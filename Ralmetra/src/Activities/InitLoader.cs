/*
 * Runs the reader's one-time startup on a background loader thread and hands back an
 * InitLoaderResult that says whether it worked and, if not, which InitError applies.
 * InitializeRalmetra first checks the device and external storage, then opens the config database,
 * copies bundled resources and opens the document database, in that order. Along the way it posts
 * progress values from 10 to 85 to ProgressHandler. It then applies the CountrySettings passed to
 * the constructor. The result is cached in _result, so a restarted loader delivers it again
 * instead of repeating the work, and a reset clears it.
 */
using System;
using System.IO;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Java.Util;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Reader;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Utils;
using Ralmetra.Reader.Utils.Configuration;
using Ralmetra.Reader.Utils.Import;
using Ralmetra.Utils;
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Activities;
using Ralmetra.Reader.Db.Sql;
using Ralmetra.Android.Eink;
using ControlFlow = Ralmetra.Reader.ControlFlow;
using Environment = System.Environment;

namespace Ralmetra.Activities
{
  using Log = Ralmetra.Core.Utils.Diag.Log;

  /// <summary>
  /// Per-launch overrides: an empty or null ServerName or Country leaves the stored configuration
  /// in place.
  /// </summary>
  class CountrySettings {
    public string ServerName { get; set; }
    public string Country { get; set; }
    public bool RemoveAllFragments { get; set; }
  }

  /// <summary>
  /// Exception thrown when database upgrade fails.
  /// </summary>
  class DbUpgradeException : Exception
  {
    /// <summary>
    /// Gets a value indicating whether config database upgrade failed, or documents database.
    /// </summary>
    /// <value><c>true</c> if config database; otherwise, <c>false</c>.</value>
    internal bool ConfDb { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DbUpgradeException"/> class.
    /// </summary>
    /// <param name="inner">Inner.</param>
    /// <param name="isConfDb">If set to <c>true</c> is conf database.</param>
    internal DbUpgradeException(Exception inner, bool isConfDb) :
      base("failed to upgrade db", inner)
    {
      // Set once by the constructor; the value cannot be changed afterwards.
      ConfDb = isConfDb;
    }
  }

  /// <summary>
  /// Why initialization failed; SplashActivity shows a dialog for each.
  /// </summary>
  enum InitError
  {
    InvalidDevice,
    Initialization,
    SDCard,
    Update,
  }

  /// <summary>
  /// Derives from Java.Lang.Object so it can be returned from LoadInBackground and passed through
  /// the loader's delivery path.
  /// </summary>
  class InitLoaderResult : Java.Lang.Object
  {
    /// <summary>
    /// True only when InitializeRalmetra reaches its end; every failure path sets this to false and
    /// sets Error.
    /// </summary>
    public Boolean Succeed { get; set; }
    public InitError? Error { get; set; }
    public String ErrorDialogMsg { get; set; }

    public InitLoaderResult(Boolean succeed, InitError? error, String errorDialogMsg)
    {
      Succeed = succeed;
      Error = error;
      ErrorDialogMsg = errorDialogMsg;
    }
  }

  class InitLoader : AsyncTaskLoader
  {
    public const int ProgressMessageId = 2131427359;
  	private const int InkBookManualPLVersion = 1;
  	
    private RalmetraApplication _ralmetraApp;
    private CountrySettings _countrySettings;
    /// <summary>
    /// Uses the runtime type name, so every log line from this loader carries the same tag.
    /// </summary>
    private String Tag
    {
      get { return GetType().ToString(); }
    }

    /// <summary>
    /// Cached outcome of the last background run; OnStartLoading delivers it instead of calling
    /// ForceLoad again.
    /// </summary>
    private InitLoaderResult _result;

    /// <summary>
    /// Optional; when it is null, progress is only logged.
    /// </summary>
    public Handler ProgressHandler { get; set; }

    private ILogService LogService
    {
      // Resolved from the container on every access rather than stored in a field.
      get { return IoCContainer.Instance.Resolve<ILogService>(); }
    }


    /// <summary>
    /// Leaves _ralmetraApp and _countrySettings null, so this instance can only be used for its
    /// Java handle and not to run InitializeRalmetra.
    /// </summary>
    public InitLoader(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) {}

    public InitLoader(Context context, CountrySettings countrySettings) : base(context)
    {
      // Is null if the application context is not a RalmetraApplication; later calls on
      // _ralmetraApp would then throw and be reported as InitError.Initialization.
      _ralmetraApp = context.ApplicationContext as RalmetraApplication;
      _countrySettings = countrySettings;
    }

    public override Java.Lang.Object LoadInBackground()
    {
      _result = InitializeRalmetra();
      return _result;
    }

    /// <summary>
    /// A result that arrives after a reset is dropped. One that arrives while stopped is not passed
    /// on, but it stays in _result and is delivered at the next OnStartLoading.
    /// </summary>
    public override void DeliverResult(Java.Lang.Object data)
    {
      if (IsReset)
      {
        return;
      }
      
      if (IsStarted)
      {
        base.DeliverResult(data);
      }
    }
    
    protected override void OnStartLoading()
    {
      if (_result != null)
      {
        DeliverResult(_result);
        return;
      }

      ForceLoad();
    }

    protected override void OnStopLoading()
    {
    }

    protected override void OnReset()
    {
      base.OnReset();
      
      OnStopLoading();

      // Clearing the cache makes the next start run the whole initialization again.
      _result = null;
    }

    /// <summary>
    /// Sends a Message whose What is ProgressMessageId and whose bundle holds the value under the
    /// key "progress", so the handler can tell it apart from its other messages.
    /// </summary>
    protected void PublishProgress(int progress)
    {
      LogService.LogEvent(Tag, "PublishProgress started progress=" + progress);
      if (ProgressHandler != null)
      {
        Bundle bundle = new Bundle();
        bundle.PutInt("progress", progress);
        Message msg = new Message();
        msg.Data = bundle;
        msg.What = ProgressMessageId;
        ProgressHandler.SendMessage(msg);
      }
    }

    /// <summary>
    /// Never throws. Each outcome becomes an InitLoaderResult: an unsupported device gives
    /// InvalidDevice with a resource string, missing storage gives SDCard, a failed schema upgrade
    /// gives Update, and any other exception gives Initialization with its message.
    /// </summary>
    InitLoaderResult InitializeRalmetra()
    {
      LogService.LogEvent(Tag, "InitializeRalmetra started");
      try
      {
        if (!DeviceHardwareUtils.IsSupportedEink)
        {
          return new InitLoaderResult(false, InitError.InvalidDevice, Context.GetString(2131230863));
        }
        if (!ExternalStorageUtils.ExternalStorageExists(true))
        {
          return new InitLoaderResult(false, InitError.SDCard, null);
        }
        // reduce crazy logging
        Log.Level = LogLevel.WARN;
				
				PublishProgress (10);
        //initialize config db
        bool updatedConf = InitializeDbConfig(_ralmetraApp, false);
				
				// Resources come after the config database because InitializeResources reads
				// Config.Instance.DocumentFolder.
				PublishProgress (25);
        //initialize resources
        InitializeResources();

				PublishProgress (40);
        // updatedConf is true when the config database had to be rebuilt, and the document
        // database is then rebuilt too. If the document database is rebuilt, the config database
        // is deleted and recreated, and DocDbVersion is written again because the value
        // InitializeDocDb set went into the deleted file.
        if (InitializeDocDb (_ralmetraApp, updatedConf)) {
          InitializeDbConfig (_ralmetraApp, true);
          Config.Instance.DocDbVersion = 2063001;
        }

        PublishProgress(55);
        ActionController.Initialize(false, _ralmetraApp.ApplicationContext);
        ControlFlow.ApplicationState.Current.CurrentDocumentVersion = null;
        PublishProgress(70);
        // Maps the font refresh's 0 to 100 onto 70 to 85. For example, 50 gives 70 + (int)(15.0 *
        // 50 / 100) = 77, and 100 gives 85.
        Model.Font.RefreshList((progress) => PublishProgress(70 + (int)(15.0f * progress / 100)));
				_ralmetraApp.FirstRun = false;
        _ralmetraApp.Initialized = true;
				_ralmetraApp.OpenLastBookOnStart = Config.Instance.ViewerSettings.OpenLastBookOnAppStart;
        IoCContainer.Instance.Resolve<IBookShelfService>().HideAudiobooks = true;
        TimeStatsInfo.MarkSessionFinished();
				
				// An explicit server name overrides the address stored in Config.
				if( !string.IsNullOrEmpty( _countrySettings.ServerName ) ) {
					Configurator.SetServerConfig( new ServerSettings( ServerConfigType.RalmetraRelease, _countrySettings.ServerName ) );
				} else {
					Configurator.SetServerConfig( new ServerSettings( ServerConfigType.RalmetraRelease, Config.Instance.ServerAddress ) );
				}
				
				if( _countrySettings.RemoveAllFragments ) {
					IoCContainer.Instance.Resolve<IBookShelfService>().RemoveAllFragments();
				}
				
				// A country passed in is saved and announced before the check below, so that check
				// only fires when none was passed and none is stored.
				if( !string.IsNullOrEmpty( _countrySettings.Country ) ) {					
					Config.Instance.Country = _countrySettings.Country;			
          IoCContainer.Instance.Resolve<ICountryLocator>().NotifyCountryChange(CountryConvert.FromISOCode(_countrySettings.Country));
				}
				
        // An activated install with no stored country falls back to Poland and announces it the
        // same way.
        if (String.IsNullOrEmpty(Config.Instance.Country) && Config.Instance.IsActivated)
        {
          var country = Country.Poland;
          Config.Instance.Country = CountryConvert.ToISOCode(country);
          IoCContainer.Instance.Resolve<ICountryLocator>().NotifyCountryChange(country);
        }
        
        return new InitLoaderResult(true, null, null);
      }
      catch (DbUpgradeException)
      {
        return new InitLoaderResult(false, InitError.Update, null);
      }
      catch (Exception e)
      {
        Ralmetra.Core.Utils.Diag.Log.Error("Cannot initialize Ralmetra: {0}", e);
        return new InitLoaderResult(false, InitError.Initialization, e.Message);
      }
    }

    /// <summary>
    /// Returns true only when normal opening threw and the database was deleted and rebuilt. If the
    /// rebuild itself throws, the exception reaches InitializeRalmetra. Both normal paths return
    /// false.
    /// </summary>
    private bool InitializeDbConfig(RalmetraApplication app, bool fromScratch)
    {
      LogService.LogEvent(Tag,String.Format("InitializeDbConfig started fromScratch={0}", fromScratch));

      try
      {
        if (fromScratch)
        {
          string dbPath = Path.Combine(SqlConfig.DATA_DIR, "conf.db3");
          LogService.LogEvent(Tag, "InitializeDbConfig deleting file "+dbPath);

          File.Delete(dbPath);
        }
        Config.Initialize();
      }
      catch (Exception ex)
      {
        LogService.LogEvent(Tag, "InitializeDbConfig exception: "+ex.Message+Environment.NewLine+ex.StackTrace);
        if (fromScratch)
        {
          throw ex;
        }
        else
        {
          // The recursive call with fromScratch set runs the version, upgrade and settings steps
          // for the new file, so this call returns at once.
          InitializeDbConfig(app, true);
          return true;
        }
      }

      LogService.LogEvent(Tag, String.Format("InitializeDocDb Config.Instance.WasCreated={0}", Config.Instance.WasCreated));
      // A freshly created database is stamped with the current version, so the upgrade branch only
      // runs for an existing file.
      if (Config.Instance.WasCreated)
      {
        Config.Instance.ConfigDbVersion = 20600000;
      }
			else if (ConfDbUpdater.NeedsUpgrade())
      {
        try
        {
          var up = new ConfDbUpdater();
          up.UpgradeDb(app);
          Config.Instance.WasApplicationUpdated = true;
        }
        catch (Exception ex)
        {
			LogService.LogEvent(Tag, "InitializeDbConfig exception: "+ex.Message+Environment.NewLine+ex.StackTrace);
          // Wrapping in DbUpgradeException lets InitializeRalmetra report InitError.Update instead
          // of a generic initialization error; the database file is kept, not deleted, when an
          // upgrade fails.
          throw new DbUpgradeException(ex, true);
        }
      }

      // When the left margin has been adjusted but the top has not, the left and right margins are
      // both reset to 0.
      if (Config.Instance.ViewerSettings.IsLeftMarginAdjusted &&
          !Config.Instance.ViewerSettings.IsTopMarginAdjusted)
      {
        Config.Instance.ViewerSettings.LeftMargin =
          Config.Instance.ViewerSettings.RightMargin = 0;
      }

      //update config values
      Config.Instance.SyncSettings.LazyEpubDownload = true;
      Config.Instance.SyncSettings.LazyPdfDownload = true;
      Config.Instance.SyncSettings.LazyMobiDownload = true;
      Config.Instance.SyncSettings.SyncFacebook = true;
      Config.Instance.SyncSettings.SyncTimeData = true;
      Config.Instance.SyncSettings.SyncShelves = true;
      Config.Instance.SyncSettings.SyncDocumentsMeta = true;
      Config.Instance.ViewerSettings.Orientation = ViewerOrientation.PORTRAIT;

      // Everything below applies only on the first run of the app.
      if (!app.FirstRun)
        return false;

      Config.Instance.SyncSettings.SyncAuto = true;

      // Stores the device locale's country code, not its language.
      Config.Instance.LanLocale = Java.Util.Locale.Default.Country;

      // For one device model matched by a substring of Build.Model, the default GUI font size is
      // 14.
      if (DeviceHardwareUtils.IsOnyx && DeviceHardwareUtils.HasModel && Build.Model.ToUpper().Contains("ARTATECH_C67ML"))
      {
        Config.Instance.GuiSettings.FontSize = 14;
      }

      if (DeviceHardwareUtils.IsInkBook)
      {
        Config.Instance.GuiSettings.FontName = "Sanchez";
        Config.Instance.GuiSettings.FontSize = 16;
        Config.Instance.ViewerSettings.EinkFullRefresh = false;
      }

      return false;
    }

    /// <summary>
    /// Mirrors InitializeDbConfig for the document database. It returns true only after deleting
    /// and rebuilding the file, and a failed upgrade is wrapped with ConfDb set to false.
    /// </summary>
    private bool InitializeDocDb(RalmetraApplication app, bool fromScratch)
    {
      LogService.LogEvent(Tag, String.Format("InitializeDocDb started fromScratch={0}", fromScratch));
      try
      {
        if (fromScratch)
        {
          string dbPath = Path.Combine(SqlConfig.DATA_DIR, SqlDocDb.DEFAULT_PATH);
          LogService.LogEvent(Tag, "InitializeDocDb deleting file "+dbPath);

          File.Delete(dbPath);
        }
        
        DocDb.Initialize();
      }
      catch (Exception ex)
      {
        LogService.LogEvent (Tag, "InitializeDocDb exception: " + ex.Message + Environment.NewLine + ex.StackTrace);
        if (fromScratch)
        {
          throw ex;
        }
        else
        {
          InitializeDocDb(app, true);
          return true;
        }
      }

      LogService.LogEvent(Tag, String.Format("InitializeDocDb DocDb.Instance.WasCreated={0}", DocDb.Instance.WasCreated));
      if (DocDb.Instance.WasCreated)
      {
        Config.Instance.DocDbVersion = 2063001;
      }
			else if (DocDbUpdater.NeedsUpgrade())
      {
        try
        {
          var up = new DocDbUpdater();
          up.UpgradeDb(app);
          Config.Instance.WasApplicationUpdated = true;
        }
        catch (Exception ex)
        {
			LogService.LogEvent(Tag, "InitializeDocDb exception: "+ex.Message+Environment.NewLine+ex.StackTrace);
          throw new DbUpgradeException(ex, false);
        }
      }

      VersionInfo.Notepad.Document.AutoUpdate = true;

      return false;
    }

    private void InitializeResources()
    {
      // The document folder doubles as the place for bundled files; it is created when it is
      // missing.
      string cover = Config.Instance.DocumentFolder;
      if (!Directory.Exists(cover))
      {
        Directory.CreateDirectory(cover);
      }
      // The default cover is copied only when it is not already present, so a file already in
      // place is kept.
      if (!File.Exists(Path.Combine(cover, "book.png")))
        copyResource(2131165186, Path.Combine(cover, "book.png"));

      // On IsInkBook devices the manual epub is copied on every start. The folder is deleted and
      // recreated only when the stored manual version is older than InkBookManualPLVersion.
      if (DeviceHardwareUtils.IsInkBook)
      {
        bool created;
        string path = createSubdir(cover, "manual-pl", shouldForceManualUpdate("pl", InkBookManualPLVersion), out created);
        string ebook = Path.Combine(cover, "manual-pl", "pl.epub");
        string miniature = Path.Combine(cover, "manual-pl", "miniature.jpg");

        copyResource(2131165216, Path.Combine(path, "pl.epub"));
        updateManualVersion("pl", InkBookManualPLVersion);
        // Builds miniature.jpg from the copied epub using the epub cover generator.
        Ralmetra.Reader.Utils.Import.CoverGeneratorFactory.CreateCoverGenerator(ContentType.Epub).SaveCover(ebook, miniature);
      }
    }
    
    /// <summary>
    /// The version is stored in shared preferences under the locale key, defaulting to 0. With
    /// currVer 1 and nothing stored, 0 &lt; 1 gives true. After updateManualVersion stores 1, the
    /// result is false. With no preferences it never forces an update.
    /// </summary>
    private bool shouldForceManualUpdate(string locale, int currVer)
    {
    	var pref = _ralmetraApp.SharedPreferences;
      if (pref == null)
        return false;
      return pref.GetInt(locale, 0) < currVer;
    }
    
    private void updateManualVersion(string locale, int ver)
    {
    	var pref = _ralmetraApp.SharedPreferences;
      if (pref == null)
        return;
      
      var edit = pref.Edit();
      edit.PutInt(locale, ver);
      edit.Commit();
    }

    /// <summary>
    /// Same as the four-argument form without force, so an existing folder is kept.
    /// </summary>
    string createSubdir(string top, string sub, out bool created)
    {
      return createSubdir(top, sub, false, out created);
    }

    /// <summary>
    /// created is true when the folder did not exist, or when force was set and the delete and
    /// recreate both worked. If the delete throws, created is false and the same path is still
    /// returned.
    /// </summary>
    string createSubdir(string top, string sub, bool force, out bool created)
    {
      string path = Path.Combine(top, sub);
      created = !Directory.Exists(path);
      if (created)
        Directory.CreateDirectory(path);
      else if (force)
      {
      	try {
      		Directory.Delete(path, true);
      		Directory.CreateDirectory(path);
      		created = true;
      	}
      	catch {
      		created = false;
      	}
      }
      return path;
    }

    /// <summary>
    /// Streams the raw resource in 4096-byte chunks until Read returns 0 or less. File.Create
    /// truncates any existing file. Any failure is logged as a warning and not rethrown, so a
    /// missing resource does not stop startup.
    /// </summary>
    void copyResource(int res, string destPath)
    {
      try
      {
        using (var src = _ralmetraApp.Resources.OpenRawResource(res))
        using (var dst = File.Create(destPath))
        {
          var buff = new byte[4096];
          for (; ; )
          {
            int read = src.Read(buff, 0, buff.Length);
            if (read <= 0)
            {
              break;
            }
            dst.Write(buff, 0, read);
          }
        }
        Log.Verbose(this, "copied resource {0}", destPath);
      }
      catch (Exception ex)
      {
        Log.Warning(this, "failed to copy resource {0}: {1}", destPath, ex);
      }
    }
  }
}

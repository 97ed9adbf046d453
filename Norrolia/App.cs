/*
 * Starts the app as a single instance, connects licence checks to the feature services and, unless
 * portable, gets a storage key through a password prompt on the splash window before opening the
 * database. OnLaunched runs these steps in order: mutex, settings, localization, licensing,
 * optional unlock, database, services, shell, then the main window. UnlockStorageAsync passes each
 * password through ProgressState and LoadContext to LoadContext.OpenStorage. It keeps the accepted
 * splash in _splash so OnLaunched can close it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Norrolia.Core;
using Norrolia.Core.Models;
using Norrolia.Core.Services;
using WinUI3Localizer;

public sealed partial class App : Application
{
    /// <summary>
    /// Kept in a static field so the named mutex stays referenced while the app runs.
    /// </summary>
    private static Mutex? _instanceMutex;
    /// <summary>
    /// These statics are assigned in OnLaunched; until then the null-forgiving initializers leave
    /// them null.
    /// </summary>
    private static SettingsService _settings = null!;
    private static LicensingService _licensing = null!;
    private static ICryptoService _crypto = null!;
    private static IVaultService _vault = null!;
    private static SqliteDatabaseService _database = null!;
    private static Microsoft.UI.Dispatching.DispatcherQueue _dispatcherQueue = null!;
    private string _storageKey = string.Empty;
    private SplashWindow? _splash;
    private Window? _mainWindow;

    public App()
    {
        this.InitializeComponent();
    }

    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        // When the name already exists, createdNew is false and this process does not own the
        // mutex, so it must wait for the other instance to release it.
        _instanceMutex = new Mutex(true, "Norrolia_Main_Instance", out var createdNew);
        if (!createdNew)
        {
            bool acquired = false;
            // Six polls 500 ms apart give an exiting instance about three seconds to release the
            // mutex.
            for (int i = 0; i < 6; i++)
            {
                Thread.Sleep(500);
                // An abandoned mutex means the previous owner ended without releasing it; WaitOne
                // still hands over ownership, so that case counts as acquired.
                try { acquired = _instanceMutex.WaitOne(TimeSpan.Zero); if (acquired) break; }
                catch (AbandonedMutexException) { acquired = true; break; }
            }
            if (!acquired)
            {
                // The other instance still holds the mutex, so this process quits without showing
                // any window.
                Environment.Exit(0);
                return;
            }
        }
        _dispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();
        _settings = new SettingsService();
        this.InitializeLocalization();
        _licensing = new LicensingService(_settings);
        // The static lambdas capture nothing and read _licensing on each call, so the services
        // always see the current licence state.
        ClipStackService.HasProAccess = static () => App._licensing.IsPro;
        TransformationService.HasProAccess = static () => App._licensing.IsPro;
        VaultService.HasUltimateAccess = static () => App._licensing.IsUltimate;
        this.StartLicenseRevalidation();
        // In portable mode there is no password prompt, and _storageKey stays empty when
        // OpenDatabase runs.
        if (!AppPaths.IsPortable)
        {
            try
            {
                this._storageKey = await this.UnlockStorageAsync();
            }
            catch (Exception)
            {
                Microsoft.UI.Xaml.Application.Current.Exit();
                return;
            }

            // An empty key ends the app in the same way as a failed unlock, so the database is
            // never opened without a key here.
            if (string.IsNullOrEmpty(this._storageKey))
            {
                Microsoft.UI.Xaml.Application.Current.Exit();
                return;
            }
        }
        this.OpenDatabase();
        this.InitializeServices();
        this.InitializeShell();
        // When startHidden is true, the main window is still created but not activated.
        bool startHidden = ShouldStartHidden();
        this._mainWindow = new MainWindow();
        if (!startHidden)
            this._mainWindow.Activate();
        // _splash is set only after a successful unlock, so in portable mode there is no splash to
        // close.
        if (this._splash is not null)
        {
            this._splash.CloseIfReady();
            this._splash = null;
        }
    }

    /// <summary>
    /// Loops over password attempts until one gives a key the database accepts. On first run, when
    /// nothing exists at state.path, the first key is returned without that check.
    /// </summary>
    private async Task<string> UnlockStorageAsync()
    {
        var state = new ProgressState();
        string baseFolder = AppPaths.BaseFolder;
        state.path = Path.Combine(baseFolder, "");
        string checkPath = Path.Combine(baseFolder, "");
        bool isFirstRun = !File.Exists(state.path);
        var splash = new SplashWindow(isFirstRun);
        state.completion = null;
        splash.PasswordSubmitted += state.OnPasswordSubmitted;
        splash.Activate();
        try
        {
            while (true)
            {
                var context = new LoadContext();
                context.state = state;
                // Each attempt gets a new TaskCompletionSource. RunContinuationsAsynchronously
                // stops the loop from running inline inside the splash's event handler when the
                // password completes it.
                context.state.completion = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                context.password = await context.state.completion.Task;
                splash.SetBusy(true);
                // Runs OpenStorage off the UI thread so the splash stays responsive while busy.
                string key = await Task.Run<string>(context.OpenStorage);
                if (isFirstRun || SqliteDatabaseService.CanOpen(checkPath, key))
                {
                    this._splash = splash;
                    return key;
                }
                // A rejected key shows an error, and the loop waits for the next password.
                splash.ShowError(Localizer.Get().GetLocalizedString(""));
            }
        }
        finally
        {
            // Unsubscribes on every exit, including exceptions, so later submissions no longer
            // reach this state.
            splash.PasswordSubmitted -= state.OnPasswordSubmitted;
        }
    }

    private sealed partial class ProgressState
    {
        /// <summary>
        /// Replaced on each attempt, so a submission completes only the current one.
        /// </summary>
        public TaskCompletionSource<string>? completion;
        public string path = null!;
    }

    private sealed partial class LoadContext
    {
        /// <summary>
        /// The password from the current attempt, read by OpenStorage.
        /// </summary>
        public string password = null!;
        public ProgressState state = null!;
    }
}

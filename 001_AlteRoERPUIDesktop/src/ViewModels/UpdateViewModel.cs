/*
 * Checks the server for a newer version of the application at start. If one exists, it downloads
 * the setup program, compares its SHA-256 with the expected hash, counts down and launches it
 * silently before exiting the process. InitializeAsync drives the check, RunAutoUpdateSequence
 * drives the download and launch, and DownloadAndVerifySetupFileAsync does the file work. Each
 * step sets CurrentState, which the derived flags such as CanLogin and ShowRetry mirror for the
 * view. _updateCts exists only while RunAutoUpdateSequence runs, and InstallNow cancels it to cut
 * the countdown short. Retry reruns the whole check.
 */
using System;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Accecia.Framework.Net.Core.Extensions;
using Accecia.Framework.Net.Core.Helpers;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using Accecia.Framework.Net.UI.Core.ViewModels;
using Accecia.Framework.Net.UI.WPF.Helpers;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Configuration;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Interop;
using AlteRo.ERP.UI.Shared.Model;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

public partial class UpdateViewModel : ERPViewModelBase
{
    /// <summary>
    /// ShowRetry is true only for ServerUnreachable and CouldNotLaunchSetupFile, and CanLogin only
    /// for UpToDate.
    /// </summary>
    public enum UpdateState
    {
        Checking,
        ServerUnreachable,
        UpdateAvailable,
        Downloading,
        ReadyToInstall,
        UpToDate,
        CouldNotLaunchSetupFile
    }

    /// <summary>
    /// Resolved from the application's service provider in the constructor and used for
    /// CheckUpdateAsync.
    /// </summary>
    private readonly ISecurityService<BAuthenticatedUser> _securityService;

    /// <summary>
    /// The setter also raises change notifications for the five derived flags, so the bindings
    /// refresh on every state change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanLogin))]
    [NotifyPropertyChangedFor(nameof(IsCheckingServer))]
    [NotifyPropertyChangedFor(nameof(IsDownloading))]
    [NotifyPropertyChangedFor(nameof(ShowRetry))]
    [NotifyPropertyChangedFor(nameof(IsProcessing))]
    private UpdateState currentState;

    public bool CanLogin => CurrentState == UpdateState.UpToDate;
    public bool IsCheckingServer => CurrentState == UpdateState.Checking;
    public bool IsDownloading => CurrentState == UpdateState.Downloading;
    public bool ShowRetry => CurrentState == UpdateState.ServerUnreachable || CurrentState == UpdateState.CouldNotLaunchSetupFile;
    public bool IsProcessing => IsCheckingServer || IsDownloading;
    /// <summary>
    /// Set to 2 then 1 when the application is up to date, and to 5 down to 1 before installing.
    /// </summary>
    [ObservableProperty] private int countdown = 5;

    [ObservableProperty] private double downloadProgress = 0;
    [ObservableProperty] private string statusMessage = "Initialisation...";

    public UpdateViewModel(IAppLogger<UpdateViewModel> logger, IDesktopUIService uiService) : base(logger, uiService)
    {
        MessageToken = null;
        _securityService = App.CurrentApp.Services.GetRequiredService<ISecurityService<BAuthenticatedUser>>();       
    }

    protected override async Task InitializeAsync()
    {
        try
        {
            Notify_ResetNotifications();
            CurrentState = UpdateState.Checking;
            StatusMessage = "Vérification des mises à jour...";

            // A null application name is sent as an empty string.
            string appName = App.AppName ?? string.Empty;
            string currentVersion = App.AppVersion;

            // The check and this delay are awaited together, so the Checking state stays visible
            // for at least 800 ms even when the server answers at once.
            var delayTask = Task.Delay(800);
            CheckForUpdateResponse result = null;
            // The continuation copies the answer into result. If the check failed, reading
            // c.Result throws, and the catch below then sets ServerUnreachable.
            var webTask = _securityService.CheckUpdateAsync(appName, currentVersion).ContinueWith(c => { var r = c?.Result; result = r; return r; });
            await Task.WhenAll(delayTask, webTask);

            // With no answer the state becomes ServerUnreachable, which shows Retry.
            if (result == null)
            {
                CurrentState = UpdateState.ServerUnreachable;
                return;
            }

            // The return leaves whatever state the update sequence ended in unchanged.
            if (!result.IsUpToDate)
            {
                await RunAutoUpdateSequence(result);
                return;
            }

            CurrentState = UpdateState.UpToDate;
            // The loop runs for i = 2 and i = 1, about two seconds in total.
            for (int i = 2; i > 0; i--)
            {
                Countdown = i;
                StatusMessage = $"L'application est à jour !";
                await Task.Delay(1000);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Erreur lors de l'initialisation !");
            CurrentState = UpdateState.ServerUnreachable;
        }
    }

    /// <summary>
    /// During the install countdown this makes the delay throw, so the loop breaks and the setup
    /// starts at once. When no sequence is running the source is null and nothing happens.
    /// </summary>
    [RelayCommand]
    private void InstallNow() => _updateCts?.Cancel();

    private CancellationTokenSource? _updateCts;

    private async Task RunAutoUpdateSequence(CheckForUpdateResponse info)
    {
        CurrentState = UpdateState.Downloading;
        StatusMessage = "Téléchargement de la mise à jour...";

        // A new source is made for each run, and the finally block disposes and clears it.
        _updateCts = new CancellationTokenSource();

        try
        {
            // Downloads go to an Accecia folder under the user's temporary directory.
            string targetDir = Path.Combine(Path.GetTempPath(), "Accecia");
            // Create a safe deterministic filename.
            string fileName = "erp-setup.exe";
            if (!string.IsNullOrEmpty(info.NewAppDownloadUri))
            {
                try
                {
                    var uri = new Uri(info.NewAppDownloadUri);
                    var orig = Path.GetFileName(uri.LocalPath);
                    var ext = Path.GetExtension(orig);
                    var nameOnly = Path.GetFileNameWithoutExtension(orig);

                    // Strips a version suffix from the file name. For example, "erp-setup-1.2.3"
                    // loses "-1.2.3" and becomes "erp-setup.exe", and "setup-7" loses "-7". A URI
                    // that cannot be parsed keeps the default name.
                    var cleaned = System.Text.RegularExpressions.Regex.Replace(nameOnly, @"[\.\-]?\d+(?:\.\d+)+|[\.\-]\d+$", "");
                    // If stripping empties the name, as with "1.2.3", the original name is kept.
                    if (!string.IsNullOrEmpty(cleaned))
                        fileName = cleaned + ext;
                    else
                        fileName = nameOnly + ext;
                }
                catch
                {
                    // fall back to default filename
                }
            }

            // The callback copies progress into DownloadProgress, using 0 when no progress value
            // is given.
            string? setupFile = await DownloadAndVerifySetupFileAsync(info.NewAppDownloadUri, info.NewAppFileHash,
                (total, downloaded, progress) => DownloadProgress = progress.GetValueOrDefault(),
                targetDir, fileName, _updateCts.Token);

            // A null result comes from an empty URI or a cancelled download.
            if (!string.IsNullOrEmpty(setupFile))
            {
                CurrentState = UpdateState.ReadyToInstall;

                for (int i = 5; i > 0; i--)
                {
                    Countdown = i;
                    StatusMessage = $"Mise à jour prête à être installée !";

                    try
                    {
                        // Cancelling the token makes this throw TaskCanceledException, which ends
                        // the countdown early.
                        await Task.Delay(1000, _updateCts.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        // L'utilisateur a cliqué sur "Installer maintenant"
                        break;
                    }
                }

                try
                {
                    // Use the centralized ProcessHelper to open and optionally register the process for tracking.

                    // A setup file that could not be started ends in the catch below, with retry.
                    if (!ProcessHelper.TryOpenFileViaProcess(setupFile, "/VERYSILENT", register: false))
                        throw new InvalidOperationException($"Lancement impossible : {setupFile}");
                    // Exits right after launching so the installer can replace the running files.
                    Environment.Exit(0);
                }
                catch (Exception ex)
                {
                    // The message goes both to the status line and to a notification, and the new
                    // state shows Retry.
                    string message = "Erreur lors du lancement du fichier de mise à jour !";
                    Log.Error(ex, message);
                    CurrentState = UpdateState.CouldNotLaunchSetupFile;
                    NotifyError(message);
                    StatusMessage = message;
                }
            }
            else
            {
                CurrentState = UpdateState.ServerUnreachable;
                NotifyError("Erreur", "Le téléchargement a échoué.");
            }
        }
        catch (Exception ex)
        {
            // A missing or mismatched hash arrives here as InvalidDataException, and its message
            // is shown to the user.
            Log.Error(ex, "Erreur auto-update !");
            // Show a detailed error dialog to the user with the exception message so they can see what went wrong.
            NotifyError("Erreur critique", ex.Message);
            CurrentState = UpdateState.ServerUnreachable;
        }
        finally
        {
            // Clearing the field after disposal makes any later InstallNow do nothing.
            _updateCts.Dispose();
            _updateCts = null;
        }
    }

    [RelayCommand]
    private async Task Retry()
    {
        // Restarts from the Checking state with a fresh server check.
        await InitializeAsync();
    }

    private async Task<string?> DownloadAndVerifySetupFileAsync(
       string uri,
       string? expectedHash,
       ProgressiveDownloader.ProgressChangedHandler downloadProgress,
       string destinationDirectory,
       string targetFileName,
       CancellationToken ct)
    {
        // An empty URI returns null, which the caller treats as a failed download.
        if (string.IsNullOrEmpty(uri)) return null;

        // A missing hash throws instead of skipping the check, so no unverified file is returned.
        if (string.IsNullOrEmpty(expectedHash))
            throw new InvalidDataException("Aucune empreinte n'a été fournie pour le fichier de mise à jour.");

        try
        {
            // 1. Déterminer le dossier et le fichier de destination
            if (!Directory.Exists(destinationDirectory))
                Directory.CreateDirectory(destinationDirectory);

            // Any file left at this path is deleted first. A failed delete is only logged, and the
            // download continues.
            string pathOnClient = Path.Combine(destinationDirectory, targetFileName);

            // 2. Nettoyage préventif : on supprime toute trace d'un échec précédent
            if (File.Exists(pathOnClient))
            {
                try { File.Delete(pathOnClient); }
                catch (Exception ex) { Log.Warn($"Impossible de supprimer le fichier existant {pathOnClient} : {ex.Message}"); }
            }

            using (var downloader = new ProgressiveDownloader(uri, pathOnClient, ct))
            {
                downloader.ProgressChanged += downloadProgress;

                // 3. Téléchargement
                await downloader.StartDownloadAsync();

                // 4. Vérification de l'intégrité (SHA256)
                string actualHash = Accecia.Framework.Net.Core.Helpers.HashHelper.CalculateSHA256(pathOnClient);

                // The comparison ignores case, so upper-case and lower-case hex forms of the same
                // hash match.
                if (!string.Equals(actualHash, expectedHash, StringComparison.OrdinalIgnoreCase))
                {
                    // The mismatched file is deleted so it cannot be launched later, and then the
                    // exception is raised.
                    if (File.Exists(pathOnClient))
                    {
                        try
                        {
                            File.Delete(pathOnClient);
                        }
                        catch (Exception ex)
                        {
                            Log.Warn($"Impossible de supprimer le fichier dont le hash est incorrect {pathOnClient} : {ex.Message}");
                        }
                    }

                    throw new InvalidDataException("L'empreinte du fichier téléchargé ne correspond pas à l'empreinte attendue.");
                }

                return pathOnClient;
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is turned into a null result instead of an exception.
            return null;
        }
        catch (Exception)
        {
            // On laisse l'exception remonter au RunAutoUpdateSequence 

            throw;
        }
    }
}

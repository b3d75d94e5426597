/*
 * Exercises registration, login, logout, social sign-in and the download-limit paywall through the
 * view models that MainViewModel.Locator hands out, against accounts on the test server. The tests
 * share one running program, so Dispose puts it back to signed out with no dialog.
 * NextStartsAccount builds a second auth stack from the flushed settings file to see which account
 * a restart would sign in.
 */
using Avalonia.Headless.XUnit;
using Lunacy.Base;
using Lunacy.IO;
using Lunacy.License;
using Lunacy.Settings;
using Lunacy.ViewModels;
using NewElrevo.Export;
using NewElrevo.Services;
using NewElrevo.Settings;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.Account;
using NewElrevo.ViewModels.Assets;
using NewElrevo.ViewModels.Subscriptions;
using NewElrevo.Views;
using Velvotro.Auth;
using static NewElrevo.Tests.NewElrevo.MainWindowTests;

namespace NewElrevo.Tests.NewElrevo;

/// <summary>The Account dialog's view models and the paywall, over the program's IAuthService and the stand-in's accounts.</summary>
public class AccountTests : IDisposable
{
    /// <summary>
    /// Password for registration and for the correct login. The wrong-password step uses a
    /// different value of the same kind.
    /// </summary>
    private const string Password = "secret1";

    private static AccountViewModel Account => MainViewModel.Locator.AccountViewModel;

    private static IAuthService Auth => IoC.Get<IAuthService>();

    /// <summary>
    /// Source passed to the Export command while logged out. It reports that it can export and
    /// returns no data.
    /// </summary>
    private sealed class AnySource : ISourceExport
    {
        public Task<IEnumerable<IExportData>> GetExportData(IExportInfo exportInfo) => Task.FromResult(Enumerable.Empty<IExportData>());

        public bool CanExport() => true;
    }

    /// <summary>Each test leaves the program as it starts: signed out, no dialog.</summary>
    public void Dispose() => Restore();

    [AvaloniaFact]
    public void RegisterLogOutAndLogInWithThePassword()
    {
        var (account, form) = (Account, Account.AuthorizationViewModel);
        // A new random address on each run, so registration does not hit an account made earlier.
        var email = $"{Guid.NewGuid():N}@example.com";
        (form.Email, form.Password) = (email, Password);

        // With e-mail and password filled in, creating the account stays disabled until the terms
        // box is ticked.
        Assert.False(account.RegisterViewModel.AccountCreateCommand.CanExecute(null));
        account.RegisterViewModel.IsAgreeWithTerms = true;
        account.RegisterViewModel.IsSubscribeToNewsletter = true;
        account.RegisterViewModel.AccountCreateCommand.Execute(null);
        Assert.True(WaitUntil(() => account.CurrentPage is AccountProfileViewModel));
        Assert.Equal(email, Auth.Auth!.Email);
        Assert.Equal("You don’t have subscriptions", account.ProfileViewModel.SubscriptionName);

        account.ProfileViewModel.LogOutCommand.Execute(null);
        Assert.False(Auth.IsLoggedIn);
        Assert.IsType<AccountLoginViewModel>(account.CurrentPage);
        // Logged out, creating a collection and exporting one ask for the account.
        foreach (var (command, source) in new[] { (Commands.Commands.CreateIconsCollections, null), (Commands.Commands.Export, new AnySource()) })
        {
            // Any open dialog is closed first, so the dialog content afterwards can only have come
            // from this command.
            MainViewModel.Locator.CloseDialogCommand.Execute(null);
            Assert.True(command.CanExecute(source));
            command.Execute(source);
            Assert.Same(account, MainViewModel.Locator.Dialog.Content);
        }

        // The form refuses a malformed e-mail itself; the account server refuses a wrong password.
        form.Email = "not-an-email";
        account.LoginViewModel.LogInCommand.Execute(null);
        Assert.Equal("Invalid email address", form.ErrorMessage);
        (form.Email, form.Password) = (email, "wrong12");
        account.LoginViewModel.LogInCommand.Execute(null);
        Assert.True(WaitUntil(() => form.ErrorMessage == "Wrong email or password"));
        Assert.False(Auth.IsLoggedIn);

        form.Password = Password;
        account.LoginViewModel.LogInCommand.Execute(null);
        Assert.True(WaitUntil(() => account.CurrentPage is AccountProfileViewModel));
        Assert.Equal(email, Auth.Auth!.Email);

        // The next start signs the kept account in again, until it logs out.
        Assert.Equal(email, NextStartsAccount()?.Email);
        // After logout the flushed settings hold no account, so NextStartsAccount returns null.
        account.ProfileViewModel.LogOutCommand.Execute(null);
        Assert.Null(NextStartsAccount());
    }

    /// <summary>
    /// The account that the next start signs in: the program's exit writes the settings file, which
    /// the next start's AuthSettingsService reads through its AppSettings.
    /// </summary>
    private static Icons8AuthResponse? NextStartsAccount()
    {
        ((LocalSettingsStorage)IoC.Get<ILocalSettingsStorage>()).Flush();
        // The live settings are set aside while a fresh AppSettings, read through a new
        // LocalSettingsStorage, is registered for the AuthService built next. They are then
        // registered again, so the rest of the program keeps its own.
        var settings = IoC.Get<IAppSettings>();
        IoC.Global.Register<IAppSettings>(new AppSettings(new SettingsStorage(new LocalSettingsStorage())));
        var next = new AuthService(new AuthSettingsService());
        IoC.Global.Register(settings);
        // Initialize runs as a task; it is polled until complete before Auth is read.
        var start = next.Initialize();
        Assert.True(WaitUntil(() => start.IsCompleted));
        return next.Auth;
    }

    [AvaloniaFact]
    public void SocialSignInTakesTheCodeThatTheProvidersPageSendsToTheProgram()
    {
        // No browser here: the stand-in's (stubs/Browser) opens the provider's page through the stand-in.
        var browser = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Browser"));
        // The stub folder is put first on PATH so it is found before any other entry of the same
        // name. The change stays in effect for the rest of the process.
        Environment.SetEnvironmentVariable("PATH", browser + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

        Account.AuthorizationSocialViewModel.GitHubAuthCommand.Execute(null);

        Assert.True(WaitUntil(() => Account.CurrentPage is AccountProfileViewModel));
        Assert.Equal("user@github.com", Auth.Auth!.Email);
    }

    [AvaloniaFact]
    public void APaidIconOpensTheLimitDialogWhenItsDownloadsAreUsedUp()
    {
        var window = new MainWindow();
        window.Show();
        var icons = IoC.Get<WorkspaceViewModel>().IconsAsset;
        // Waits for the icons model to activate, then searches until at least one paid (not free)
        // icon is listed, and selects it for download.
        Assert.True(WaitUntil(() => icons.Icons.Model.IsActivated));
        icons.Icons.Model.Navigation.SearchText = "arrow";
        Assert.True(WaitUntil(() => icons.Icons.Model.Collection.OfType<IIconSvg>().Any(i => !i.IsFree)));
        IoC.Get<IWorkspaceSelector>().Collection.Add(icons.Icons.Model.Collection.OfType<IIconSvg>().First(i => !i.IsFree));
        var export = icons.DetailViewModel.ExportViewModel;
        // Single fails the test unless exactly one SVG generator is offered.
        export.SelectedGenerator = export.Generators.OfType<SvgExportGenerator>().Single();
        var subscriptions = IoC.Get<ElrevoSubscriptionsViewModel>();
        try
        {
            // A monthly plan with no icon downloads left.
            subscriptions.Update(new Icons8SubscriptionsResponse
            {
                Docs = [new("1", "site", "active", "icons", "MONTH", false, false, false, false, false, false, false, false, false, true, false, false, 0, null,
                    [new("icons", "Icons", "", false, new(0, "USD"), false, 1, [new("icon", "download", false, 0)])])]
            });
            Assert.Equal(["0 icons downloads left"], subscriptions.AssetSubscriptions.Select(s => s.ToString()));
            icons.DetailViewModel.DownloadCommand.Execute(null);
            Assert.True(WaitUntil(() => MainViewModel.Locator.Dialog.Content is PayWallLimitOverViewModel));
        }
        finally
        {
            // Reset runs in finally, so a failed assertion does not leave the zero-limit plan in
            // place for later tests.
            subscriptions.Reset();
            window.Close();
        }
    }
}

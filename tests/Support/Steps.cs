using ZaldeTro.Contracts;
using ZaldeTro.Kit;

namespace ZaldeTro.Tests.Support;

/// <summary>Steps the tests share: waiting for the UI, a game folder, and the first admin signed up on the Kit's Sign in page.</summary>
public static class Steps
{
    public static async Task Until(Func<bool> done, int tries = 500)
    {
        for (var i = 0; i < tries && !done(); i++) await Task.Delay(20);
        Assert.True(done());
    }

    public static async Task Until(Func<Task<bool>> done)
    {
        for (var i = 0; i < 100 && !await done(); i++) await Task.Delay(100);
        Assert.True(await done());
    }

    /// <summary>A game folder under <paramref name="library"/> holding an executable.</summary>
    public static string MakeGame(string library, string folderName, string exe)
    {
        var folder = Path.Combine(library, folderName);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, exe), "binary");
        return folder;
    }

    /// <summary>The Kit as the app builds it, its first admin Ada created and signed in on the Sign in page.</summary>
    public static async Task<KitViewModel> SignUpOnKitAsync(AppHost host, string hubUrl, string email, string password)
    {
        var kit = host.Get<KitViewModel>();
        await kit.StartAsync();
        var page = (SignInViewModel)kit.Current!;
        page.ServerText = hubUrl;
        await page.ContinueCommand.ExecuteAsync(null);
        (page.Name, page.Email, page.Password, page.Confirm) = ("Ada", email, password, password);
        await page.CreateAdminCommand.ExecuteAsync(null);
        Assert.IsType<AccountsViewModel>(kit.Current);
        return kit;
    }
}

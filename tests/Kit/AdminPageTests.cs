/*
 * Drives the Kit's admin page as the hub's first admin. The tests add, edit and delete a user,
 * save two settings groups separately, and test a Home Assistant address that nobody listens on.
 * Each test gets a fresh hub and app host and opens the page through OpenAsAdminAsync.
 */
using System.Net;
using System.Net.Sockets;
using Avalonia.Headless.XUnit;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Kit;
using ZaldeTro.Tests.Support;

namespace ZaldeTro.Tests.Kit;

public class AdminPageTests
{
    private const string Password = "Ada-Pass-1234";

    [AvaloniaFact]
    public async Task A_user_is_added_edited_and_deleted()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        var page = await OpenAsAdminAsync(host, hub.Url);

        (page.Email, page.Name, page.Password, page.Confirm, page.MustChange) = ("bo@home.test", "Bo", "Bo-Pass-1234", "Bo-Pass-123", true);
        // The confirmation differs from the password by one character, so the create stops with
        // the mismatch error.
        await page.CreateCommand.ExecuteAsync(null);
        Assert.Equal(PasswordRules.Mismatch, page.Error);
        page.Confirm = "Bo-Pass-1234";
        await page.CreateCommand.ExecuteAsync(null);
        var bo = page.Users.Single(u => u.User.Email == "bo@home.test");

        page.EditCommand.Execute(bo);
        page.Name = "Bob";
        await page.UpdateCommand.ExecuteAsync(null);
        var bob = page.Users.Single(u => u.User.Id == bo.User.Id);
        Assert.Equal("Bob", bob.User.Name);
        Assert.True(bob.User.ShouldChangePassword);   // what the form did not change stays, the password too
        Assert.True((await host.Get<AuthService>().LoginAsync(hub.Url, "bo@home.test", "Bo-Pass-1234", default)).IsOk);

        await page.DeleteCommand.ExecuteAsync(bob);
        Assert.Equal(2, page.Users.Count);   // the first press only asks for a second
        await page.DeleteCommand.ExecuteAsync(bob);
        Assert.Equal("Ada", Assert.Single(page.Users).Label);
    }

    [AvaloniaFact]
    public async Task A_setting_is_saved_on_its_own_and_read_back()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        var page = await OpenAsAdminAsync(host, hub.Url);

        page.LoginMessage = "Welcome home";
        (page.Mqtt.Host, page.Mqtt.Port) = ("broker.home.test", "many");
        // The sign-in save succeeds on its own even though the MQTT port saved next is not a
        // number.
        await page.SaveSignInCommand.ExecuteAsync(null);
        Assert.Null(page.Error);
        await page.SaveMqttCommand.ExecuteAsync(null);
        Assert.Equal("The MQTT port must be a number.", page.Error);

        await page.ActivateAsync();
        Assert.Equal("Welcome home", page.LoginMessage);
        // After reloading, the sign-in message is there while the MQTT host comes back empty, so
        // the rejected MQTT save stored nothing.
        Assert.Equal("", page.Mqtt.Host);
    }

    [AvaloniaFact]
    public async Task A_Home_Assistant_test_against_an_address_that_does_not_answer_says_it_could_not_connect()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        var page = await OpenAsAdminAsync(host, hub.Url);
        // Port 0 lets the system pick a free port; stopping the listener at once leaves an address
        // where nothing answers.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var nobody = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        page.HomeAssistant.BaseUrl = nobody;
        await page.TestHomeAssistantCommand.ExecuteAsync(null);

        Assert.StartsWith($"Could not reach {nobody}", page.Error);
        // A failed test sets only the error, not a status.
        Assert.Null(page.Status);
    }

    // Ada, the hub's first admin, signed in on this PC through Core, and the page opened as her.
    private static async Task<AdminViewModel> OpenAsAdminAsync(AppHost host, string hubUrl)
    {
        await host.SignInAdminAsync(hubUrl, "ada@home.test", "Ada", Password);
        // The page is found among all registered Kit pages and loaded before use, and must load
        // without an error.
        var page = host.Get<IEnumerable<KitPage>>().OfType<AdminViewModel>().Single();
        await page.ActivateAsync();
        Assert.Null(page.Error);
        return page;
    }
}

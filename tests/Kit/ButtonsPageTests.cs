/*
 * Exercises the Kit's Buttons page against a hub with this PC linked as a device. It saves and
 * reloads a button, saves over a layout changed behind the page, presses buttons that run a local
 * program or target an unknown PC, adds a program from a file, and checks a device link that
 * drops. LinkedPc brings the app up to the open Buttons page, and Marker makes a program whose
 * only effect is a file named ran. Socket and SocketsInTurn feed DeviceConnection scripted links.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using Avalonia.Headless.XUnit;
using ZaldeTro.App.Shell;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Kit;
using ZaldeTro.Kit.Device;
using ZaldeTro.Tests.Support;
using static ZaldeTro.Tests.Support.Steps;

namespace ZaldeTro.Tests.Kit;

public class ButtonsPageTests
{
    private const string Password = "Ada-Pass-1234";

    [AvaloniaFact]
    public async Task A_button_is_saved_and_read_back()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        await using var pc = await LinkedPc.StartAsync(host, hub);
        var page = pc.Page;

        page.NewCommand.Execute(null);
        // A new button starts with exactly one step.
        var step = Assert.Single(page.Editor!.Steps);
        step.Kind.Value = "Put a PC to sleep";
        page.Editor.AddStepCommand.Execute(null);
        await page.SaveCommand.ExecuteAsync(null);
        Assert.Equal("Sleep must be the last step.", page.Error);   // the rules stop it before the hub

        step.Kind.Value = "Open an app";
        // Back to one step, with a title padded by spaces to show it gets trimmed.
        page.Editor.RemoveStepCommand.Execute(page.Editor.Steps[1]);
        (page.Editor.Title, page.Editor.Section, page.Editor.Width.Value) = (" Play on TV ", "Living room", "A whole row");
        await page.SaveCommand.ExecuteAsync(null);

        Assert.Null(page.Error);
        Assert.Null(page.Editor);
        var saved = (await host.Get<ButtonService>().GetLayoutAsync(pc.Admin, default)).Value!;
        var section = Assert.Single(saved.Sections);
        Assert.Equal("Living room", section.Title);
        var button = Assert.Single(section.Buttons);
        // The id is made from the trimmed title, and the width picked as a whole row is stored as
        // the full-width kind.
        Assert.Equal(("play_on_tv", "Play on TV", null, ButtonStepKinds.WidthFull, false),
            (button.Id, button.Title, button.Icon, button.Width, button.Hidden));
        Assert.Equal([new ButtonStep(ButtonStepKinds.OpenApp, pc.Id, DeviceProtocol.CartridgeAppId, pc.DisplayId)], button.Steps);

        await page.ActivateAsync();
        page.EditCommand.Execute(Assert.Single(Assert.Single(page.Sections).Buttons));
        var read = Assert.Single(page.Editor!.Steps);
        // Reloading from the hub gives back the saved title, step kind and app.
        Assert.Equal(("Play on TV", "Open an app", "Cartridge"), (page.Editor.Title, read.Kind.Value, read.App.Value));
    }

    [AvaloniaFact]
    public async Task A_save_over_a_layout_changed_elsewhere_reloads_it_and_then_saves()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        await using var pc = await LinkedPc.StartAsync(host, hub);
        var page = pc.Page;
        page.NewCommand.Execute(null);
        (page.Editor!.Title, page.Editor.Section) = ("Play on TV", "Room");

        var lights = new ButtonDef("lights", "Lights", null, null, false, [new ButtonStep(ButtonStepKinds.TvOff)]);
        // The layout is saved straight through the service, so the page's copy is now out of date.
        Assert.True((await host.Get<ButtonService>().SaveLayoutAsync(pc.Admin,
            new ButtonLayoutUpdate(0, [new ButtonSection("Room", [lights])]), default)).IsOk);
        await page.SaveCommand.ExecuteAsync(null);

        // The refused save reloads the page with the other button and keeps the editor open, so
        // pressing Save again succeeds.
        Assert.Contains("changed elsewhere", page.Error);
        Assert.Equal("Lights", Assert.Single(Assert.Single(page.Sections).Buttons).Button.Title);
        Assert.NotNull(page.Editor);

        await page.SaveCommand.ExecuteAsync(null);
        Assert.Null(page.Error);
        // The second save adds the new button after the one saved elsewhere instead of replacing
        // it.
        Assert.Equal(["Lights", "Play on TV"], Assert.Single(page.Sections).Buttons.Select(b => b.Button.Title));
    }

    [AvaloniaFact]
    public async Task Pressing_a_button_runs_its_local_app_and_ends_succeeded_and_one_for_an_unknown_PC_fails()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        await using var pc = await LinkedPc.StartAsync(host, hub);
        var app = (await host.Get<LocalAppStore>().AddFileAsync(Marker(host.Root), default)).App!;
        var buttons = host.Get<ButtonService>();
        // One button opens the marker program on this PC's first display; the other names a PC
        // that is not linked.
        Assert.True((await buttons.SaveLayoutAsync(pc.Admin, new ButtonLayoutUpdate(0, [new ButtonSection("", [
            new ButtonDef("run", "Run", null, null, false, [new ButtonStep(ButtonStepKinds.OpenApp, pc.Id, app.Id, pc.DisplayId)]),
            new ButtonDef("away", "Away", null, null, false, [new ButtonStep(ButtonStepKinds.OpenApp, "other-pc", "x", "y")]),
        ])]), default)).IsOk);
        await pc.Page.ActivateAsync();
        var rows = Assert.Single(pc.Page.Sections).Buttons;
        Assert.Equal($"Open marker on {pc.Name}, on {pc.DisplayName}", rows[0].Steps);

        await pc.Page.PressCommand.ExecuteAsync(rows[0]);

        Assert.Null(pc.Page.Error);
        Assert.Equal(OperationStates.Succeeded, pc.Page.Operation?.State);
        // The file left by the marker shows the program really ran.
        Assert.True(File.Exists(Path.Combine(host.Root, "ran")));

        await pc.Page.PressCommand.ExecuteAsync(rows[1]);

        Assert.Equal(OperationStates.Failed, pc.Page.Operation?.State);
        // A failed press copies the operation's message into the page error, and that message
        // names the unknown PC.
        Assert.Equal(pc.Page.Operation?.Message, pc.Page.Error);
        Assert.Contains("other-pc", pc.Page.Error);
    }

    [AvaloniaFact]
    public async Task Add_a_program_adds_it_to_this_PC_s_apps_and_the_hub_lists_it()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        await using var pc = await LinkedPc.StartAsync(host, hub);
        pc.Page.NewCommand.Execute(null);
        var step = pc.Page.Editor!.Steps.Single();

        await pc.Page.AddProgramAsync(step, Path.Combine(host.Root, "missing.exe"));
        // A path with no file behind it is refused and leaves the step on its earlier app.
        Assert.Equal("The file was not found on the PC.", pc.Page.Error);
        Assert.Equal("Cartridge", step.App.Value);

        await pc.Page.AddProgramAsync(step, Marker(host.Root));

        Assert.Null(pc.Page.Error);
        // The app takes its name from the file name without the extension, and the step now points
        // at the stored app's id.
        Assert.Equal("marker", step.App.Value);
        var added = Assert.Single(await host.Get<LocalAppStore>().ListAsync(default));
        Assert.Equal(added.Id, step.ToStep().AppId);
        // The hub hears of the new app later, so the test polls until this PC's entry lists it.
        await Until(async () => (await pc.ThisPcOnHubAsync())?.Apps.Any(a => a.Id == added.Id) == true);
    }

    [AvaloniaFact]
    public async Task A_link_that_drops_with_an_error_leaves_no_ping_running_into_the_next_link()
    {
        using var host = new AppHost();
        var next = new Socket(drops: false);
        // The first link drops with an error and the second stays open; the connection takes them
        // in this order.
        var sockets = new Queue<Socket>([new Socket(drops: true), next]);
        var connection = new DeviceConnection(new SocketsInTurn(sockets), host.Get<DeviceHelloBuilder>(),
            host.Get<DeviceCommandHandler>(), host.Get<DeviceStateSource>());
        var address = DeviceAgent.AddressOf("http://127.0.0.1:2284");

        await Assert.ThrowsAsync<WebSocketException>(() => connection.RunAsync(address, "t", TimeSpan.FromMilliseconds(10), default));
        using var later = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
        // The second run is given an hour and cancelled after 300 ms, so a ping on its link within
        // that time could only come from work the first run left going.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => connection.RunAsync(address, "t", TimeSpan.FromHours(1), later.Token));

        Assert.DoesNotContain(next.Sent, text => DeviceJson.Read(text)?.Type == DeviceProtocol.Ping);
    }

    private sealed class SocketsInTurn(Queue<Socket> sockets) : IDeviceSocketFactory
    {
        /// <summary>
        /// Hands out the queued links one per Create; a further Create would throw because the
        /// queue is empty.
        /// </summary>
        public IDeviceSocket Create() => sockets.Dequeue();
    }

    // A link that either drops with an error at its first read, or stays open until the caller gives up.
    private sealed class Socket(bool drops) : IDeviceSocket
    {
        public ConcurrentQueue<string> Sent { get; } = new();
        public Task ConnectAsync(Uri address, string token, CancellationToken ct) => Task.CompletedTask;
        public Task SendAsync(string text, CancellationToken ct) { Sent.Enqueue(text); return Task.CompletedTask; }
        public Task CloseAsync(CancellationToken ct) => Task.CompletedTask;
        public async Task<string?> ReceiveAsync(CancellationToken ct)
        {
            if (drops) throw new WebSocketException(WebSocketError.ConnectionClosedPrematurely);
            // Waits until the caller cancels; the delay then throws, so the null return is never
            // reached.
            await Task.Delay(Timeout.Infinite, ct);
            return null;
        }
        public void Dispose() { }
    }

    // A program that leaves a file beside itself when it runs.
    private static string Marker(string folder)
    {
        var program = Path.Combine(folder, "marker.exe");
        // A shell script that creates ran next to itself, made executable for its owner; setting
        // Unix file modes works only on Unix-like systems.
        File.WriteAllText(program, "#!/bin/sh\ntouch \"$(dirname \"$0\")/ran\"\n");
        File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return program;
    }

    /// <summary>The app's window and Kit, its first admin signed in on the Sign in page, its device link online on the hub, the Buttons page open.</summary>
    private sealed class LinkedPc(AppHost host, ButtonsViewModel page, Account admin, string id) : IAsyncDisposable
    {
        public ButtonsViewModel Page { get; } = page;
        public Account Admin { get; } = admin;
        public string Id { get; } = id;
        public string Name => host.Get<DeviceIdentity>().Name;
        public string DisplayId => host.Get<IDevicePlatform>().Displays()[0].Id;
        public string DisplayName => Page.Catalog.DisplayNames(Name)[0];

        public static async Task<LinkedPc> StartAsync(AppHost host, HubStandIn hub)
        {
            host.Get<ShellWindow>();   // the displays are the window's screens
            var kit = await SignUpOnKitAsync(host, hub.Url, "ada@home.test", Password);
            // Signing up makes this account the first admin, and the profile selection returns it
            // as the current account.
            var admin = (await host.Get<ProfileSelection>().CurrentAccountAsync(default))!;

            await host.Get<DeviceHost>().StartAsync(default);
            var pc = new LinkedPc(host, kit.VisiblePages.OfType<ButtonsViewModel>().Single(), admin,
                await host.Get<DeviceIdentity>().GetIdAsync(default));
            // Waits until the hub reports this PC online before opening the page, so button steps
            // can reach it.
            await Until(async () => (await pc.ThisPcOnHubAsync())?.Online == true);
            await kit.GoAsync(pc.Page);
            Assert.Null(pc.Page.Error);
            return pc;
        }

        public async Task<DeviceInfo?> ThisPcOnHubAsync() =>
            (await host.Get<ButtonService>().DevicesAsync(Admin, default)).Value?.FirstOrDefault(d => d.Id == Id);

        /// <summary>
        /// Stops the device link that StartAsync started.
        /// </summary>
        public async ValueTask DisposeAsync() => await host.Get<DeviceHost>().StopAsync();
    }
}

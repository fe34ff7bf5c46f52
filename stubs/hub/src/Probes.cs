// Stand-in for the hub server's connection tests (shared/HUB.md §1.2 rows 25-27), not the real one: they really try
// the address they are given - Home Assistant over its REST API, an MQTT broker with a CONNECT packet - with a short
// time limit, and say what happened.
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using ZaldeTro.Contracts;

namespace ZaldeTro.Hub;

public static class Probes
{
    private static readonly TimeSpan Limit = TimeSpan.FromSeconds(5);

    private static readonly HttpClient Web = new(new SocketsHttpHandler { UseProxy = false, ConnectTimeout = Limit })
    {
        Timeout = Limit,
    };

    public static bool IsWebAddress(string address) =>
        Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https";

    public static async Task<ConnectionTestResult> TestHomeAssistantAsync(HomeAssistantConfig config, CancellationToken ct)
    {
        var (ok, message, _) = await AskHomeAssistantAsync(config, "/api/", ct);
        return new ConnectionTestResult(ok, message);
    }

    /// <summary>The TVs (media players) Home Assistant has and the inputs of the chosen one, when it can be reached.</summary>
    public static async Task<HomeAssistantChoices> HomeAssistantChoicesAsync(HomeAssistantConfig config, CancellationToken ct)
    {
        var (ok, message, body) = await AskHomeAssistantAsync(config, "/api/states", ct);
        if (!ok) return new HomeAssistantChoices(message, [], []);
        try
        {
            using var states = JsonDocument.Parse(body!);
            var players = states.RootElement.EnumerateArray()
                .Where(e => e.TryGetProperty("entity_id", out var id) && id.GetString()?.StartsWith("media_player.") == true)
                .ToList();
            var tvs = players.Select(p => new HaEntityChoice(p.GetProperty("entity_id").GetString()!,
                Attribute(p, "friendly_name")?.GetString() ?? p.GetProperty("entity_id").GetString()!)).ToList();
            var chosen = players.Where(p => string.IsNullOrEmpty(config.TvEntityId) || p.GetProperty("entity_id").GetString() == config.TvEntityId);
            var inputs = chosen.SelectMany(p => Attribute(p, "source_list") is { ValueKind: JsonValueKind.Array } list
                ? list.EnumerateArray().Select(s => s.GetString() ?? "") : []).Where(s => s.Length > 0).Distinct().ToList();
            return new HomeAssistantChoices(tvs.Count == 0 ? "Home Assistant has no media players." : null, tvs, inputs);
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException or KeyNotFoundException)
        {
            return new HomeAssistantChoices($"{config.BaseUrl} answered, but not with Home Assistant's list of entities.", [], []);
        }
    }

    private static JsonElement? Attribute(JsonElement entity, string name) =>
        entity.TryGetProperty("attributes", out var attributes) && attributes.ValueKind == JsonValueKind.Object &&
        attributes.TryGetProperty(name, out var value) ? value : null;

    private static async Task<(bool Ok, string Message, string? Body)> AskHomeAssistantAsync(
        HomeAssistantConfig config, string path, CancellationToken ct)
    {
        if (!IsWebAddress(config.BaseUrl))
            return (false, "Enter the Home Assistant address, for example http://homeassistant.local:8123.", null);
        var address = config.BaseUrl.TrimEnd('/');
        using var request = new HttpRequestMessage(HttpMethod.Get, address + path);
        if (config.Token is { Length: > 0 })
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
        try
        {
            using var response = await Web.SendAsync(request, ct);
            var body = await response.Content.ReadAsStringAsync(ct);
            return (int)response.StatusCode switch
            {
                >= 200 and < 300 => (true, $"Connected to Home Assistant at {address}.", body),
                401 or 403 => (false, $"{address} is reachable but refused the access token (HTTP {(int)response.StatusCode}).", null),
                404 => (false, $"{address} is reachable but has no Home Assistant API (HTTP 404).", null),
                var status => (false, $"{address} answered HTTP {status}.", null),
            };
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            return (false, $"{address} did not answer within {Limit.TotalSeconds:0} seconds.", null);
        }
        catch (HttpRequestException e)
        {
            return (false, $"Could not reach {address}: {e.Message}", null);
        }
    }

    /// <summary>Connects to the broker (over TLS when asked), sends an MQTT 3.1.1 CONNECT and reads the CONNACK.</summary>
    public static async Task<ConnectionTestResult> TestMqttAsync(MqttConfig config, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(config.Host))
            return new(false, "Enter the MQTT broker's host name.");
        if (config.Port is < 1 or > 65535)
            return new(false, "The MQTT port must be between 1 and 65535.");
        var where = $"{config.Host}:{config.Port}";
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
        limit.CancelAfter(Limit);
        try
        {
            using var client = new TcpClient();
            await client.ConnectAsync(config.Host, config.Port, limit.Token);
            Stream stream = client.GetStream();
            if (config.UseTls)
            {
                var tls = new SslStream(stream);
                await tls.AuthenticateAsClientAsync(new SslClientAuthenticationOptions { TargetHost = config.Host }, limit.Token);
                stream = tls;
            }
            await stream.WriteAsync(Connect(config), limit.Token);
            var answer = new byte[4];
            await stream.ReadExactlyAsync(answer, limit.Token);
            if (answer[0] != 0x20 || answer[1] != 0x02)
                return new(false, $"{where} answered, but not as an MQTT broker.");
            await stream.WriteAsync(new byte[] { 0xE0, 0x00 }, limit.Token);   // DISCONNECT
            return answer[3] switch
            {
                0 => new(true, $"Connected to the MQTT broker at {where}" + (config.UseTls ? " over TLS." : ".")),
                1 => new(false, $"The broker at {where} does not accept MQTT 3.1.1."),
                2 => new(false, $"The broker at {where} refused the client id."),
                3 => new(false, $"The broker at {where} is unavailable."),
                4 => new(false, $"The broker at {where} refused the user name or password."),
                5 => new(false, $"The broker at {where} says this client is not authorised."),
                var code => new(false, $"The broker at {where} refused the connection (code {code})."),
            };
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            return new(false, $"{where} did not answer within {Limit.TotalSeconds:0} seconds.");
        }
        catch (Exception e) when (e is SocketException or IOException or System.Security.Authentication.AuthenticationException)
        {
            return new(false, $"Could not connect to {where}: {e.Message}");
        }
    }

    private static byte[] Connect(MqttConfig config)
    {
        var body = new List<byte>();
        void Text(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            body.Add((byte)(bytes.Length >> 8));
            body.Add((byte)bytes.Length);
            body.AddRange(bytes);
        }

        var user = config.Username is { Length: > 0 };
        var password = user && config.Password is { Length: > 0 };
        Text("MQTT");
        body.Add(4);                                                           // protocol level 3.1.1
        body.Add((byte)(0x02 | (user ? 0x80 : 0) | (password ? 0x40 : 0)));  // clean session, credentials
        body.AddRange([0, 30]);                                                // keep-alive seconds
        Text("zaldetrohubtest" + Convert.ToHexStringLower(System.Security.Cryptography.RandomNumberGenerator.GetBytes(4)));
        if (user) Text(config.Username);
        if (password) Text(config.Password);

        var packet = new List<byte> { 0x10 };
        for (var left = body.Count; ;)
        {
            var digit = (byte)(left % 128);
            left /= 128;
            packet.Add(left > 0 ? (byte)(digit | 0x80) : digit);
            if (left == 0) break;
        }
        packet.AddRange(body);
        return [.. packet];
    }
}

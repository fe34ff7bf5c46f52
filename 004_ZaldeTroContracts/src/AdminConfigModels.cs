using System.Collections.Generic;

namespace ZaldeTro.Contracts;

/// <summary>
/// OAuth (OIDC) configuration.
/// </summary>
public record OauthConfig(
    bool Enabled = false,
    string IssuerUrl = "",
    string ClientId = "",
    string ClientSecret = "",
    string Scope = "openid email profile",
    string ButtonText = OauthConfig.DefaultButtonText,
    bool AutoRegister = true,
    bool AutoLaunch = false,
    string SigningAlgorithm = "RS256",
    string ProfileSigningAlgorithm = "none",
    string RoleClaim = "ralnodor_role",
    bool MobileOverrideEnabled = false,
    string MobileRedirectUri = "",
    string TokenEndpointAuthMethod = OauthConfig.PostAuth,
    int Timeout = 30000)
{
    /// <summary>Placeholder of eight asterisks that stands in for the real client secret.</summary>
    public const string SecretMask = "********";

    public const string DefaultButtonText = "Login with OAuth";
    public const string PostAuth = "client_secret_post";
    public const string BasicAuth = "client_secret_basic";
}

public record ServerSettings(string LoginPageMessage);

/// <summary>
/// Home Assistant smart-home credentials. WakeButtons is a name→MAC map of wake buttons;
/// null means no buttons are configured.
/// </summary>
public record HomeAssistantConfig(
    bool Enabled = false,
    string BaseUrl = "",
    string Token = "",
    string TvEntityId = "",
    string TvInput = "PC",
    string WakeBroadcastAddress = "255.255.255.255",
    Dictionary<string, string>? WakeButtons = null);

/// <summary>
/// MQTT broker settings.
/// </summary>
public record MqttConfig(
    bool Enabled = false,
    string Host = "",
    int Port = 1883,
    bool UseTls = false,
    string Username = "",
    string Password = "",
    string DiscoveryPrefix = "homeassistant");

public record ConnectionTestResult(bool Ok, string Message);

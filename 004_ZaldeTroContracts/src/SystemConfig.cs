namespace ZaldeTro.Contracts;

public record SystemConfig(PasswordLoginConfig PasswordLogin, OauthConfig Oauth, ServerSettings Server)
{
    // The record's own synthesized constructor (3-arg above) can't carry defaults;
    // without this, adding a field would have to touch every construction site.
    public HomeAssistantConfig HomeAssistant { get; init; } =
        new(false, "", "", "", "PC", "255.255.255.255", null);

    /// <summary>Off by default. The port defaults to
    /// 1883 (standard unencrypted MQTT).</summary>
    public MqttConfig Mqtt { get; init; } =
        new(false, "", 1883, false, "", "", "homeassistant");

    /// <summary>The app's own shipped default — PasswordLogin on, OAuth off.</summary>
    public static SystemConfig Default { get; } = new(new(true),
        new(false, "", "", "", "openid email profile", OauthConfig.DefaultButtonText, true, false, "RS256", "none",
            "ralnodor_role", false, "", OauthConfig.PostAuth, 30000),
        new(string.Empty));
}

public record PasswordLoginConfig(bool Enabled);

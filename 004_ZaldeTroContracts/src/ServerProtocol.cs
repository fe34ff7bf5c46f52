namespace ZaldeTro.Contracts;

/// <summary>What the server offers, so the app can tailor the login screen.</summary>
public record ServerFeatures(bool PasswordLogin, bool Oauth, bool OauthAutoLaunch);

public record ServerConfig(bool IsInitialized, string OauthButtonText, string LoginPageMessage);

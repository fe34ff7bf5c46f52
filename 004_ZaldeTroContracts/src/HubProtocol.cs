#pragma warning disable CS1591 // Contracts are self-describing wire DTOs; no per-member XML required.

namespace ZaldeTro.Contracts;

public record PlayGroupMember(Guid UserId, string Name);
/// <summary>
/// Record equality on this type compares the two list properties by reference, so two instances
/// holding equal members in different list objects are not equal.
/// </summary>
public record PlayGroupInfo(Guid Id, IReadOnlyList<PlayGroupMember> Members, IReadOnlyList<HouseholdPlaythrough> Playthroughs);

/// <summary>Route families and header names shared between the hub and its clients.</summary>
public static class HubProtocol
{
    /// <summary>
    /// Const values are copied into every assembly that reads them, so changing any header, query
    /// key or route here needs the clients and the hub rebuilt together.
    /// </summary>
    public const string ContentSha256Header = "X-Content-SHA256";
    public const string ContentHashHeader = "X-Content-Hash";
    public const string DeviceHeader = "X-Device";
    public const string RevisionHeader = "X-Revision";
    /// <summary>
    /// HTTP header names match case-insensitively, so the lowercase spelling still matches however
    /// a client capitalises it.
    /// </summary>
    public const string UserTokenHeader = "x-ralnodor-user-token";
    public const string BaseRevisionQuery = "baseRevision";
    public const string NameQuery = "name";
    public const string FromQuery = "from";
    public const string FromRevisionQuery = "fromRevision";
    public const string SelectQuery = "select";
    /// <summary>PlayGroup selection query (?group=&lt;guid&gt;).</summary>
    public const string GroupQuery = "group";
    /// <summary>
    /// Goes in front of the token in a standard Authorization header value, as in "Bearer abc".
    /// </summary>
    public const string BearerScheme = "Bearer";
    public const string BinaryContentType = "application/octet-stream";

    public const string HealthRoute = "/healthz";
    public const string ApiRoot = "/api";
    public const string WellKnownRoute = "/.well-known/zaldetro";
    /// <summary>
    /// ApiRoot + "/server/ping" folds to the constant "/api/server/ping"; every ApiRoot-based const
    /// below is built the same way.
    /// </summary>
    public const string PingRoute = ApiRoot + "/server/ping";
    public const string FeaturesRoute = ApiRoot + "/server/features";
    public const string ServerConfigRoute = ApiRoot + "/server/config";

    public const string AdminSignUpRoute = ApiRoot + "/auth/admin-sign-up";
    public const string LoginRoute = ApiRoot + "/auth/login";
    public const string ValidateTokenRoute = ApiRoot + "/auth/validateToken";
    public const string LogoutRoute = ApiRoot + "/auth/logout";
    public const string ChangePasswordRoute = ApiRoot + "/auth/change-password";
    public const string PinLoginRoute = ApiRoot + "/auth/pin-login";

    public const string OauthAuthorizeRoute = ApiRoot + "/oauth/authorize";
    public const string OauthCallbackRoute = ApiRoot + "/oauth/callback";
    public const string OauthLinkRoute = ApiRoot + "/oauth/link";
    public const string OauthUnlinkRoute = ApiRoot + "/oauth/unlink";
    public const string OauthMobileRedirectRoute = ApiRoot + "/oauth/mobile-redirect";
    public const string AdminOauthUnlinkAllRoute = ApiRoot + "/admin/oauth/unlink-all";

    /// <summary>Redirect URI for the in-app OAuth broker.</summary>
    public const string AppRedirectUri = "app.zaldetro:///oauth-callback";

    /// <summary>Path the loopback in-app broker serves its OAuth callback on.</summary>
    public const string LoopbackCallbackPath = "/oauth-callback";

    public const string MeRoute = ApiRoot + "/users/me";
    public const string MyPinRoute = ApiRoot + "/users/me/pin";
    public const string AdminUsersRoute = ApiRoot + "/admin/users";
    /// <summary>
    /// A Guid interpolates in its default hyphenated form, so an id gives "/api/admin/users/"
    /// followed by 36 characters.
    /// </summary>
    public static string AdminUserRoute(Guid id) => $"{AdminUsersRoute}/{id}";
    public static string AdminUserPinRoute(Guid id) => $"{AdminUsersRoute}/{id}/pin";

    public const string SessionsRoute = ApiRoot + "/sessions";
    public const string CurrentSessionRoute = ApiRoot + "/sessions/current";
    public static string SessionRoute(Guid id) => $"{SessionsRoute}/{id}";

    public const string SystemConfigRoute = ApiRoot + "/system-config";
    public const string ProfileRoute = ApiRoot + "/profile";

    public const string PlaythroughsRoute = ApiRoot + "/playthroughs";
    public const string GamesRoute = ApiRoot + "/games";
    /// <summary>
    /// gameId is concatenated as given, with no escaping, so it must already be a single valid path
    /// segment; the gameId, buttonId and operationId helpers below work the same way.
    /// </summary>
    public static string GamePlaythroughsRoute(string gameId) => GamesRoute + "/" + gameId + "/playthroughs";
    public static string SelectPlaythroughRoute(string gameId) => GamesRoute + "/" + gameId + "/playthroughs/current";
    public static string BranchRoute(string gameId, Guid branchId) => $"{GamesRoute}/{gameId}/branches/{branchId}";
    public static string PlaythroughRoute(Guid id) => $"{PlaythroughsRoute}/{id}";
    public static string PlaythroughVersionsRoute(Guid id) => $"{PlaythroughsRoute}/{id}/versions";
    /// <summary>
    /// For revision 3 this yields "/api/playthroughs/{id}/versions/3", the same path
    /// PlaythroughLatestRoute uses with "latest" in place of the number.
    /// </summary>
    public static string PlaythroughVersionRoute(Guid id, int revision) => $"{PlaythroughsRoute}/{id}/versions/{revision}";
    public static string PlaythroughLatestRoute(Guid id) => $"{PlaythroughsRoute}/{id}/versions/latest";
    public static string PlaythroughPlayRoute(Guid id) => $"{PlaythroughsRoute}/{id}/play";

    public const string PlayHistoryRoute = ApiRoot + "/play-history";
    public static string PlayHistoryGameRoute(string gameId) => PlayHistoryRoute + "/" + gameId;

    public const string HouseholdRoute = ApiRoot + "/household";
    public static string HouseholdVersionsRoute(Guid id) => $"{HouseholdRoute}/playthroughs/{id}/versions";
    /// <summary>
    /// Built on HouseholdVersionsRoute rather than repeating the prefix, so the versions,
    /// single-version and latest routes stay in step if that prefix changes.
    /// </summary>
    public static string HouseholdVersionRoute(Guid id, int revision) => $"{HouseholdVersionsRoute(id)}/{revision}";
    public static string HouseholdLatestRoute(Guid id) => HouseholdVersionsRoute(id) + "/latest";
    public static string HouseholdCopyRoute(Guid id) => $"{HouseholdRoute}/playthroughs/{id}/copy";

    public const string GroupsRoute = ApiRoot + "/groups";
    public const string DevicesRoute = ApiRoot + "/devices";
    public const string DevicesConnectRoute = ApiRoot + "/devices/connect";

    public const string ButtonsRoute = ApiRoot + "/buttons";
    public static string ButtonPressRoute(string buttonId) => ButtonsRoute + "/" + buttonId + "/press";
    public const string AdminButtonsRoute = ApiRoot + "/admin/buttons";

    public const string OperationsRoute = ApiRoot + "/operations";
    public static string OperationRoute(string operationId) => OperationsRoute + "/" + operationId;

    public const string TelevisionRoute = ApiRoot + "/television";
    public const string TelevisionOnRoute = ApiRoot + "/television/on";
    public const string TelevisionOffRoute = ApiRoot + "/television/off";
    public const string TelevisionInputsRoute = ApiRoot + "/television/inputs";
    public const string TelevisionPlayersRoute = ApiRoot + "/television/players";

    public const string AdminHomeAssistantChoicesRoute = ApiRoot + "/admin/home-assistant/choices";
    public const string AdminHomeAssistantTestRoute = ApiRoot + "/admin/home-assistant/test";
    public const string AdminMqttTestRoute = ApiRoot + "/admin/mqtt/test";
    /// <summary>
    /// Keeps the literal {deviceId} placeholder in route-pattern form; AdminDeviceAppsRoute below
    /// yields the matching concrete path.
    /// </summary>
    public const string AdminDeviceAppsTemplate = ApiRoot + "/admin/devices/{deviceId}/apps";
    public static string AdminDeviceAppsRoute(string deviceId) =>
        ApiRoot + "/admin/devices/" + Uri.EscapeDataString(deviceId) + "/apps";
}
/// <summary>The console profile Revision-N API.</summary>
public record Profile(string Id, string Name, int Revision);
/// <summary>
/// Carries the new name plus a BaseRevision, the int that pairs with Profile.Revision and the
/// baseRevision query key.
/// </summary>
public record ProfileUpdate(string Name, int BaseRevision);

/// <summary>Per-user summary of play time for a game.</summary>
public record GamePlayInfo(string GameId, long TotalSeconds, DateTimeOffset LastPlayed, int Revision);
/// <summary>
/// The same shape as GamePlayInfo without GameId, which the route supplies, and with BaseRevision
/// in place of Revision; TotalSeconds is a long count of seconds.
/// </summary>
public record GamePlayUpdate(long TotalSeconds, DateTimeOffset LastPlayed, int BaseRevision);
#pragma warning restore CS1591

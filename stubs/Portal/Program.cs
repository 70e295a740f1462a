// Stand-in for the portal's servers under https://services.<domain>/servicehosts/, which can't be
// had here: the OAuth2 authority (connect/token, connect/userinfo, connect/revocation) and the
// oneclick API's alternate credentials. The client and the users come from appsettings.json;
// tokens and secrets live in memory. stubs/with-portal starts it for services.local.example.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

var app = WebApplication.CreateBuilder(args).Build();
var settings = app.Configuration;
var users = settings.GetSection("Users").Get<User[]>();
var accessTokens = new ConcurrentDictionary<string, User>();
var refreshTokens = new ConcurrentDictionary<string, User>();
var secrets = new ConcurrentDictionary<string, string>();

IResult Error(string error, string description = null) =>
    Results.BadRequest(new { error, error_description = description });

string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

IResult Issue(User user, bool offline)
{
    var accessToken = NewToken();
    accessTokens[accessToken] = user;
    string refreshToken = null;
    if (offline)
    {
        refreshToken = NewToken();
        refreshTokens[refreshToken] = user;
    }

    // Expires_in is only reported: this stub never drops an access token when that lifetime ends,
    // so Bearer accepts it until revoked, whereas an OAuth2 authority stops honouring an access
    // token once its lifetime has passed.
    return Results.Json(new
    {
        access_token = accessToken,
        refresh_token = refreshToken,
        expires_in = settings.GetValue<int>("ExpiresIn"),
        token_type = "Bearer"
    });
}

async Task<IFormCollection> ClientForm(HttpRequest request)
{
    var form = await request.ReadFormAsync();
    return form["client_id"] == settings["Client:Id"] && form["client_secret"] == settings["Client:Secret"]
        ? form
        : null;
}

User Bearer(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && accessTokens.TryGetValue(header.Substring(7), out var user) ? user : null;
}

app.MapPost("/servicehosts/authority/connect/token", async (HttpRequest request) =>
{
    var form = await ClientForm(request);
    if (form == null)
        return Error("invalid_client");

    switch (form["grant_type"].ToString())
    {
        case "password":
            var user = users.FirstOrDefault(u =>
                form["username"] == $"{u.Url}\\{u.ClientNumber}\\{u.UserName}" && form["password"] == u.Password);
            return user == null
                ? Error("invalid_grant", "invalid username or password")
                : Issue(user, form["scope"].ToString().Split(' ').Contains("offline_access"));
        case "refresh_token":
            return refreshTokens.TryRemove(form["refresh_token"].ToString(), out var owner)
                ? Issue(owner, true)
                : Error("invalid_grant", "unknown refresh token");
        default:
            return Error("unsupported_grant_type");
    }
});

app.MapGet("/servicehosts/authority/connect/userinfo", (HttpRequest request) =>
{
    var user = Bearer(request);
    return user == null
        ? Results.Unauthorized()
        : Results.Json(new Dictionary<string, string>
        {
            ["sub"] = user.MemberGuid,
            ["http://claims.dorrinex.de/memberguid"] = user.MemberGuid,
            ["http://claims.dorrinex.de/organizationguid"] = user.OrganizationGuid,
            ["http://claims.dorrinex.de/membertype"] = user.MemberType,
            ["http://claims.dorrinex.de/membername"] = user.MemberName
        });
});

app.MapPost("/servicehosts/authority/connect/revocation", async (HttpRequest request) =>
{
    var form = await ClientForm(request);
    if (form == null)
        return Error("invalid_client");
    if (!new[] { "", "access_token", "refresh_token" }.Contains(form["token_type_hint"].ToString()))
        return Error("unsupported_token_type");

    refreshTokens.TryRemove(form["token"].ToString(), out _);
    accessTokens.TryRemove(form["token"].ToString(), out _);
    return Results.Ok();
});

const string AlternateCredential = "/servicehosts/oneclick/api/network/members/{memberId}/alternatecredentials/{clientName}";

app.MapGet(AlternateCredential, (HttpRequest request, string memberId, string clientName) =>
    Bearer(request) == null ? Results.Unauthorized()
    : secrets.TryGetValue($"{memberId}/{clientName}", out var secret) ? Results.Json(secret)
    : Results.NotFound());

app.MapPost(AlternateCredential, async (HttpRequest request, string memberId, string clientName) =>
{
    if (Bearer(request) == null)
        return Results.Unauthorized();

    using var body = await JsonDocument.ParseAsync(request.Body);
    secrets[$"{memberId}/{clientName}"] = body.RootElement.GetProperty("Secret").GetString();
    return Results.Ok();
});

app.Run();

record User(string MemberGuid, string OrganizationGuid, string MemberType, string MemberName,
    string Url, string ClientNumber, string UserName, string Password);

namespace ZalleRo.Client.Core.Config;

/// <summary>
/// The single place the client's server hub URL lives.
/// </summary>
public static class ServerEndpoint
{
    /// <summary>Default hub URL.</summary>
    public const string DefaultUrl = "https://server.zallero.example/hub";

    /// <summary>Resolves the hub URL from the <c>ZALLERO_SERVER_URL</c> environment variable
    /// (falling back to the built-in default); the lookup is injected so tests stay
    /// deterministic.</summary>
    public static string Resolve(Func<string, string?> getEnvironmentVariable)
    {
        var url = getEnvironmentVariable("ZALLERO_SERVER_URL");
        // An unset, empty or whitespace-only variable uses the built-in URL.
        return string.IsNullOrWhiteSpace(url) ? DefaultUrl : url.Trim();
    }
}

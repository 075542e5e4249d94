// Stand-in for the LMP licence asset's shared settings (global static class LMP_variables, named by a
// `using static` line in AddLicenseToUser.cs). The licence server's address and the admin screen's product
// and user data are settings here: environment variables LMP_SERVER_URL (default: a port on 127.0.0.1 that
// nothing listens on, so every licence-server call is refused; an address not on 127.0.0.1 is not taken) and
// LMP_DATA (a JSON file, none by default).
using System;

public static class LMP_variables
{
    internal static string ServerUrl
        => Environment.GetEnvironmentVariable("LMP_SERVER_URL") is string url && Uri.TryCreate(url, UriKind.Absolute, out var uri)
            && uri.Host == "127.0.0.1" ? url : "http://127.0.0.1:9/";

    internal static string DataFile => Environment.GetEnvironmentVariable("LMP_DATA") ?? "";
}

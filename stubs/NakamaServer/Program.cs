// Stand-in for the Nakama server with the game's modules: dotnet run --project stubs/NakamaServer -- --host 127.0.0.1 --port 7350
using NakamaServer;

string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

await using var server = await NakamaStandIn.StartAsync(Arg("--host", "127.0.0.1"), int.Parse(Arg("--port", "7350")));
server.State.TokenLifetime = TimeSpan.FromSeconds(double.Parse(Arg("--token-expiry-sec", server.State.TokenLifetime.TotalSeconds.ToString())));
Console.WriteLine($"listening on http://{server.Host}:{server.Port}");
await server.WaitForShutdownAsync();

// Stand-in for the content server and licence server named by the scripts; not the real ones.
// Usage: dotnet run --project stubs/Server -- <port> <folder>
namespace StandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length < 2) { Console.Error.WriteLine("usage: Server <port> <folder>"); Environment.Exit(2); }
        var server = new StandInServer(args[1], int.Parse(args[0]));
        Console.WriteLine($"Stand-in content/licence server listening on http://127.0.0.1:{server.Port}/ serving {Path.GetFullPath(args[1])}");
        Thread.Sleep(Timeout.Infinite);
    }
}

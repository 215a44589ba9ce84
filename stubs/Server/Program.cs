// Stand-in for the launcher's API server: entry point for `dotnet run --project stubs/Server`.
namespace RMLauncher.Server;

internal static class Program
{
    private static void Main(string[] args) => StandIn.Build(args).Run();
}

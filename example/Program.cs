using System;

/// <summary>
/// Starts the game: dotnet run --project example [save-file]. Each line of standard input is a tap,
/// after which one frame runs and the screen is printed.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Console.WriteLine(Host.Boot(args.Length > 0 ? args[0] : null));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Host.Run(line));
        }
    }
}

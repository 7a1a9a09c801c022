using System;
using System.Linq;

/// <summary>
/// Reads the arguments the game was started with.
/// </summary>
public static class CommandLineHelper
{
    /// <summary>
    /// True when the game was started with the argument, written with or without leading dashes
    /// ("-testclient" or "testclient").
    /// </summary>
    public static bool HasCommandlineArgument(string name)
    {
        return Environment.GetCommandLineArgs().Skip(1).Any(arg => arg.TrimStart('-') == name);
    }
}

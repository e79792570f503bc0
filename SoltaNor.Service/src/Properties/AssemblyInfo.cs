using System.Runtime.CompilerServices;

// The tests drive ConsoleCore and StartupSettings as Program does.
[assembly: InternalsVisibleTo("SoltaNor.Tests")]

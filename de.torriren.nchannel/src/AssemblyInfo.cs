using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("NChannel")]
[assembly: AssemblyDescription("A .NET framework library for IO channel management")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Labs")]
[assembly: AssemblyProduct("NChannel")]
[assembly: AssemblyCopyright("Copyright ©  2010+")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyVersion("0.1.0.0")]
[assembly: AssemblyFileVersion("0.1.0.0")]

[assembly: InternalsVisibleTo("NChannelTest")]

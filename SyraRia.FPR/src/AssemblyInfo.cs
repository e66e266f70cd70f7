using System.Reflection;
using System.Runtime.CompilerServices;

// The update check (ApplicationShell.CheckAndUpdateTS) compares the offered version with this one.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("SyraRia.Tests")]

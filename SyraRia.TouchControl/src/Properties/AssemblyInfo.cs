using System.Runtime.CompilerServices;

// The tests drive the program's internal classes (TouchControlTransaction, QuickLaunch, ...).
[assembly: InternalsVisibleTo("SyraRia.Tests")]

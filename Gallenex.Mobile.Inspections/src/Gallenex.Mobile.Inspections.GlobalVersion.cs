using System.Reflection;

[assembly: AssemblyVersion("2.6.0.22")]

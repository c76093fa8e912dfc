using System.Reflection;

[assembly: AssemblyCompany("Torritix Inc.")]
[assembly: AssemblyFileVersion("5.1.0.6375")]
[assembly: AssemblyInformationalVersion("5.1.0.6375")]
[assembly: AssemblyProduct("Quick Connect for Active Directory")]
[assembly: AssemblyVersion("1.0.0.0")]

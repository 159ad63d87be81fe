using System.Reflection;
using System.Windows;

[assembly: AssemblyTitle("EvriNia")]
[assembly: AssemblyProduct("EvriNia")]
[assembly: AssemblyCopyright("Copyright © EvriNia")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: AssemblyInformationalVersion("1.0.0")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// Stand-in for the Extended WPF Toolkit 1.x (not served by NuGet): the default styles live in Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

using System.Windows;

// Generic.xaml under Themes holds the default styles of the controls; there are no theme-specific dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

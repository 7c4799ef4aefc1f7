using System.Windows;

// the default styles of the kit's controls are in Themes/Generic.xaml of this assembly
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

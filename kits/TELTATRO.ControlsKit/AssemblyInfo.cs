using System.Windows;

// the default style of ProgressBar is in Themes/Generic.xaml of this assembly
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

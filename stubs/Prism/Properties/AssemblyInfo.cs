// Stand-in for Prism (not served here): lets XAML reach Prism.Regions as xmlns:prism="http://prismlibrary.com/".
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

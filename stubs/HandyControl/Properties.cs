// Stand-in for HandyControl (not served by any registry reachable here): XAML namespace mapping for xmlns:hc.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
[assembly: XmlnsPrefix("https://handyorg.github.io/handycontrol", "hc")]

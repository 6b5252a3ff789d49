// Stand-in for Xamarin.CommunityToolkit: the XAML namespace http://xamarin.com/schemas/2020/toolkit
// and the CLR namespaces the app imports (a namespace exists in an assembly only with a type in it,
// hence the empty markers for the ones whose types the app does not use).
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Converters")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]

namespace Xamarin.CommunityToolkit.Helpers { internal static class NamespaceMarker { } }
namespace Xamarin.CommunityToolkit.ObjectModel { internal static class NamespaceMarker { } }

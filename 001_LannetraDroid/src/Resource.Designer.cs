#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("Lannetra.Droid.Resource", IsApplication=true)]

namespace Lannetra.Droid
{
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.1.99.62")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591

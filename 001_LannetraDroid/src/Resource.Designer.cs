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
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7F010000
			public const int ic_initial_logo = 2130771968;
			
			// aapt resource value: 0x7F010001
			public const int icon = 2130771969;
			
			// aapt resource value: 0x7F010002
			public const int icon_notification = 2130771970;
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7F020000
			public const int Tabbar = 2130837504;
			
			// aapt resource value: 0x7F020001
			public const int Toolbar = 2130837505;
		}
		
		public partial class Raw
		{
			
			// aapt resource value: 0x7F040000
			public const int MapStyleDark = 2130968576;
		}
	}
}
#pragma warning restore 1591

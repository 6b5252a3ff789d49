namespace Lannetra.Droid {
    public partial class Resource {
public partial class Style {
            
            // aapt resource value: 0x7F050000
            public const int DatePickerDialogTheme = 2131034112;
            
            // aapt resource value: 0x7F050001
            public const int Lannetra = 2131034113;
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}

#pragma warning disable 1591

namespace CALBEVEX.Mobile.Droid {
    
    
    /// <summary>
    ///  Helper class that wraps up resource IDs with better intellisense support etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        
        public partial class Color {
            
            // aapt resource value: 0x7F050000
            public const int primaryColor = 2131034112;
            
            private Color() {
            }
        }
        
        public partial class Drawable {
            
            // aapt resource value: 0x7F020005
            public const int music_note = 2130837509;
            
            private Drawable() {
            }
        }
        
        public partial class Layout {
            
            // aapt resource value: 0x7F040000
            public const int Tabbar = 2130968576;
            
            // aapt resource value: 0x7F040001
            public const int Toolbar = 2130968577;
            
            private Layout() {
            }
        }
        
        public partial class Style {
            
            // aapt resource value: 0x7F060000
            public const int MainTheme = 2131099648;
            
            static Style() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591

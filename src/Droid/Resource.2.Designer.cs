#pragma warning disable 1591

namespace CALBEVEX.Mobile.Droid {
    
    
    /// <summary>
    ///  Helper class that provides references to resources in the application
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
    public partial class Resource {
        
        public partial class Style {
            
            static Style() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591

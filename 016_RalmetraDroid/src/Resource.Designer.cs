#pragma warning disable 1591

namespace Ralmetra.Droid {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
    }
}

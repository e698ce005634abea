#pragma warning disable 1591

namespace Pelvoza.Droid {
    
    
    /// <summary>
    ///  Wrapper klasa za sve resurse u aplikaciji
    /// </summary>
    public partial class Resource {
        
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
        
    }
}
#pragma warning restore 1591

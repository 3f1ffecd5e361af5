namespace Ralmetra.Reader.I10n.Resources.pl {
    /// <summary>
    ///   Klasa zasobu wymagająca ściśle określonego typu do wyszukania lokalizowanych ciągów itp.
    /// </summary>
    // Ta klasa została automatycznie wygenerowana przez klasę StronglyTypedResourceBuilder
    // za pomocą narzędzia takiego jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć element składowy, edytuj plik ResX, a następnie ponownie 
    // uruchom element ResGen z włączoną opcją /str lub ponownie utwórz projekt w programie VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class AndroidPL {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ralmetra.Reader.I10n.Resources.pl.AndroidPL", typeof(AndroidPL).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}

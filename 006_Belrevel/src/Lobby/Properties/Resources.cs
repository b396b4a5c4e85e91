/*
 * Typed access to resources. It offers a lazily built ResourceManager over this assembly's
 * embedded "Lobby.Properties.Resources" data, and a culture override that callers can set.
 */
namespace Lobby.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、強く型指定されたリソース クラスです。
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The first read creates the manager, and later reads reuse the cached one.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource name in this assembly, or
                    // lookups find nothing.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Lobby.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   このリソース クラスを使用し、現在のスレッドの CurrentUICulture プロパティをオーバーライドします
        ///   すべてのリソース参照について。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // The culture is null until set; it is only stored here.
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}

#pragma warning disable 1591

namespace TellaVio.Handheld.Droid {
    
    
    /// <summary>
    ///  Клас ресурсів, який створюється кожного разу під час складання програми. НЕ ЗМІНЮВАТИ.
    ///  Щоразу під час додавання/видалення файлів з папки ресурсів буде оновлюватись послідовність імен ресурсу, яку використовує клас Resource.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.0.0.73")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
    }
}
#pragma warning restore 1591

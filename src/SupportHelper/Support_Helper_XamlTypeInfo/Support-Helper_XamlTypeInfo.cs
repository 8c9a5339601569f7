/*
 * Declares delegate shapes for creating objects, getting and setting members, adding collection
 * and dictionary items, boxing, and creating values from strings, all typed as object.
 */
#pragma warning disable 169

namespace SupportHelper.Support_Helper_XamlTypeInfo
{
    delegate object Activator();
    delegate void Setter(object instance, object value);
    delegate object Getter(object instance);
    delegate void AddToCollection(object instance, object item);
    delegate void AddToDictionary(object instance, object key, object item);
    delegate object BoxInstanceMethod(object instance);
    delegate object CreateFromStringMethod(string args);
}

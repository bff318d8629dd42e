/*
 * Declares a parameterless event handler delegate and generic ones taking up to five typed
 * arguments. It also declares internal FireDelegate variants that take a target Delegate plus the
 * same number of arguments as untyped objects.
 */
using System.Windows;

namespace TelviTec.FusionView.Utilities
{
    public delegate void GenericEventHandler();

    public delegate void GenericEventHandler<T>(T t);

    public delegate void GenericEventHandler<T, U>(T t, U u);

    public delegate void GenericEventHandler<T, U, V>(T t, U u, V v);

    public delegate void GenericEventHandler<T, U, V, W>(T t, U u, V v, W w);

    public delegate void GenericEventHandler<T, U, V, W, X>(T t, U u, V v, W w, X x);

    /// <summary>
    /// The number suffix gives the count of object arguments that follow the delegate.
    /// </summary>
    internal delegate void FireDelegate(System.Delegate del);

    internal delegate void FireDelegate1(System.Delegate del, object t);

    internal delegate void FireDelegate2(System.Delegate del, object t, object u);

    internal delegate void FireDelegate3(System.Delegate del, object t, object u, object v);

    internal delegate void FireDelegate4(System.Delegate del, object t, object u, object v, object w);

    internal delegate void FireDelegate5(System.Delegate del, object t, object u, object v, object w, object x);
}

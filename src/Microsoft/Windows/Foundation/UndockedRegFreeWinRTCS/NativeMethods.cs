/*
 * Declares one native function from Microsoft.WindowsAppRuntime.dll so managed code can call it
 * and receive its Int32 result unchanged.
 */
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Reflection;
    using global::System.Runtime.InteropServices;
    using global::System.Text;
    using global::Windows.Storage;

    internal static class NativeMethods
    {
        /// <summary>
        /// ExactSpelling means the runtime looks up this exact export name and does not try A or W
        /// suffixed variants.
        /// </summary>
        [DllImport("Microsoft.WindowsAppRuntime.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern Int32 WindowsAppRuntime_EnsureIsLoaded();
    }
}

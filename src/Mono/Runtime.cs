/*
 * InstallSignalHandlers calls the Mono runtime's internal handler-install routine and ignores a
 * SecurityException; any other exception reaches the caller.
 */
using System.Runtime.CompilerServices;

namespace Mono
{
    public class Runtime
    {
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        private static extern void mono_runtime_install_handlers(); //pretending we have access to that method

        public static void InstallSignalHandlers()
        {
            try
            {
                mono_runtime_install_handlers();
            }
            catch (System.Security.SecurityException)
            {
            }
        }
    }
}

/*
 * Wraps the shell32 function that splits a command line the way Windows does, and the kernel32
 * call that frees the memory it returns. CommandLineToArgvW copies each returned string into a
 * managed array and frees the native block in a finally clause. A delegate type for window message
 * handlers is also declared here.
 */
namespace Microsoft.Shell
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Security;

    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        static extern IntPtr _CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] string cmdLine,
            out int numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        static extern IntPtr _LocalFree(
            IntPtr hMem);

        /// <summary>
        /// Entry point into the native implementation of CommandLineToArgvW.
        /// </summary>
        /// <exception cref="System.ComponentModel.Win32Exception">
        /// When the underlying Win32 implementation of CommandLineToArgvW returns NULL.
        /// </exception>
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }
                string[] result = new string[numArgs];
                for (int i = 0; i < numArgs; ++i)
                {
                    // argv points to an array of native string pointers, so entry i sits at i
                    // times the pointer size, which is 4 or 8 bytes depending on the process
                    // bitness.
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            }
            finally
            {
                // Runs only after the strings have been copied, and also when an exception is
                // thrown, because CommandLineToArgvW returns one block that the caller must free
                // with LocalFree.
                _LocalFree(argv);
            }
        }

        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}

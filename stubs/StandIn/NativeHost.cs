// Not part of Unity's API: hands the host's output and answer queue to the native stand-in of user32.dll
// (stubs/native/user32.c), so that the program's MessageBoxW prints through Host.Print and returns the
// queued `answer`. Registered when the Stubs assembly is loaded (a module initializer).
// Mono looks for "user32.dll" as libuser32.so in the folder of the assembly that imports it (and else maps
// it to its own WinForms helper). Where the assemblies run from a shadow copy (the test runner) that folder
// has no library, so the libraries beside the assemblies are also entered in Mono's global dllmap (for
// kernel32.dll only its function that the program imports: Mono maps other kernel32 functions itself).
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace StandIn
{
    static class NativeHost
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void PrintFn(int level, IntPtr utf8Line);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AnswerFn();

        [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void StandIn_SetHost(PrintFn print, AnswerFn answer);

        [DllImport("__Internal")]
        static extern void mono_dllmap_insert(IntPtr assembly, string dll, string func, string targetDll, string targetFunc);

        // Kept in fields: the native side holds only the function pointers.
        static readonly PrintFn print = Print;
        static readonly AnswerFn answer = Answer;

        [ModuleInitializer]
        internal static void Register()
        {
            try
            {
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                if (File.Exists(Path.Combine(folder, "libuser32.so")))
                    mono_dllmap_insert(IntPtr.Zero, "user32.dll", null, Path.Combine(folder, "libuser32.so"), null);
                if (File.Exists(Path.Combine(folder, "libkernel32.so")))
                    mono_dllmap_insert(IntPtr.Zero, "kernel32.dll", "SetThreadExecutionState", Path.Combine(folder, "libkernel32.so"), "SetThreadExecutionState");
                SetHost();
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // No libuser32.so beside the assemblies: message boxes print to stdout and take their default.
            }
        }

        // Apart from Register: Mono binds a method's native imports when it compiles the method, and this one
        // must be bound after the dllmap entries are in.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetHost() => StandIn_SetHost(print, answer);

        static void Print(int level, IntPtr utf8Line)
        {
            int length = 0;
            while (Marshal.ReadByte(utf8Line, length) != 0) length++;
            var bytes = new byte[length];
            Marshal.Copy(utf8Line, bytes, 0, bytes.Length);
            var line = System.Text.Encoding.UTF8.GetString(bytes);
            if (level == 0) Host.Print(line);
            else Host.Error(line);
        }

        // The dialog result codes of MessageBoxW: IDOK 1, IDCANCEL 2, IDYES 6, IDNO 7; 0 when nothing is queued.
        static int Answer()
        {
            var word = Host.NextAnswer(null);
            switch (word)
            {
                case null: return 0;
                case "ok": return 1;
                case "cancel": return 2;
                case "yes": return 6;
                case "no": return 7;
                default:
                    Host.Error($"answer '{word}' is none of yes, no, ok, cancel");
                    return 0;
            }
        }
    }
}

namespace System.Runtime.CompilerServices
{
    // Declared here because net48 lacks it; the C# compiler recognises it by name.
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

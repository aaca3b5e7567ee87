namespace A
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Checks for an attached debugger in several ways and returns at the first positive result.
    /// </summary>
    internal sealed class DebuggerDetection
    {
        internal static uint FirstState;
        internal static uint SecondState;
        internal static int StateCounter;
        private static bool _debuggerWindowFound;

        [DllImport("kernel32.dll", EntryPoint = "SetLastError", ExactSpelling = true)]
        internal static extern void SetLastError(uint errorCode);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", ExactSpelling = true)]
        internal static extern int CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", EntryPoint = "OpenProcess", ExactSpelling = true)]
        internal static extern IntPtr OpenProcess(uint desiredAccess, int inheritHandle, uint processId);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId", ExactSpelling = true)]
        internal static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern QueryProcessInformationProc GetProcessInformationQuery(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern QueryDebugPortProc GetDebugPortQuery(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern CheckRemoteDebuggerPresentProc GetRemoteDebuggerCheck(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern IsDebuggerPresentProc GetDebuggerPresentCheck(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern OutputDebugStringProc GetDebugOutput(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern EnumWindowsFunc GetWindowEnumerator(IntPtr module, string procName);

        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)]
        internal static extern int GetClassName(IntPtr window, StringBuilder className, int maxCount);

        public DebuggerDetection()
        {
        }

        /// <summary>
        /// This callback runs for each top-level window. It sets the flag when a window's class
        /// name matches a listed name, and its return value controls whether enumeration continues.
        /// </summary>
        private static int EnumWindowCallback(IntPtr window, IntPtr parameter)
        {
            string[] debuggerClassNames = new string[NVL.V(5704)];
            debuggerClassNames[NVL.V(5708)] = YVL.V(8181);
            string className = GetWindowClassName(window);
            for (int i = NVL.V(5712); i < debuggerClassNames.Length; i += NVL.V(5728))
            {
                string debuggerClassName = debuggerClassNames[i];
                if (string.Compare(className, debuggerClassName, NVL.V(5716) != 0) == 0)
                {
                    _debuggerWindowFound = NVL.V(5720) != 0;
                    return NVL.V(5724);
                }
            }
            return NVL.V(5732);
        }

        internal static string GetWindowClassName(IntPtr window)
        {
            // The builder's capacity caps the class name length. GetClassName truncates longer
            // names to fit.
            StringBuilder className = new StringBuilder(NVL.V(5736));
            GetClassName(window, className, className.Capacity);
            return className.ToString();
        }

        internal static void ThrowIfDebugged()
        {
            if (IsDebuggerDetected())
            {
                string reason = YVL.V(8196);
                throw new Exception(string.Format(YVL.V(8213), (object) reason));
            }
        }

        /// <summary>
        /// The whole check sits inside an outer catch, so any failure along the way counts as no
        /// debugger detected.
        /// </summary>
        internal static bool IsDebuggerDetected()
        {
            try
            {
                // The managed check comes first and is cheapest. The native checks follow only if
                // it is negative.
                if (Debugger.IsAttached)
                {
                    return NVL.V(5740) != 0;
                }
                IntPtr kernel32 = LoadLibrary(YVL.V(8340));
                IsDebuggerPresentProc isDebuggerPresent = GetDebuggerPresentCheck(kernel32, YVL.V(8365));
                if (isDebuggerPresent != null)
                {
                    if (IPL.V(isDebuggerPresent) != 0)
                    {
                        return NVL.V(5744) != 0;
                    }
                }
                uint processId = GetCurrentProcessId();
                // The process handle is closed in the finally block even when the remote check
                // returns early.
                IntPtr process = OpenProcess((uint) NVL.V(5748), NVL.V(5752), processId);
                if (process != IntPtr.Zero)
                {
                    try
                    {
                        CheckRemoteDebuggerPresentProc checkRemoteDebugger = GetRemoteDebuggerCheck(kernel32, YVL.V(8400));
                        if (checkRemoteDebugger != null)
                        {
                            int isPresent = NVL.V(5756);
                            if (RPL.V(checkRemoteDebugger, process, ref isPresent) != 0 && isPresent != 0)
                            {
                                return NVL.V(5760) != 0;
                            }
                        }
                    }
                    finally
                    {
                        CloseHandle(process);
                    }
                }
                // This probes whether closing a fabricated handle raises an exception. If it does,
                // the method reports detection.
                bool closeHandleFailed = NVL.V(5764) != 0;
                try
                {
                    CloseHandle(new IntPtr(NVL.V(5768)));
                }
                catch
                {
                    closeHandleFailed = NVL.V(5772) != 0;
                }
                if (closeHandleFailed)
                {
                    return NVL.V(5776) != 0;
                }
                // The window scan is in its own try block, so its failure does not hide the final
                // negative result.
                try
                {
                    IntPtr user32 = LoadLibrary(YVL.V(8453));
                    EnumWindowsFunc enumWindows = GetWindowEnumerator(user32, YVL.V(8474));
                    if (enumWindows != null)
                    {
                        // The flag is reset before each enumeration, so a match from an earlier
                        // scan does not carry over.
                        _debuggerWindowFound = NVL.V(5780) != 0;
                        BPL.V(enumWindows, new EnumWindowsProc(EnumWindowCallback), IntPtr.Zero);
                        if (_debuggerWindowFound)
                        {
                            return NVL.V(5784) != 0;
                        }
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
            return NVL.V(5788) != 0;
        }

        /// <summary>
        /// The fields are laid out sequentially so they line up with the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal sealed class ProcessBasicInformation
        {
            internal IntPtr ExitStatus;
            internal IntPtr PebBaseAddress;
            internal IntPtr AffinityMask;
            internal IntPtr BasePriority;
            internal IntPtr UniqueProcessId;
            internal IntPtr InheritedFromUniqueProcessId;

            public ProcessBasicInformation()
            {
            }
        }

        internal delegate int EnumWindowsProc(IntPtr wnd, IntPtr lParam);

        internal delegate void OutputDebugStringProc([MarshalAs(UnmanagedType.LPStr)] string lpOutputString);

        internal delegate int QueryDebugPortProc(IntPtr ProcessHandle, int ProcessInformationClass, out uint debugPort, uint ProcessInformationLength, out uint ReturnLength);

        internal delegate int EnumWindowsFunc(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        internal delegate int CheckRemoteDebuggerPresentProc(IntPtr hProcess, ref int pbDebuggerPresent);

        internal delegate int QueryProcessInformationProc(IntPtr ProcessHandle, int ProcessInformationClass, ProcessBasicInformation ProcessInformation, uint ProcessInformationLength, out uint ReturnLength);

        internal delegate int IsDebuggerPresentProc();
    }
}

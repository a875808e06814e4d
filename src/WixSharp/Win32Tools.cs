/*
 * Wraps the Win32 calls the setup UI needs: a command-line switch test, bringing a window forward,
 * forcing a reboot, and enabling a named privilege on the process token. The view model uses
 * IsParameterSet to choose an unattended uninstall. EnablePrivilege builds the token-privileges
 * record by hand in unmanaged memory and passes it to AdjustTokenPrivileges. RestartWindows needs
 * the shutdown privilege to be enabled that way first.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;

namespace WixSharp
{
    public static class Win32Tools
    {

        [StructLayout(LayoutKind.Sequential)]
        internal struct LUID
        {
            internal Int32 LowPart;
            internal Int32 HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LUID_AND_ATTRIBUTES
        {
            private LUID Luid;
            private Int32 Attributes;
        }

        /// <summary>
        /// Models a single-entry TOKEN_PRIVILEGES. After the count, the three ints hold, in order,
        /// the LUID's low part, its high part and the attributes, matching the native layout of one
        /// LUID_AND_ATTRIBUTES.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct TOKEN_PRIVILEGES
        {
            internal int PrivilegeCount;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal int[] Privileges;
        }

        [DllImport("user32.dll", SetLastError = false)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr LoadImage(IntPtr hinst, string lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad);

        /// <summary>
        /// Reboot combined with force, so running applications are closed without waiting for them
        /// to respond.
        /// </summary>
        private const uint EWX_REBOOT = 2;
        private const uint EWX_FORCE = 4;

        /// <summary>
        /// These flags are OR-ed into the shutdown reason so the reboot is recorded as a planned,
        /// application-initiated installation.
        /// </summary>
        private const uint SHTDN_REASON_MAJOR_APPLICATION = 0x00040000;
        private const uint SHTDN_REASON_MINOR_INSTALLATION = 0x00000002;
        private const uint SHTDN_REASON_FLAG_PLANNED = 0x80000000;

        [DllImport("user32.dll")]
        static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        [StructLayout(LayoutKind.Sequential)]
        private struct _PRIVILEGE_SET
        {
            private int PrivilegeCount;
            private int Control;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            private LUID_AND_ATTRIBUTES[] Privileges;
        }

        [DllImport("advapi32", SetLastError = true), SuppressUnmanagedCodeSecurityAttribute]
        static extern int OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);

        [DllImport("kernel32", SetLastError = true), SuppressUnmanagedCodeSecurityAttribute]
        static extern bool CloseHandle(IntPtr handle);

        const int SE_PRIVILEGE_ENABLED = 0x00000002;

        const int TOKEN_ADJUST_PRIVILEGES = 0x0020;
        const int TOKEN_QUERY = 0X00000008;
        const int TOKEN_ALL_ACCESS = 0xf01ff;

        const int PROCESS_QUERY_INFORMATION = 0x00000400;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern Int32 AdjustTokenPrivileges(IntPtr TokenHandle, Int32 DisableAllPrivileges, IntPtr NewState, Int32 BufferLength, IntPtr PreviousState, ref Int32 ReturnLength);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, ref LUID lpLuid);

        /// <summary>
        /// Scans every argument, including the executable path, lower-casing each one and testing
        /// for a substring. The switch must therefore be passed in lower case, and it also matches
        /// longer arguments: with strParam "/auto", an argument "/AUTO" or "/automatic" returns
        /// true. No match, or no arguments, gives false.
        /// </summary>
        public static bool IsParameterSet(string strParam)
        {
            bool bRetVal = false;

            string[] args = System.Environment.GetCommandLineArgs();

            if (null != args && args.Length > 0)
            {
                foreach (var arg in args)
                {
                    if (arg.ToLower().Contains(strParam))
                    {
                        bRetVal = true;
                        break;
                    }
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// A zero handle is ignored rather than passed to SetForegroundWindow.
        /// </summary>
        public static void WindowToForeground(IntPtr hWnd)
        {
            if (hWnd != IntPtr.Zero)
            {
                SetForegroundWindow(hWnd);
            }
        }

        /// <summary>
        /// ExitWindowsEx refuses to reboot unless the process token has the shutdown privilege
        /// enabled, which EnablePrivilege can do beforehand.
        /// </summary>
        public static void RestartWindows()
        {
            ExitWindowsEx(EWX_REBOOT | EWX_FORCE, SHTDN_REASON_MAJOR_APPLICATION | SHTDN_REASON_MINOR_INSTALLATION | SHTDN_REASON_FLAG_PLANNED);
        }

        /// <summary>
        /// Looks up the privilege's LUID, opens the current process token for adjusting and
        /// querying, and writes one entry that enables or disables it. Returns true only if
        /// AdjustTokenPrivileges succeeded and left no last error. A failed lookup or token open
        /// returns false.
        /// </summary>
        public static bool EnablePrivilege(string lpszPrivilege, bool bEnablePrivilege)
        {
            bool retval = false;
            int returnLength = 0;
            IntPtr hToken = IntPtr.Zero;

            TOKEN_PRIVILEGES tkp = new TOKEN_PRIVILEGES();
            tkp.Privileges = new int[3];

            LUID tLUID = new LUID();
            tkp.PrivilegeCount = 1;
            if (bEnablePrivilege)
                tkp.Privileges[2] = SE_PRIVILEGE_ENABLED;
            else
                tkp.Privileges[2] = 0;

            if (LookupPrivilegeValue(null, lpszPrivilege, ref tLUID))
            {
                Process proc = Process.GetCurrentProcess();
                if (proc.Handle != IntPtr.Zero)
                {
                    if (OpenProcessToken(proc.Handle, (TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY), ref hToken) != 0)
                    {
                        // Set up the privilege set we will need.
                        tkp.PrivilegeCount = 1;
                        tkp.Privileges[2] = bEnablePrivilege ? SE_PRIVILEGE_ENABLED : 0;
                        tkp.Privileges[1] = tLUID.HighPart;
                        tkp.Privileges[0] = tLUID.LowPart;

                        // 256 bytes is more than the record's 16 bytes (a 4-byte count plus three
                        // 4-byte ints), and the same length is passed as BufferLength.
                        const int bufLength = 256;
                        IntPtr newState = Marshal.AllocHGlobal(bufLength);
                        Marshal.StructureToPtr(tkp, newState, true);
                        // AdjustTokenPrivileges reports success even when the token does not hold
                        // the privilege, setting ERROR_NOT_ALL_ASSIGNED instead. The previous
                        // state is not requested, so that pointer is zero.
                        if (AdjustTokenPrivileges(hToken, 0, newState, bufLength, IntPtr.Zero, ref returnLength) != 0)
                        {
                            // No error returned but still must check GetLastError()
                            if (Marshal.GetLastWin32Error() == 0)
                            {
                                retval = true;
                            }
                        }

                        // Freed whether or not the adjustment succeeded.
                        Marshal.FreeHGlobal(newState);
                    }
                }
            }

            // Runs on every path where the token was opened, including a failed adjustment.
            if (hToken != IntPtr.Zero)
                CloseHandle(hToken);
            return retval;
        }

    }
}

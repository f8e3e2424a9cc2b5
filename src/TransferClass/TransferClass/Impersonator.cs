/*
 * Makes the current thread act as another Windows user between construction and Dispose. It logs
 * on with the NEW_CREDENTIALS type, which keeps the local identity but presents the given
 * credentials for network access, so it suits reaching shares. A failed logon throws a
 * Win32Exception carrying the Windows error code. Dispose reverts the impersonation and then
 * closes the token handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace TransferClass
{
    /// <summary>
    /// Runs the code inside its using block as another Windows user, until Dispose.
    /// </summary>
    public class Impersonator : IDisposable
    {
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private readonly IntPtr token;
        private readonly WindowsImpersonationContext context;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        public Impersonator(string domain, string userName, string password)
        {
            if (!LogonUser(userName, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, out token))
            {
                // SetLastError on the import is what makes GetLastWin32Error report LogonUser's
                // failure.
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            context = WindowsIdentity.Impersonate(token);
        }

        public void Dispose()
        {
            // Reverting comes before CloseHandle so the thread stops using the token before it is
            // released.
            context.Undo();
            CloseHandle(token);
        }
    }
}

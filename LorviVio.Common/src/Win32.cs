/*
 * Wraps Win32 process creation and window ordering through P/Invoke, and uses them to open a URL
 * or file in Internet Explorer, Notepad++ or Notepad, or Word. Each launcher finds an executable,
 * mostly through the App Paths registry key, and quotes the argument. It then calls the managed
 * CreateProcess overload, which fills the native structures before calling the imported
 * CreateProcess. PullFormBehind only reorders two forms' windows.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

using Microsoft.Win32;
using System.Security.Permissions;

namespace LorviVio
{
    /// <summary>
    /// Summary description for Win32.
    /// </summary>
    public class Win32
    {
        /// <summary>
        /// Mirrors the native SECURITY_ATTRIBUTES layout, so field order and sizes must stay as
        /// they are.
        /// </summary>
        public struct SecurityAttributes
        {
            internal int length;
            internal IntPtr securityDescriptor;
            internal bool inheritHandle;
        }

        /// <summary>
        /// Mirrors native STARTUPINFO field for field: DWORD maps to uint, WORD to UInt16, and
        /// pointers and handles to IntPtr. Reordering or retyping breaks the marshaled layout.
        /// </summary>
        public struct StartupInfo
        {
            internal int cb;
            internal string reserved;
            internal string desktop;
            internal string title;
            internal uint x;
            internal uint y;
            internal uint xSize;
            internal uint ySize;
            internal uint xCountChars;
            internal uint yCountChars;
            internal uint fillAttribute;
            internal uint flags;
            internal System.UInt16 showWindow;
            internal System.UInt16 reserved2;
            internal IntPtr reserved3;
            internal IntPtr hStdInput;
            internal IntPtr hStdOutput;
            internal IntPtr hStdError;
        }

        /// <summary>
        /// Receives the new process and thread handles and IDs. The wrapper reads only processId.
        /// </summary>
        public struct ProcessInfo
        {
            internal IntPtr hProcess;
            internal IntPtr hThread;
            internal uint processId;
            internal uint threadId;
        }

        [DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
        public static extern bool CreateProcess(string applicationName, string commandLine, ref SecurityAttributes lpProcessAttributes, ref SecurityAttributes lpThreadAttributes, bool inheritHandles, uint creationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref StartupInfo lpStartupInfo, ref ProcessInfo lpProcessInformation);

        [DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
        public static extern int GetLastError();

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_SHOWWINDOW = 0x0040;
        private const uint SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// Buggy...
        /// </summary>
        /// <param name="url"></param>
        public static void LaunchIE(string url)
        {
            // OpenSubKey returns null when the key is absent.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iexplore.exe");
            if (key == null)
                throw new Exception("Internet Explorer is not installed or cannot be found.");
            string path = key.GetValue("Path").ToString().TrimStart(';');
            key.Close();

            // Keeps only the text before the first ';' of the Path value, leading ones dropped.
            if (path.IndexOf(";") != -1)
                path = path.Substring(0, path.IndexOf(";"));

            // With a Path value of ";C:\IE;C:\X", the steps above leave "C:\IE". The started image
            // is then C:\IE\IExplore.exe, with the quoted URL and C:\IE as working directory.
            Win32.CreateProcess(path + @"\IExplore.exe", QuoteArgument(url), path);
        }

        public static void LaunchBrowser(string url)
        {
            Process.Start(url);         
        }

        public static void LaunchNotepad(String filename, String workingDir)
        {
            // For Notepad++, the App Paths default value holds the full executable path, unlike
            // the Path value read for Internet Explorer and Word.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\notepad++.exe");
            String path;
            if (key != null)
            {
                path = key.GetValue("").ToString();
                key.Close();
                Win32.CreateProcess(path, QuoteArgument(filename), workingDir);
            }
            else
            {
                // Without the registry key, this looks for a Notepad++ folder under Program Files
                // and otherwise falls back to the system notepad.exe.
                String npLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Notepad++");
                if (Directory.Exists(npLocation))
                    Win32.CreateProcess(Path.Combine(npLocation, "notepad++.exe"), QuoteArgument(filename), workingDir);
                else
                    Win32.CreateProcess(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "notepad.exe"), QuoteArgument(filename), workingDir);
            }
        }

        public static void LaunchWord(string filename)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe");
            if (key != null)
            {
                string path = key.GetValue("Path").ToString().TrimStart(';');
                key.Close();

                if (path.IndexOf(";") != -1)
                    path = path.Substring(0, path.IndexOf(";"));

                // Word starts in the document's own folder. A missing App Paths key throws instead
                // of falling back.
                Win32.CreateProcess(path + @"\Winword.exe", QuoteArgument(filename), Path.GetDirectoryName(filename));
            }
            else
                throw new Exception("Microsoft Word is not installed or cannot be found.");
        }

        /// <summary>
        /// Strips every double quote and wraps the rest in one pair, so a path with spaces stays
        /// one token. Null gives an empty pair.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            return "\"" + (argument == null ? string.Empty : argument.Replace("\"", string.Empty)) + "\"";
        }

        /// <summary>
        /// Zeroes every field but cb, which the native call requires to be the marshaled size. With
        /// flags 0, the position, size and showWindow fields are ignored.
        /// </summary>
        public static StartupInfo GetStartupInfo()
        {
            StartupInfo startupInfo = new StartupInfo();
            startupInfo.cb = Marshal.SizeOf(startupInfo);
            startupInfo.reserved = null;
            startupInfo.desktop = null;
            startupInfo.title = null;
            startupInfo.x = 0; 
            startupInfo.y = 0; 
            startupInfo.xSize = 0; 
            startupInfo.ySize = 0;
            startupInfo.xCountChars = 0; 
            startupInfo.yCountChars = 0; 
            startupInfo.fillAttribute = 0; 
            startupInfo.flags = 0; 
            startupInfo.showWindow = 0; 
            startupInfo.reserved2 = 0; 
            startupInfo.reserved3 = IntPtr.Zero;
            startupInfo.hStdInput = IntPtr.Zero; 
            startupInfo.hStdOutput = IntPtr.Zero; 
            startupInfo.hStdError = IntPtr.Zero;

            return startupInfo;
        }

        /// <summary>
        /// Gives the required length, no security descriptor, so default security applies, and
        /// inheritable handles.
        /// </summary>
        public static SecurityAttributes GetSecurityAttributes()
        {
            SecurityAttributes attrib = new SecurityAttributes();
            attrib.length = Marshal.SizeOf(attrib);
            attrib.securityDescriptor = IntPtr.Zero; 
            attrib.inheritHandle = true;
            return attrib;
        }

        /// <summary>
        /// Prefixes commandLine with the executable's bare name, because the native call takes the
        /// command line's first token as the program name. For example, C:\Tools\Winword.exe with
        /// "a.doc" gives Winword "a.doc". Returns the new process ID, or 0 if the call fails.
        /// </summary>
        public static UInt32 CreateProcess(string applicationName, string commandLine, string startDirectory)
        {
            uint procId = 0;
            Win32.SecurityAttributes processSecurity = Win32.GetSecurityAttributes();
            Win32.SecurityAttributes threadSecurity = Win32.GetSecurityAttributes();
            Win32.StartupInfo startupInfo = Win32.GetStartupInfo();
            Win32.ProcessInfo procInfo = new Win32.ProcessInfo();

            // The name must end in lowercase ".exe". LastIndexOf is case-sensitive, and a -1
            // result makes Substring throw.
            string exeName = applicationName.Substring(applicationName.LastIndexOf("\\")+1);
            exeName = exeName.Substring(0, exeName.LastIndexOf(".exe"));

            if(Win32.CreateProcess(applicationName, exeName + " " + commandLine,
                                    ref processSecurity,
                                    ref threadSecurity,
                                    true, 0, IntPtr.Zero, startDirectory, ref startupInfo, ref procInfo))
                procId = procInfo.processId;
            Win32.GetLastError();

            return procId;
        }

        /// <summary>
        /// This calls SetWindowPos() to pull the form behind the main form. Useful for tethered / docking / cloned forms
        /// </summary>
        /// <param name="parentForm">Parent form whose position will determine tethered form position</param>
        /// <param name="tetheredForm">Child form will move to behind the parent form</param>
        public static void PullFormBehind(Form parentForm, Form tetheredForm)
        {
            // Inserts the tethered window directly below the parent in Z order. NOSIZE and NOMOVE
            // make the zero coordinates ignored, NOACTIVATE leaves focus unchanged, and SHOWWINDOW
            // shows the form.
            Win32.SetWindowPos(tetheredForm.Handle, parentForm.Handle, 0, 0, 0, 0, SWP_SHOWWINDOW | SWP_NOACTIVATE | SWP_NOSIZE | SWP_NOMOVE);
        }
    }
}

/*
 * Starts Internet Explorer, Word or Notepad as new processes through the native Kernel32
 * CreateProcess call. Each launcher picks an executable path, either from the first directory in
 * the registry App Paths entry or from the system directory, and hands it to the managed
 * CreateProcess helper, which fills in sized startup info and inheritable security attributes and
 * puts the program's base name in front of the command line.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;

namespace LorviVio
{
	internal class Win32
	{

		#region Win32 Interop

		/// <summary>
		/// CharSet.Auto marshals the string arguments as Unicode on current Windows, so the
		/// wide-character entry point is bound.
		/// </summary>
		[DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
		static extern Boolean CreateProcess(
		   string applicationName,
		   string commandLine,
		   ref SecurityAttributes lpProcessAttributes,
		   ref SecurityAttributes lpThreadAttributes,
		   bool inheritHandles,
		   uint creationFlags,
		   IntPtr lpEnvironment,
		   string lpCurrentDirectory,
		   ref StartupInfo lpStartupInfo,
		   ref ProcessInfo lpProcessInformation);

		[DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
		internal static extern int GetLastError();

		#endregion

		#region Process Launching

		internal static void LaunchIE(string url)
		{
			// OpenSubKey returns null when the key is absent.
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\iexplore.exe");
			if(rk == null)
				throw new Exception("Internet Explorer is not installed or cannot be found.");
			string path = rk.GetValue("Path").ToString().TrimStart(';');
			rk.Close();
			// The App Paths "Path" value can list several directories separated by semicolons;
			// only the first is used, e.g. "C:\A;C:\B" or ";C:\A;C:\B" becomes "C:\A".
			if(path.IndexOf(";")!= -1) 
			{
				path = path.Substring(0, path.IndexOf(";"));
			}
			// The URL becomes the only argument after the program name, and IE's own directory
			// serves as the working directory.
			Win32.CreateProcess(path + @"\IExplore.exe" , url, path);
		}

		internal static void LaunchWord(string filename)
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\Winword.exe");
			string path = rk.GetValue("Path").ToString().TrimStart(';');
			rk.Close();
			if(path.IndexOf(";")!= -1) 
			{
				path = path.Substring(0, path.IndexOf(";"));
			}
			// The file name is wrapped in quotes so a path with spaces stays one argument, and
			// Word starts in the file's folder.
			Win32.CreateProcess(path + @"\Winword.exe" , "\"" + filename + "\"", Path.GetDirectoryName(filename));
		}

		internal static void LaunchNotepad(string filename, string workingDir)
		{
			// Notepad is taken from the system directory, so no registry lookup is needed.
			Win32.CreateProcess(Path.Combine(Environment.SystemDirectory, "notepad.exe") , filename, workingDir );
		}


		#endregion

		#region Structures

		internal struct StartupInfo
		{
			internal int   cb; 
			internal string reserved;
			internal string desktop;
			internal string   title; 
			internal uint      x; 
			internal uint      y; 
			internal uint      xSize; 
			internal uint      ySize; 
			internal uint      xCountChars; 
			internal uint      yCountChars; 
			internal uint      fillAttribute; 
			internal uint      flags;
			internal ushort    showWindow; 
			internal ushort    reserved2; 
			internal IntPtr      reserved3; 
			internal IntPtr    hStdInput; 
			internal IntPtr    hStdOutput; 
			internal IntPtr    hStdError; 
		} 
 
		internal struct ProcessInfo
		{
			internal IntPtr  hProcess;
			internal IntPtr  hThread; 
			internal uint    processId;
			internal uint    threadId; 
		}

		internal struct SecurityAttributes
		{
			internal int length;
			internal IntPtr securityDescriptor;
			internal bool inheritHandle;
		}


		#endregion

		#region CreateProcess() Helper Methods

		internal static StartupInfo GetStartupInfo() 
		{
			StartupInfo si = new StartupInfo();
			// The native call reads cb to learn the structure size; flags of zero mean the window
			// and handle fields that follow are ignored.
			si.cb = Marshal.SizeOf(si);
			si.reserved = null;
			si.desktop = null;
			si.title = null;
			si.x = 0;
			si.y = 0;
			si.xSize = 0;
			si.ySize = 0;
			si.xCountChars = 0;
			si.yCountChars = 0;
			si.fillAttribute = 0;
			si.flags = 0;
			si.showWindow = 0;
			si.reserved2 = 0;
			si.reserved3 = IntPtr.Zero;
			si.hStdInput = IntPtr.Zero;
			si.hStdOutput = IntPtr.Zero;
			si.hStdError = IntPtr.Zero;
			return si;
		}

		internal static SecurityAttributes GetSecurityAttributes()
		{
			SecurityAttributes sa = new SecurityAttributes();
			sa.length = Marshal.SizeOf(sa);
			sa.securityDescriptor = IntPtr.Zero;
			// A null descriptor gives default security, and inheritHandle true makes the new
			// process and thread handles inheritable.
			sa.inheritHandle = true;
			return sa;
		}

		internal static bool CreateProcess(string applicationName, string commandLine, string startDirectory)
		{
			SecurityAttributes  p_sa = GetSecurityAttributes();
			SecurityAttributes  t_sa = GetSecurityAttributes();
			StartupInfo         si = GetStartupInfo();
			ProcessInfo         pi = new ProcessInfo();

			string appName = applicationName.Substring(applicationName.LastIndexOf(@"\") + 1);
			appName = appName.Substring(0, appName.LastIndexOf(".exe"));
			bool successful = CreateProcess(applicationName, appName + " " + commandLine,ref p_sa,ref t_sa,true,0,IntPtr.Zero,startDirectory,ref si,ref pi);
			Win32.GetLastError();
			return successful;
		}
		#endregion
	}
}

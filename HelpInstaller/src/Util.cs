/*
 * Helpers for the installer: deleting a file with retries, running a console program and capturing
 * its output, resolving the Program Files folders once, and appending timestamped lines to a
 * shared log file under a lock.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;

namespace ComponentPro
{
	internal class Util
	{
		public static void DeleteFile(string file) 
		{
			if(File.Exists(file)) 
			{
				// Up to 21 attempts: failures with i from 0 to 19 sleep 100 ms and retry, and the
				// 21st failure rethrows, so a briefly locked file gets about two seconds to be
				// released.
				for(int i = 0;; i ++) 
				{
					try
					{
						File.Delete(file);
					}
					catch(Exception)
					{
						if(i < 20) 
						{
							Thread.Sleep(100);
						}
						else 
						{
							throw;
						}

						continue;
					}

					break;
				}
			}
		}

		public static bool Execute(string fileName, string arguments) 
		{
			string output;
			int exitCode;

			// Output and exit code are discarded; only the success flag reaches the caller.
			return Execute(fileName, arguments, out output, out exitCode);
		}

		/// <summary>
		/// Returns false only on a nonzero exit code; output is then returned and echoed to the
		/// console, otherwise it stays null.
		/// </summary>
		public static bool Execute(string fileName, string arguments, out string output, out int exitCode) 
		{
			ProcessStartInfo processStart = new ProcessStartInfo(fileName);

			processStart.Arguments = arguments;
			processStart.RedirectStandardOutput = true;
			processStart.WindowStyle = ProcessWindowStyle.Normal;
			processStart.UseShellExecute = false;

			output = null;
			using Process process = Process.Start(processStart);

			StreamReader reader = process.StandardOutput;
			// Read before waiting: a child whose output fills the pipe would never exit.
			string text = reader.ReadToEnd();
			process.WaitForExit();

			if(process.HasExited) 
			{
				exitCode = process.ExitCode;
				if(process.ExitCode != 0) 
				{
					output = text;
					Console.WriteLine(output);
					return false;
				}
			}
			else 
			{
				exitCode = -1;
			}

			return true;
		}
		
		static string _programFilesx86;
		public static string ProgramFilesx86
		{
			get 
			{
				// Computed once and then cached; the suffix is added only when that folder exists,
				// e.g. C:\Program Files becomes C:\Program Files (x86).
				if(_programFilesx86 == null) 
				{
					_programFilesx86 = ProgramFiles;
                    if (Directory.Exists(_programFilesx86 + " (x86)"))
						_programFilesx86 += " (x86)";
				}

				return _programFilesx86;
			}
		}

		static string _programFiles;
		public static string ProgramFiles
		{
			get 
			{
				if(_programFiles == null) 
				{
					// A missing variable leaves the field null, so the lookup repeats on later
					// calls.
					_programFiles = Environment.GetEnvironmentVariable("programfiles");
				}

				return _programFiles;
			}
		}

		static object _logSync = new object();

		internal static void Log(string sender, string category, Exception error, string targetDir)
		{
			Log(sender, LogLevel.Error, category, error.ToString(), targetDir);
		}

		internal static void Log(string sender, LogLevel level, string category, string message, string targetDir)
		{
			// The lock stops concurrent callers from colliding on the shared file; each call opens
			// it in append mode and closes it again.
			lock(_logSync)
			{
				using(StreamWriter writer = new StreamWriter(Path.Combine(targetDir, "HelpInstaller.log"), true))
				{
					writer.WriteLine("[{0:MM/dd/yy H:mm:ss zzz} - {1} - {2}] {3}", DateTime.Now, sender, category, message);
				}
			}
		}
	}
}

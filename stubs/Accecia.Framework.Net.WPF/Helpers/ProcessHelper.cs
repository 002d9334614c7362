// Stand-in for the in-house Accecia framework: starting files with their program (Accecia.Framework.Net.UI.WPF.Helpers).
using System.Diagnostics;
using System.IO;

namespace Accecia.Framework.Net.UI.WPF.Helpers
{
    public static class ProcessHelper
    {
        private static readonly List<Process> Registered = new();

        /// <summary>The processes started with register set, still running or not.</summary>
        public static IReadOnlyList<Process> RegisteredProcesses
        {
            get
            {
                lock (Registered)
                    return Registered.ToList();
            }
        }

        /// <summary>
        /// Starts the file through the shell (an executable runs, a document opens in its
        /// program) with the given arguments; false when it could not be started.
        /// </summary>
        public static bool TryOpenFileViaProcess(string filePath, string? arguments = null, bool register = false)
        {
            try
            {
                var process = Process.Start(new ProcessStartInfo(filePath)
                {
                    Arguments = arguments ?? string.Empty,
                    UseShellExecute = true,
                });
                if (process != null && register)
                    lock (Registered)
                        Registered.Add(process);
                return process != null || File.Exists(filePath);
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or FileNotFoundException)
            {
                return false;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace RemoteCenterWinForms
{
    /// <summary>
    /// Finds inspection, debugging and proxy tools among the running processes.
    /// </summary>
    internal static class SecurityToolDetector
    {
        private static readonly string[] ToolProcessNames =
        {
            "Fiddler", "Charles", "Wireshark", "HTTPDebuggerUI", "HttpToolkit", "mitmproxy", "mitmweb", "BurpSuite",
            "x64dbg", "x32dbg", "ollydbg", "dnSpy", "ida", "ida64", "ProcessHacker", "cheatengine-x86_64"
        };

        private static Timer monitorTimer;

        public static List<string> FindRunningTools()
        {
            List<string> tools = new List<string>();
            foreach (Process process in Process.GetProcesses())
            {
                using (process)
                {
                    string name;
                    try
                    {
                        name = process.ProcessName;
                    }
                    catch (InvalidOperationException)
                    {
                        // The process exited after the list was taken.
                        continue;
                    }

                    if (Array.Exists(ToolProcessNames, tool => string.Equals(tool, name, StringComparison.OrdinalIgnoreCase)) && !tools.Contains(name))
                    {
                        tools.Add(name);
                    }
                }
            }
            return tools;
        }

        /// <summary>
        /// Checks every two seconds on the UI thread and hands the tools found to the manager.
        /// </summary>
        public static void StartMonitoring(SecurityWarningManager manager)
        {
            StopMonitoring();
            monitorTimer = new Timer();
            monitorTimer.Interval = 2000;
            monitorTimer.Tick += async delegate
            {
                List<string> tools = FindRunningTools();
                if (tools.Count == 0)
                {
                    return;
                }

                try
                {
                    await manager.HandleDetectionAsync(tools);
                }
                catch (Exception ex)
                {
                    AppLog.Write(ex);
                }
            };
            monitorTimer.Start();
        }

        public static void StopMonitoring()
        {
            if (monitorTimer != null)
            {
                monitorTimer.Dispose();
                monitorTimer = null;
            }
        }
    }
}

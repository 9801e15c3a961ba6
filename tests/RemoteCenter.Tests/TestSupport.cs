/*
 * Gives tests one shared UI thread to run program code on, with a polling timer that passes each
 * newly opened form to a callback so a test can read and answer dialogs. It also finds the stubs
 * directory by walking up from the test binaries, and starts a Python license server on a free
 * loopback port, pointing the client's base URL environment variable at it. Further helpers copy
 * sleep under a chosen name so a process by that name appears to run, read private fields by
 * reflection, and wait for a condition while still pumping messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteCenter.Tests
{
    /// <summary>
    /// Runs the programs' own code on one UI thread while a timer hands every form it opens, message
    /// boxes included, to the test.
    /// </summary>
    internal static class TestSupport
    {
        /// <summary>
        /// Resolved once, when the type is first used: FindStubs climbs parent directories from the
        /// test binaries until one of them contains stubs.
        /// </summary>
        public static readonly string StubsDirectory = FindStubs(AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>
        /// Mono's WinForms posts to the first thread that made a control, so every test's forms live
        /// on one long-lived UI thread.
        /// </summary>
        private static readonly BlockingCollection<Action> UiWork = StartUiThread();

        /// <summary>
        /// Queues body onto the UI thread and blocks the caller until body finishes. Any exception
        /// from body is rethrown here, on the caller's thread, with its original stack trace.
        /// </summary>
        public static void OnUiThread(Action body, Action<Form> opened = null)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                UiWork.Add(delegate
                {
                    // A new list per call, so each form is passed to opened at most once in this
                    // call, even if it stays open across many ticks.
                    List<Form> seen = new List<Form>();
                    using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
                    {
                        timer.Interval = 100;
                        // A Windows Forms timer ticks only while this thread pumps messages. A
                        // modal dialog's own loop does that, so forms shown by body are found
                        // while body is blocked in ShowDialog.
                        timer.Tick += delegate
                        {
                            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !seen.Contains(f)).ToList())
                            {
                                seen.Add(form);
                                opened?.Invoke(form);
                            }
                        };
                        timer.Start();
                        try
                        {
                            body();
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                    }
                    // Set only after the timer is disposed, so no tick from this call can run once
                    // the caller resumes.
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            Thread thread = new Thread(delegate()
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            // Background, so the thread blocked in GetConsumingEnumerable does not keep the test
            // process alive.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        /// <summary>
        /// Starts the license server stand-in from stubs/ and points the client at it.
        /// </summary>
        public static Process StartLicenseServer()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped at once so the server
            // can bind that number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Process server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(StubsDirectory, "license-server.py") + "\" " + port) { UseShellExecute = false });
            Environment.SetEnvironmentVariable("RC_LICENSE_BASE_URL", "http://127.0.0.1:" + port + "/multidesk");
            // Polls until a TCP connection succeeds, so the client is not used before the server
            // listens; after 10 seconds it returns anyway.
            WaitUntil(delegate
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }, 10);
            return server;
        }

        /// <summary>
        /// A message box's own text (Mono keeps it in the form's msgbox_text).
        /// </summary>
        public static string MessageText(Form box)
        {
            FieldInfo field = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // Falls back to the form's title when the type has no such private field.
            return field == null ? box.Text : (string)field.GetValue(box);
        }

        public static T Field<T>(object target, string name)
        {
            // Looks up a non-public instance field by name on the target's runtime type and casts
            // its value to T.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Starts a copy of sleep under a tool's process name, as if that tool were open.
        /// </summary>
        public static Process StartFakeTool(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            // Overwrites any earlier copy. The process name comes from the copied file's name, and
            // the argument keeps it running for 120 seconds unless the test ends it first.
            File.Copy("/bin/sleep", path, true);
            return Process.Start(path, "120");
        }

        public static void WaitUntil(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Checks the condition before each pause and returns without error on timeout, so
            // callers assert the outcome afterwards; DoEvents keeps forms on this thread
            // responsive while waiting.
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        private static string FindStubs(string directory)
        {
            while (!Directory.Exists(Path.Combine(directory, "stubs")))
            {
                // TrimEnd drops a trailing separator. Otherwise GetDirectoryName of "a/b/" would
                // return "a/b" and the loop would not climb.
                directory = Path.GetDirectoryName(directory.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Path.Combine(directory, "stubs");
        }
    }
}

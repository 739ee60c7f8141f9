/*
 * End-to-end tests that either start the built exe in a separate application domain with a chosen
 * configuration file, or build the tray menu and click its items, and then check the log text, a
 * message box's text or the REST reply. RunProgram and ClickForMessage both depend on Windows
 * Forms timers ticking inside a message loop run by the code under test: the program's own
 * Application.Run, or the modal loop of a message box. Log checks read today's log file, so
 * RunProgram returns only the text appended after it started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using NLog;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace RadioHubTrayApp.Tests
{
    /// <summary>
    /// The program's jobs as its users meet them: the built exe started with its configuration,
    /// and the tray menu's items clicked. One class, so that no two tests share the log at once.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The exe, its configuration files and the logs folder all sit in this directory.
        /// </summary>
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The date in the name is fixed when the class loads, so it names today's file only while
        /// the date stays the same.
        /// </summary>
        private static readonly string LogFile = Path.Combine(Dir, "logs", $"RadioHubTrayApp-{DateTime.Now:yyyy-MM-dd}.log");

        [Fact]
        public void Start_LogsAndOpensTheHostAtTheConfiguredUrl()
        {
            var log = RunProgram("RadioHubTrayApp.exe.config", null);

            Assert.Contains("Program starting, version=1.0.0.0, path=file://" + Dir, log);
            Assert.Contains("Host listening at http://localhost:4321/RadioHub", log);
            Assert.DoesNotContain("Exception", log);
        }

        [Fact]
        public void Start_WithoutTheSetting_LogsTheExceptionAndTheNetshHint()
        {
            // This configuration lacks the service URL setting, so startup must fail. The log must
            // then name the missing key and give the urlacl command.
            var log = RunProgram("missing.config", null);

            Assert.Contains("Exception (RunProgram): ", log);
            Assert.Contains("MyServiceUrl", log);
            Assert.Contains("netsh http add urlacl url=http://+:4321/RadioHub", log);
        }

        [Fact]
        public void RestService_AnswersTheStatusAsJson()
        {
            // The user's part asserts inside the program's domain. A failure there ends
            // ExecuteAssembly with an exception, which RunProgram's null check on the failure then
            // reports.
            RunProgram("RadioHubTrayApp.exe.config", GetStatus);
        }

        [Fact]
        public void FailuresOnTheUiThread_AreLogged()
        {
            var log = RunProgram("RadioHubTrayApp.exe.config", ShowFormThatFailsToPaint);

            Assert.Contains("Exception (Wildcard): Application.ThreadException: System.InvalidOperationException: Paint failed", log);
        }

        [Fact]
        public void Log_OpensTodaysFileInNotepad_OrSaysThatItDoesNotExist()
        {
            var logItem = new ContextMenus().Create().Items[0];
            // With the file deleted, the first click must report that it is missing and must not
            // start anything.
            File.Delete(LogFile);
            Assert.Equal("NLog file target does not exist: " + LogFile, ClickForMessage(logItem));

            LogManager.GetCurrentClassLogger().Info("Something to read");
            // A script named notepad.exe is put in a fresh temp folder and placed first on PATH,
            // so the program's launch of notepad runs the script instead. The script writes its
            // first argument to a temp file and then renames it, so the .opened file never appears
            // half written.
            var notepad = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, "notepad.exe");
            File.WriteAllText(notepad, "#!/bin/sh\necho \"$1\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.opened\"\n");
            Process.Start("chmod", "+x " + notepad).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(notepad) + ":" + Environment.GetEnvironmentVariable("PATH"));

            Assert.Null(ClickForMessage(logItem));
            // Polls for at most 50 × 200 ms = 10 seconds for the script to finish.
            for (var i = 0; i < 50 && !File.Exists(notepad + ".opened"); i++)
            {
                Thread.Sleep(200);
            }

            // echo adds a newline, so this holds only if the log path was the first argument.
            Assert.Equal(LogFile + "\n", File.ReadAllText(notepad + ".opened"));
        }

        [Fact]
        public void About_ShowsTheExeItsVersionAndItsTimes()
        {
            var text = ClickForMessage(new ContextMenus().Create().Items[1]);

            // Matches, for example, a time with seven fractional digits and an offset such as
            // +02:00.
            var time = @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{7}[+-]\d\d:\d\d";
            var exe = Regex.Escape(typeof(Program).Assembly.Location);
            Assert.Matches($"^File: {exe}\nVersion: 1\\.0\\.0\\.0\nCreated: {time}\nEdited: {time}$", text);
        }

        [Fact]
        public void Exit_EndsTheMessageLoop()
        {
            var exitItem = new ContextMenus().Create().Items[2];
            var ticks = 0;
            var timer = new Timer { Interval = 500 };
            // The second tick ends a loop that the click did not end.
            timer.Tick += (sender, e) =>
            {
                if (ticks++ == 0)
                {
                    exitItem.PerformClick();
                }
                else
                {
                    Application.Exit();
                }
            };
            timer.Start();
            Application.Run();
            timer.Dispose();

            // If the click ended the loop, only one tick ran. If the click did not, the second
            // tick also ran and ticks is 2.
            Assert.Equal(1, ticks);
        }

        [Fact]
        public void Display_TakesAServiceUrlTooLongForTheTooltip()
        {
            using (var icon = new RadioHubIcon())
            {
                // There is no assertion. The test passes if Display and Dispose throw nothing.
                icon.Display("http://localhost:4321/RadioHubWithAVeryLongPathName/AndMore");
            }
        }

        /// <summary>
        /// Runs the exe's entry point as its users start it, in a domain of its own that reads the
        /// given configuration file. A Windows Forms timer does the user's part on its first tick
        /// and ends the message loop on its second. Returns what the program logged meanwhile.
        /// </summary>
        private static string RunProgram(string configFile, CrossAppDomainDelegate userPart)
        {
            // Only text written after this length is returned, so earlier runs' lines don't count.
            var before = ReadLog().Length;
            Exception failure = null;
            var thread = new Thread(() =>
            {
                var setup = new AppDomainSetup { ApplicationBase = Dir, ConfigurationFile = Path.Combine(Dir, configFile) };
                // The domain is named after the configuration file and reads its settings from
                // that file, not from the test's own.
                var domain = AppDomain.CreateDomain(configFile, null, setup);
                try
                {
                    domain.SetData("userPart", userPart);
                    // The timer is created here, before the program starts. Because it is on the
                    // same thread, it ticks in the message loop that the exe's Application.Run
                    // starts.
                    domain.DoCallBack(StartUserTimer);
                    domain.ExecuteAssembly(Path.Combine(Dir, "RadioHubTrayApp.exe"));
                }
                catch (Exception exc)
                {
                    failure = exc;
                }

                AppDomain.Unload(domain);
            });
            // Windows Forms needs an STA thread. The test's own thread may not be one, so a new
            // thread is made.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // If the loop does not end within 30 seconds, the test fails rather than hanging.
            Assert.True(thread.Join(30000));
            Assert.Null(failure);
            return ReadLog().Substring(before);
        }

        private static void StartUserTimer()
        {
            // The delegate was put in the domain's data by SetData. Null means there is no user
            // action and the first tick does nothing.
            var userPart = (CrossAppDomainDelegate) AppDomain.CurrentDomain.GetData("userPart");
            var ticks = 0;
            var timer = new Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                if (ticks++ == 0)
                {
                    userPart?.Invoke();
                }
                else
                {
                    Application.Exit();
                }
            };
            timer.Start();
        }

        private static void GetStatus()
        {
            using (var client = new WebClient())
            {
                // The JSON reply wraps the status string in quotes.
                Assert.Equal("\"Radio Hub Server 1.0.0.0\"", client.DownloadString("http://localhost:4321/RadioHub/status"));
            }
        }

        private static void ShowFormThatFailsToPaint()
        {
            var form = new Form();
            // The exception is raised while painting, on the UI thread. It is meant to reach
            // Application.ThreadException and so the wildcard log line.
            form.Paint += (sender, e) => throw new InvalidOperationException("Paint failed");
            form.Show();
        }

        /// <summary>
        /// Clicks the item and returns the text of the message box that it shows, closing the box;
        /// null when it shows none.
        /// </summary>
        private static string ClickForMessage(ToolStripItem item)
        {
            string text = null;
            // The click blocks while a modal box is shown. This timer ticks inside the box's own
            // loop, after 200 ms. It reads the text from the box form's private field and closes
            // the box, which lets the click return.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // The most recently opened form is taken to be the box.
                var box = Application.OpenForms.Cast<Form>().Last();
                text = (string) box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            timer.Start();
            item.PerformClick();
            // If no box was shown, the click returned before any tick, so text is still null.
            timer.Dispose();
            return text;
        }

        private static string ReadLog()
        {
            // A missing file counts as empty, so the length recorded before a run is 0.
            return File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";
        }
    }
}

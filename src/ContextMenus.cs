/*
 * Builds the tray icon's right-click menu with Log, About and Exit items, each wired to a private
 * click handler. Log finds the first NLog file target in the active configuration, renders its
 * file name for the current time and opens that file in Notepad. If no target or no file is found,
 * it shows a message box instead. About shows the running assembly's path, version and file times,
 * and Exit ends the message loop. No state is kept between calls, so each call to Create builds an
 * independent menu.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using NLog;
using NLog.Targets;
using System.IO;

namespace RadioHubTrayApp
{
    class ContextMenus
    {
        /// <summary>
        /// Items appear in the order they are added: Log, About, Exit.
        /// </summary>
        public ContextMenuStrip Create()
        {
            var menuStrip = new ContextMenuStrip();

            var logItem = new ToolStripMenuItem();
            logItem.Text = "Log";
            logItem.Click += Log_Click;
            logItem.Image = Properties.Resources.TextFile;
            menuStrip.Items.Add(logItem);

            var aboutItem = new ToolStripMenuItem();
            aboutItem.Text = "About";
            aboutItem.Click += About_Click;
            aboutItem.Image = Properties.Resources.TextFile;
            menuStrip.Items.Add(aboutItem);

            var exitItem = new ToolStripMenuItem();
            exitItem.Text = "Exit";
            exitItem.Click += Exit_Click;
            exitItem.Image = Properties.Resources.Exit;
            menuStrip.Items.Add(exitItem);

            return menuStrip;
        }

        private void Log_Click(object sender, EventArgs e)
        {
            DisplayLogFile();
        }

        private void About_Click(object sender, EventArgs e)
        {
            // The executing assembly's file is this program, so its path drives both the displayed
            // name and the two timestamp lookups.
            var fileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The round-trip "o" format puts a T between date and time, and replacing it with a
            // space makes the line easier to read.
            var displayMsg = "File: " + fileName + Environment.NewLine +
                             "Version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + Environment.NewLine +
                             "Created: " + System.IO.File.GetCreationTime(fileName).ToString("o").Replace("T", " ") + Environment.NewLine +
                             "Edited: " + System.IO.File.GetLastWriteTime(fileName).ToString("o").Replace("T", " ");
            MsgBox(displayMsg);
        }

        private void Exit_Click(object sender, EventArgs e)
        {
            // This stops the message loop started by Application.Run in Program, which lets
            // RunProgram leave its using block and dispose the tray icon.
            Application.Exit();
        }

        private void DisplayLogFile()
        {
            // Finds the first NLog file target, then display that
            var fileTarget = LogManager.Configuration.AllTargets
                .Where(t => t is FileTarget)
                .Select(t => (FileTarget) t)
                .FirstOrDefault();
            // Null here means the configuration holds no FileTarget at all.
            if (fileTarget == null)
            {
                MsgBox("No configured NLog file target found");
                return;
            }

            // To render the filename we need a LogEvent with the essential properties (just timestamp here)
            var eventInfo = new LogEventInfo {TimeStamp = DateTime.Now};

            // Render the file name
            var logFileName = fileTarget.FileName.Render(eventInfo);

            // A rendered name need not exist on disk, so checking first shows the user which path
            // was expected.
            if (!File.Exists(logFileName))
            {
                MsgBox("NLog file target does not exist: " + logFileName);
                return;
            }

            // Notepad runs as a separate process, and the tray app does not wait for it.
            Process.Start("notepad.exe", logFileName);
        }

        /// <summary>
        /// A single helper without caption or owner, used by About and by both log-file error
        /// paths.
        /// </summary>
        private void MsgBox(string msg)
        {
            System.Windows.Forms.MessageBox.Show(msg);
        }
        
    }
}

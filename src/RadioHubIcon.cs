using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace RadioHubTrayApp
{
    /// <summary>
    /// Owns the notification-area icon; dispose it so the icon is removed when the program ends.
    /// </summary>
    class RadioHubIcon : IDisposable
    {
        NotifyIcon _icon = new NotifyIcon();
 
        public void Dispose()
        {
            _icon.Dispose();
        }

        public void Display(string text)
        {
            var pid = Process.GetCurrentProcess().Id;
            _icon.Icon = Properties.Resources.SystemTrayApp;
            // NotifyIcon rejects tooltip text longer than 63 characters, so the text is cut to
            // its first 63.
            var tip = $"Radio Hub Server ({text}) [pid: {pid}]";
            _icon.Text = tip.Length > 63 ? tip.Substring(0, 63) : tip;
            _icon.Visible = true;
            _icon.ContextMenuStrip = new ContextMenus().Create();
        }
 
    }
}

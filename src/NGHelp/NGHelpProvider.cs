using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace NGHelp
{
    /// <summary>The screens that have a help topic of their own.</summary>
    public enum HelpScreenState
    {
        StartTab,
        ConfigandStatEnGroup,
        DataView,
        DiscoveredScannerList
    }

    /// <summary>
    /// Opens the help pages (help/ beside the program) in the browser, and knows which screen
    /// each tab shows.
    /// </summary>
    public static class NGHelpProvider
    {
        private static readonly Dictionary<int, HelpScreenState> _TabScreens = new Dictionary<int, HelpScreenState>();

        /// <summary>The index of the selected tab.</summary>
        public static int CurrentTab { get; set; }

        public static void AddTabScreen(int tab, HelpScreenState screen)
        {
            _TabScreens[tab] = screen;
        }

        /// <summary>Drops a tab's screen; the tabs after it move down by one.</summary>
        public static void RemoveTabScreen(int tab)
        {
            Dictionary<int, HelpScreenState> moved = new Dictionary<int, HelpScreenState>();
            foreach (KeyValuePair<int, HelpScreenState> entry in _TabScreens)
            {
                if (entry.Key < tab)
                {
                    moved[entry.Key] = entry.Value;
                }
                else if (entry.Key > tab)
                {
                    moved[entry.Key - 1] = entry.Value;
                }
            }
            _TabScreens.Clear();
            foreach (KeyValuePair<int, HelpScreenState> entry in moved)
            {
                _TabScreens[entry.Key] = entry.Value;
            }
        }

        /// <summary>The screen a tab shows; the Start tab's for a tab with none.</summary>
        public static HelpScreenState GetTabScreen(int tab)
        {
            HelpScreenState screen;
            return _TabScreens.TryGetValue(tab, out screen) ? screen : HelpScreenState.StartTab;
        }

        internal static string PageOf(HelpScreenState screen)
        {
            switch (screen)
            {
                case HelpScreenState.ConfigandStatEnGroup: return "configuration.html";
                case HelpScreenState.DataView: return "dataview.html";
                case HelpScreenState.DiscoveredScannerList: return "discoveredscanners.html";
                default: return "start.html";
            }
        }

        public static void ShowMainHelp()
        {
            ShowPage("index.html");
        }

        public static void ShowMainHelpAbout()
        {
            ShowPage("overview.html");
        }

        public static void ShowCurrentScreenHelp()
        {
            ShowPage(PageOf(GetTabScreen(CurrentTab)));
        }

        private static void ShowPage(string page)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help", page);
            try
            {
                Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("The help page " + file + " could not be opened: " + e.Message);
            }
        }
    }
}

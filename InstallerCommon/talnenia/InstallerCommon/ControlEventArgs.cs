using System;

namespace talnenia.InstallerCommon
{
    /// <summary>
    /// One progress or log event of the installer's work, as handed to each listener.
    /// </summary>
    public class ControlEventArgs : EventArgs
    {
        public string Text { get; }
        public int Percent { get; }
        public int DebugLevel { get; }
        public bool Display { get; }

        public ControlEventArgs(string DisplayString, int PercentDone, int DebugLevel, bool Display)
        {
            Text = DisplayString;
            Percent = PercentDone;
            this.DebugLevel = DebugLevel;
            this.Display = Display;
        }
    }
}

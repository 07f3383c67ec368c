namespace talnenia.Controller
{
    /// <summary>The program's controller: one instance, and the switch for debug logging.</summary>
    public sealed class Controller
    {
        public static bool IsDebugLog { get; set; }

        public static Controller Instance { get; } = new Controller();

        private Controller()
        {
        }
    }
}

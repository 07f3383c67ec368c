namespace talnenia.Controller
{
    public static class ControllerConstants
    {
        /// <summary>The tool ID under which System Shield's work is kept in the history.</summary>
        public const int SystemShieldToolId = 7;
    }
}

namespace talnenia.Common
{
    public static class TaskSchedulerConstants
    {
        /// <summary>The verb the scheduled definitions update passes to SSDefs.</summary>
        public const string AVDefs = "AVDefs";
    }
}

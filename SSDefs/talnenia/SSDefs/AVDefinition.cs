namespace talnenia.SSDefs
{
    /// <summary>
    /// Plain data holder; strings default to null and Size to zero until set.
    /// </summary>
    public class AVDefinition
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public string SHA256 { get; set; }
        public string NextId { get; set; }
        public string DefType { get; set; }
    }
}

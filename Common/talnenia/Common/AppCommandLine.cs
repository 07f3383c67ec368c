using System;
using System.Linq;

namespace talnenia.Common
{
    /// <summary>The command line: a verb, then options such as /debug (or -debug).</summary>
    public class AppCommandLine
    {
        public bool IsDebugLog { get; private set; }

        public void Validate(string[] args)
        {
            IsDebugLog = args.Skip(1).Any(a => a.TrimStart('/', '-').Equals("debug", StringComparison.OrdinalIgnoreCase));
        }
    }
}

/*
 * Checks the English Locale: installer window keys give non-empty text, an unknown key gives null,
 * and the conflict text keeps {ConflictingProduct} unfilled.
 */
using talnenia.InstallerCommon;
using Xunit;

namespace Tests.InstallerCommon
{
    public class LocaleTests
    {
        [Fact]
        public void The_window_keys_resolve_and_the_conflict_text_keeps_its_placeholder()
        {
            var locale = new Locale("en");
            foreach (var key in new[] { "ProgressInstallPreparing", "Update_Now", "agreeTextUpdateNow", "subtitleTextNoPrivacy" })
            {
                // The key is the assertion message, so a failure names it.
                Assert.False(string.IsNullOrEmpty(locale.GetString(key)), key);
            }
            Assert.Contains("{ConflictingProduct}", locale.GetString("ConflictTitle_TextBlock1"));
            Assert.Null(locale.GetString("NoSuchKey"));
        }
    }
}

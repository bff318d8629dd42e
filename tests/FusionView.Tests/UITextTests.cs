/*
 * Checks text lookup by key: a missing key comes back as the key itself, Format places its
 * argument into the stored text, and some keys reach their text through an alias.
 */
using TelviTec.FusionView.Resources;
using Xunit;

namespace FusionView.Tests
{
    public class UITextTests
    {
        [Fact]
        public void MissingKeyShowsTheKey()
        {
            Assert.Equal("NoSuchKey", UIText.Get("NoSuchKey"));
        }

        [Fact]
        public void FormattedTextCarriesItsArgument()
        {
            string text = UIText.Format("ErrRuleNoCameraFormat", "Lobby");

            Assert.NotEqual("ErrRuleNoCameraFormat", text);
            Assert.Contains("Lobby", text);
        }

        [Fact]
        public void AliasedLookupsFindTheirTexts()
        {
            Assert.Contains("Lobby", string.Format(UIText.Get("AlarmOnCamera"), "Lobby"));
            Assert.Contains("3", UIText.Format("RefreshingUserInfo", 3));
        }
    }
}

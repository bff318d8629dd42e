using TelviTec.FusionView.Resources;
using Xunit;

namespace FusionView.Tests.Resources
{
    public class StringTableTests
    {
        [Fact]
        public void FormattedTextCarriesItsArgument()
        {
            string text = UIText.Format("ErrRuleNoCameraFormat", "Lobby");

            Assert.NotEqual("ErrRuleNoCameraFormat", text);
            Assert.Contains("Lobby", text);
        }
    }
}

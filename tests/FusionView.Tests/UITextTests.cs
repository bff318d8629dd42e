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
    }
}

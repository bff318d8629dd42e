using System;
using System.IO;
using TelviTec.FusionView.Utilities;
using Xunit;

namespace FusionView.Tests.Utilities
{
    public class LoadTextFileTests
    {
        [Fact]
        public void MissingFileReadsAsEmptyText()
        {
            string missing = Path.Combine(Path.GetTempPath(), "fvtest" + Guid.NewGuid().ToString("N") + ".xml");

            Assert.Equal("", Util.LoadTextFile(missing));
        }
    }
}

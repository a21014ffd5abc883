using System.IO;
using Aras.Utils;
using Xunit;

namespace Tests
{
    public class UtilsTests
    {
        [Fact]
        public void U4_SizeAndChecksum()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");
            Assert.Equal(3, EasyFileInfo.GetFileSize(path));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", EasyFileInfo.GetFileChecksum(path));
        }
    }
}

using System.IO;
using System.Text;
using Xunit;

namespace Geometry.Tests
{
    public class ConversionHelpersTests
    {
        // ReadAllBytesFrom only reads, so a file another reader holds open (sharing reads only)
        // is still read.
        [Fact]
        public void ReadsAFileAnotherReaderHoldsOpen()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "G0 X1");
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Assert.Equal("G0 X1", Encoding.UTF8.GetString(ConversionHelpers.ReadAllBytesFrom(path)));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

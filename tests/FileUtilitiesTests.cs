using System.IO;
using Xunit;

namespace Geometry.Tests
{
    public class FileUtilitiesTests
    {
        // CopyDirectory passes its target subfolders joined with backslashes; each level is made.
        [Fact]
        public void BackslashSeparatedFolderIsCreated()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Assert.True(FileUtilities.TryRunCommandLine(root + "\\a\\b"));
                Assert.True(Directory.Exists(Path.Combine(Path.Combine(root, "a"), "b")));
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }
    }
}

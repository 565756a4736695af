using System.IO;
using System.Windows;
using Xunit;

namespace Geometry.Tests
{
    public class BinaryExtensionsTests
    {
        // WriteRect stores Rect.Empty as (+inf, +inf, -inf, -inf); ReadRect must give it back
        // instead of passing the negative width to the Rect constructor.
        [Fact]
        public void EmptyRectRoundTrips()
        {
            MemoryStream stream = new MemoryStream();
            new BinaryWriter(stream).WriteRect(Rect.Empty);
            stream.Position = 0;
            Assert.True(new BinaryReader(stream).ReadRect().IsEmpty);
        }
    }
}

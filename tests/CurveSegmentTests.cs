using System.Windows;
using System.Windows.Media;
using Xunit;

namespace Geometry.Tests
{
    public class CurveSegmentTests
    {
        // A transformed copy reports the angle and length of its new ends: turned a quarter and
        // doubled, (0,0)-(10,0) becomes (0,0)-(0,20).
        [Fact]
        public void TransformedCopyReportsItsNewAngleAndLength()
        {
            CurveSegment copy = new CurveSegment(new Point(0, 0), new Point(10, 0))
                .Transform(new Matrix(0, 2, -2, 0, 0, 0));

            Assert.Equal(270, copy.GetAngle(), 9);
            Assert.Equal(20, copy.GetLength(), 9);
        }
    }
}

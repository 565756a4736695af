using PririTra.Script;
using Xunit;

namespace Geometry.Tests
{
    public class PointTests
    {
        // Point.angle: degrees in [0, 360) with y pointing down, quadrants restored from the signs.
        [Theory]
        [InlineData(1, -1, 45)]
        [InlineData(1, 1, 315)]
        [InlineData(-1, -1, 135)]
        [InlineData(-1, 1, 225)]
        [InlineData(0, 1, 270)]
        [InlineData(-1, 0, 180)]
        public void AngleFollowsTheStatedQuadrants(double x, double y, double expected)
        {
            Assert.Equal(expected, new Point(0, 0).angle(new Point(x, y)), 9);
        }

        [Fact]
        public void PositionMovesTowardTheTarget()
        {
            Point p = new Point(0, 0).position(new Point(0, 2), 1);
            Assert.Equal(0, p.x, 9);
            Assert.Equal(1, p.y, 9);
        }
    }
}

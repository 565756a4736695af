using Xunit;

namespace Geometry.Tests
{
    public class CircularArcTests
    {
        // A mirroring scale: the radius doubles and the arc keeps its sweep.
        [Fact]
        public void TransformRecomputesTheArc()
        {
            var arc = new CircularArc(new System.Windows.Point(1, 0), new System.Windows.Point(0, 1),
                new System.Windows.Point(0, 0), false);
            var matrix = new System.Windows.Media.Matrix(2, 0, 0, -2, 0, 0);
            PathSegment result = arc.Transform(matrix);
            Assert.Equal(2.0, result.Radius(), 9);
            Assert.Equal(arc.GetSweepAngle(), result.GetSweepAngle(), 9);
        }
    }
}

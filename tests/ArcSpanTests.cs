using System;
using System.Windows;
using System.Windows.Media;
using Xunit;

namespace Geometry.Tests
{
    public class ArcSpanTests
    {
        // A quarter arc mirrored about the Y axis and doubled keeps its sweep on the mirrored side
        // and takes the doubled radius.
        [Fact]
        public void AMirroringScaleGivesTheMirroredArcAndItsRadius()
        {
            ArcSpan arc = new ArcSpan(new Point(10, 0), new Point(0, 10), new Point(0, 0), false);
            CurveSegment image = arc.Transform(new Matrix(-2, 0, 0, 2, 0, 0));
            Assert.Equal(20, image.GetWeight(), 9);
            Assert.True(image.IsWithinEllipse(new Point(-20 / Math.Sqrt(2), 20 / Math.Sqrt(2))));
        }
    }
}

using System.IO;
using System.Reflection;
using System.Text;
using TORVITRO.Motion;
using Xunit;

namespace Geometry.Tests
{
    /// <summary>
    /// No serial port can be opened here, so the frames are read from the driver's own traffic log,
    /// which records every frame it sends.
    /// </summary>
    public class CncDriverTests
    {
        readonly InterpCNC14 driver = new InterpCNC14();
        readonly MemoryStream traffic = new MemoryStream();

        public CncDriverTests()
        {
            typeof(InterpCNC14).GetField("wr", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(driver, new StreamWriter(traffic) { AutoFlush = true });
        }

        string[] Frames()
        {
            return Encoding.UTF8.GetString(traffic.ToArray()).Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void AMoveNamesTheMajorAxisFirstAndItsRateOnlyWhenItChanges()
        {
            Assert.True(driver.MoveAxes(new[] { 100, -250, 0, 30 }, 500));
            Assert.True(driver.MoveAxes(new[] { 0, 0, 5, 0 }, 500));
            Assert.False(driver.MoveAxes(new[] { 0, 0, 0, 0 }, 500));
            Assert.Equal(new[] { "ly250X100A30V500;", "lZ5;" }, Frames());
        }

        [Fact]
        public void BufferedMovesGoOutOnFlushInTheirOrder()
        {
            Assert.True(driver.MoveAxes(0, new[] { 0, 0, 0, 0 }, 200));
            Assert.True(driver.MoveAxes(0, new[] { 40, 0, 5, 0 }, new[] { -1, 1, 1, 1 }, 300));
            Assert.Empty(Frames());
            driver.Flush2();
            Assert.True(driver.IsRunning);
            Assert.Equal(new[] { "lX0V200;", "lx40Z5V300;" }, Frames());
        }
    }
}

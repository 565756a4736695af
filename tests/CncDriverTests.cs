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
    
        [Fact]
        public void TheFifthAxisIsWrittenThoughNoPositionIsKeptForIt()
        {
            driver.WriteAxe(4, 120);
            Assert.Equal(new[] { "WC120;" }, Frames());
        }

        [Fact]
        public void OutputsAreNumberedFromOneAndSetAsABitMask()
        {
            driver.WritePort(0, 0);
            driver.WritePort(2, 1);
            driver.WritePort(5, 1);
            driver.WritePorts(new double[] { 1, 0, 0, 2, 0, 0, 0, 0, 0, -1 });
            Assert.Equal(new[] { "OR1;", "OS3;", "OA9;" }, Frames());
        }

        [Fact]
        public void ThePwmDutyIsScaledTo500AndCapped()
        {
            driver.PWM(0, 0, 24000, 12000);
            driver.PWM(0, 0, 1000, 5000);
            Assert.Equal(new[] { "WM250;", "WM500;" }, Frames());
        }

        [Fact]
        public void OnlyAChoiceListChangesTheBaudRate()
        {
            driver.SetProperty(1, "256000");
            Assert.Equal("115200", ((string[])driver.GetProperty(1))[0]);
            driver.SetProperty(1, new[] { "256000", "115200", "256000" });
            Assert.Equal("256000", ((string[])driver.GetProperty(1))[0]);
            driver.SetProperty(1, new[] { "9600" });
            Assert.Equal("256000", ((string[])driver.GetProperty(1))[0]);
        }
    }
}

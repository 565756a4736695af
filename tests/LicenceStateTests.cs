using Xunit;

namespace Geometry.Tests
{
    public class LicenceStateTests
    {
        // The G-code cut-off and the activation dialog ask IsActive: active once the licence
        // signals ready, or while a feature lock is held; releasing the lock leaves the ready state.
        [Fact]
        public void ActiveOnlyWhenReadyOrLocked()
        {
            var tracker = new StateTracker();
            Assert.False(tracker.IsActive());
            tracker.AcquireLock();
            Assert.True(tracker.IsActive());
            tracker.ReleaseLock();
            Assert.False(tracker.IsActive());
            tracker.SignalReady();
            Assert.True(tracker.IsActive());
            tracker.ResetReady();
            Assert.False(tracker.IsActive());
        }
    }
}

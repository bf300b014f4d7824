using System;
using System.Linq;
using ClientPlatform;
using ClientPlatform.WindowsClientPlatform;
using Xunit;

namespace CalClient.Tests
{
    public class WindowsPlatformTests
    {
        [Fact]
        public void BothDisplaysAreFoundWithTheirIdentity()
        {
            using (var observer = new StandInDisplays().NewObserver())
            {
                Assert.Equal(2, observer.AvailableMonitors.Count);
                IMonitor withEdid = observer.AvailableMonitors[0], without = observer.AvailableMonitors[1];
                Assert.True(withEdid.UsingEDID);
                Assert.Equal("LG ULTRAFINE", withEdid.Name);
                Assert.Equal("312NTAB1C245", withEdid.SerailNumber);
                Assert.Equal("GSM", withEdid.Manufacturer);
                Assert.Equal("5&1a2b3c&0&uid256", withEdid.PnPID);
                Assert.Equal(new System.Drawing.Rectangle(0, 0, 3840, 2160), withEdid.MonitorBounds);
                Assert.False(without.UsingEDID);
                Assert.Equal("Generic PnP Monitor", without.Name);
                Assert.Equal(new System.Drawing.Rectangle(3840, 0, 1920, 1080), without.MonitorBounds);
            }
        }
    }
}

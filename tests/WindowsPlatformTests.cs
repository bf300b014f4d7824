/*
 * Drives WindowMonitorObserver over the two displays that StandInDisplays describes. The tests
 * cover detection, default profiles, profile edits, gamma ramps, DDC values, the ICC disable flag,
 * monitor/profile keys and live changes to the displays file. Many tests open an observer, act on
 * it and dispose it through using. They then open a second observer on the same StandInDisplays to
 * see what the database kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CL3EventAggregator;
using CL3EventAggregator.Events;
using ClientPlatform;
using ClientPlatform.WindowsClientPlatform;
using Xunit;

namespace CalClient.Tests
{
    public class WindowsPlatformTests
    {
        private static string[] ProfileNames(IMonitor monitor)
        {
            return monitor.Profiles.Select(p => p.Name).ToArray();
        }

        /// <summary>
        /// Builds a 256-entry ramp whose channels rise at different slopes (200, 100 and 50 per
        /// step), so a mixed-up channel shows, and offset tells two ramps apart. The largest value
        /// used is Ramp(99)'s 255*200+99 = 51099, which fits a ushort.
        /// </summary>
        private static RAMP Ramp(int offset)
        {
            var ramp = new RAMP();
            for (int i = 0; i < 256; i++)
            {
                ramp.Red[i] = (ushort)(i * 200 + offset);
                ramp.Green[i] = (ushort)(i * 100 + offset);
                ramp.Blue[i] = (ushort)(i * 50 + offset);
            }
            return ramp;
        }

        [Fact]
        public void BothDisplaysAreFoundWithTheirIdentity()
        {
            using (var observer = new StandInDisplays().NewObserver())
            {
                Assert.Equal(2, observer.AvailableMonitors.Count);
                // The display with EDID data is listed first; the second has none and falls back
                // to a generic name.
                IMonitor withEdid = observer.AvailableMonitors[0], without = observer.AvailableMonitors[1];
                Assert.True(withEdid.UsingEDID);
                Assert.Equal("LG ULTRAFINE", withEdid.Name);
                Assert.Equal("312NTAB1C245", withEdid.SerialNumber);
                // EDID_DisplayDetails is read on its own, finds one EDID entry, and reports a
                // numeric serial separate from the string serial the monitor gives.
                Assert.Equal(123456u, EDID_DisplayDetails.GetMonitorDetails().Single().SerialNumberInt);
                Assert.Equal("GSM", withEdid.Manufacturer);
                Assert.Equal("5&1a2b3c&0&uid256", withEdid.PnPID);
                Assert.Equal(new System.Drawing.Rectangle(0, 0, 3840, 2160), withEdid.MonitorBounds);
                Assert.False(without.UsingEDID);
                Assert.Equal("Generic PnP Monitor", without.Name);
                // The second display sits to the right of the first: its X of 3840 equals the
                // first display's width.
                Assert.Equal(new System.Drawing.Rectangle(3840, 0, 1920, 1080), without.MonitorBounds);
            }
        }

        [Fact]
        public void FirstStartMakesTheDefaultProfilesAndASecondStartFindsThem()
        {
            var displays = new StandInDisplays();
            int[] ids;
            using (var observer = displays.NewObserver())
            {
                foreach (IMonitor monitor in observer.AvailableMonitors)
                {
                    // A new database gets two profiles per monitor: a read-only bypass profile
                    // first, then a writable Standard profile that starts as current.
                    Assert.Equal(new[] { "Bypass - Uncalibrated", "Standard" }, ProfileNames(monitor));
                    Assert.True(monitor.Profiles[0].IsReadonly);
                    Assert.False(monitor.Profiles[1].IsReadonly);
                    Assert.Equal("Standard", monitor.CurrentProfile.Name);
                }
                ids = observer.AvailableMonitors.Select(m => m.MonitorID).ToArray();
            }
            using (var observer = displays.NewObserver())
            {
                // Equal IDs on the second start show the monitors were found in the database
                // rather than added again.
                Assert.Equal(ids, observer.AvailableMonitors.Select(m => m.MonitorID));
                Assert.All(observer.AvailableMonitors, m => Assert.Equal(new[] { "Bypass - Uncalibrated", "Standard" }, ProfileNames(m)));
                Assert.All(observer.AvailableMonitors, m => Assert.Equal("Standard", m.CurrentProfile.Name));
            }
        }

        [Fact]
        public void ProfileChangesAreKeptAndReadOnlyProfilesRefuseThem()
        {
            var displays = new StandInDisplays();
            using (var observer = displays.NewObserver())
            {
                IMonitor monitor = observer.AvailableMonitors[1];
                // AddProfile makes the new profile current, so the Rename and Save that follow act
                // on it.
                monitor.AddProfile("Untitled Profile");
                Assert.Equal("Untitled Profile", monitor.CurrentProfile.Name);
                Assert.True(monitor.CurrentProfile.Rename("Evening"));
                Assert.True(monitor.CurrentProfile.Save());
                monitor.AddProfile("Doomed");
                Assert.True(monitor.DeleteCurrentProfile());
                // Choosing Evening after the delete is what the second start must remember as
                // current.
                monitor.CurrentProfile = monitor.Profiles.Single(p => p.Name == "Evening");

                IMonitorProfileDBStore bypass = monitor.Profiles[0];
                Assert.False(bypass.Rename("Mine"));
                Assert.False(bypass.Save());
            }
            using (var observer = displays.NewObserver())
            {
                IMonitor monitor = observer.AvailableMonitors[1];
                // Doomed is gone and Evening follows Standard, so the delete and the rename both
                // reached the database.
                Assert.Equal(new[] { "Bypass - Uncalibrated", "Standard", "Evening" }, ProfileNames(monitor));
                Assert.Equal("Evening", monitor.CurrentProfile.Name);
            }
        }

        [Fact]
        public void TheProfileMadeCurrentOnDeleteIsCurrentAtTheNextStartAndTheLastOneIsKept()
        {
            var displays = new StandInDisplays();
            string current;
            using (var observer = displays.NewObserver())
            {
                IMonitor monitor = observer.AvailableMonitors[1];
                monitor.AddProfile("Doomed");
                // Three profiles drop to two and then one. The third delete returns false and
                // keeps the last profile. Which profile survives is not assumed; its name is only
                // recorded in current.
                Assert.True(monitor.DeleteCurrentProfile());
                Assert.True(monitor.DeleteCurrentProfile());
                Assert.False(monitor.DeleteCurrentProfile());
                current = monitor.CurrentProfile.Name;
            }
            using (var observer = displays.NewObserver())
            {
                Assert.Equal(new[] { current }, ProfileNames(observer.AvailableMonitors[1]));
                Assert.Equal(current, observer.AvailableMonitors[1].CurrentProfile.Name);
            }
        }

        [Fact]
        public void GammaRampReachesTheDisplayAndComesBackFromTheProfile()
        {
            using (var observer = new StandInDisplays().NewObserver())
            {
                IMonitor monitor = observer.AvailableMonitors[0];
                int lutChanges = 0;
                observer.LutChanged += (s, e) => lutChanges++;
                RAMP calibrated = Ramp(7);
                monitor.SetUserGammaRamp(calibrated);
                Assert.Equal(1, lutChanges);
                // Saving stores the calibrated ramp with the current profile.
                Assert.True(monitor.CurrentProfile.Save());

                monitor.SetUserGammaRamp(Ramp(99));
                // Assigning the current profile to itself reloads it, replacing Ramp(99) with the
                // saved ramp. Only the Green channel is compared.
                monitor.CurrentProfile = monitor.CurrentProfile;

                Assert.Equal(calibrated.Green, monitor.UserGammaRamp.Green);
            }
        }

        [Fact]
        public void DDC_DefaultsAreStoredAndAProfileRestoresItsValues()
        {
            using (var observer = new StandInDisplays().NewObserver())
            {
                IMonitor monitor = observer.AvailableMonitors[0];
                IMonitorDDCSupport ddc = monitor.MonitorDDC;
                Assert.True(ddc.DDC_Supported && ddc.DDC_Enabled);
                Assert.Contains(ddc.VCP_Description.HexDecoded, item => item.Name == "16");
                ushort brightness = 0, max = 0, flags = 0, min = 0;
                // GetLLCapVals fills the current value, max, flags and min by ref for a VCP code;
                // here it reads the starting value of 0x10.
                Assert.True(ddc.GetLLCapVals(0x10, ref brightness, ref max, ref flags, ref min));

                ddc.CreateDefaultDDC();
                Assert.True(ddc.DDC_DefaultsSet);
                // CreateDefaultDDC stores defaults keyed by VCP code: 0x10 holds the value just
                // read, while 0x60 is not stored.
                Assert.Equal(brightness, monitor.MonitorDB.GetDefaultDDC()[0x10]);
                Assert.False(monitor.MonitorDB.GetDefaultDDC().ContainsKey(0x60));

                Assert.True(monitor.CurrentProfile.Save());
                // The new value is one below the old, or 1 when the old was 0, so it always
                // differs and the restore can be seen.
                Assert.True(ddc.SetCapValue(0x10, (ushort)(brightness == 0 ? 1 : brightness - 1)));
                // Select(true) reapplies the profile's saved VCP values, which brings 0x10 back.
                monitor.CurrentProfile.Select(true);

                ushort restored = 0;
                Assert.True(ddc.GetLLCapVals(0x10, ref restored, ref max, ref flags, ref min));
                Assert.Equal(brightness, restored);
            }
        }

        [Fact]
        public void DisablingICCIsStoredLeavesTheDisplayAloneAndRestoreReselects()
        {
            var displays = new StandInDisplays();
            RAMP calibrated = Ramp(3);
            using (var observer = displays.NewObserver())
            {
                IMonitor monitor = observer.CurrentMonitor;
                monitor.SetUserGammaRamp(calibrated);
                Assert.True(monitor.CurrentProfile.Save());
                // Turning the flag on puts the default ramp on the display even though a
                // calibrated ramp was just saved.
                monitor.bDisableICC = true;
                Assert.Equal(monitor.DefaultGammaRamp.Red, monitor.UserGammaRamp.Red);
            }
            using (var observer = displays.NewObserver())
            {
                IMonitor monitor = observer.CurrentMonitor;
                Assert.True(monitor.bDisableICC);
                // With the flag still set from the database, selecting the profile does not put
                // its ramp on the display.
                monitor.CurrentProfile.Select(true);
                Assert.Equal(monitor.DefaultGammaRamp.Red, monitor.UserGammaRamp.Red);

                monitor.bDisableICC = false;
                // After the flag is cleared, a RestoreICCEvent carrying this monitor's ID puts the
                // saved ramp back on the display.
                EventAggregator.Instance.Publish(new RestoreICCEvent(monitor.MonitorID));
                Assert.Equal(calibrated.Red, monitor.UserGammaRamp.Red);
            }
            using (var observer = displays.NewObserver())
            {
                // A third start confirms that the cleared flag was stored as well.
                Assert.False(observer.CurrentMonitor.bDisableICC);
            }
        }

        [Fact]
        public void MonitorAndProfileKeysAgree()
        {
            using (var observer = new StandInDisplays().NewObserver())
            {
                var list = observer.GetMonitorProfileList();
                IMonitor second = observer.AvailableMonitors[1];
                // Key 1 is the first monitor's Standard profile and 257 (256 + 1) is the second's,
                // so the two monitors' keys lie 256 apart here.
                Assert.Equal(new[] { 1, 256 + 1 }, list.Keys);
                Assert.Equal(second.UniqueName + " Standard", list[257]);

                second.AddProfile("Night");
                // Night's key is found by its name suffix rather than assumed.
                int night = observer.GetMonitorProfileList().Single(p => p.Value.EndsWith(" Night")).Key;
                observer.SetMonitorAndProfile(257);
                Assert.Equal(257, observer.GetCurrentMonitorAndProfileID().Key);
                Assert.Same(second, observer.CurrentMonitor);

                observer.SetMonitorAndProfile(night);
                // The pair holds the key as a ushort and the monitor's UniqueName followed by the
                // profile name.
                Assert.Equal(new System.Collections.Generic.KeyValuePair<ushort, string>((ushort)night, second.UniqueName + " Night"), observer.GetCurrentMonitorAndProfileID());
            }
        }

        [Fact]
        public void ADisplayWrittenIntoTheFileIsAddedAndDroppedWhenRemovedAndANullMonitorStandsInForNone()
        {
            var displays = new StandInDisplays();
            using (var observer = displays.NewObserver())
            {
                // AutoResetEvent clears itself on each successful WaitOne, so each of the three
                // waits needs a new AvailableMonitorsChanged.
                var changed = new AutoResetEvent(false);
                observer.AvailableMonitorsChanged += (s, e) => changed.Set();
                string[] original = File.ReadAllLines(displays.DisplaysFile);
                // The observer is not called here; it must notice the edited file itself and raise
                // AvailableMonitorsChanged within 10 s.
                File.AppendAllLines(displays.DisplaysFile, new[] { @"\\.\DISPLAY3|Projector|\\?\display#default_monitor#4&aa&0&uid258#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}|\Registry\Machine\System\CurrentControlSet\Control\Class\{4d36e96e-e325-11ce-bfc1-08002be10318}\0003|0,2160,1280,2880||" });

                Assert.True(changed.WaitOne(10000));
                Assert.Equal(new[] { "LG ULTRAFINE", "Generic PnP Monitor", "Projector" }, observer.AvailableMonitors.Select(m => m.Name));
                observer.CurrentMonitor = observer.AvailableMonitors[2];

                File.WriteAllLines(displays.DisplaysFile, original);
                Assert.True(changed.WaitOne(10000));
                Assert.Equal(new[] { "LG ULTRAFINE", "Generic PnP Monitor" }, observer.AvailableMonitors.Select(m => m.Name));
                // Removing the current display moves CurrentMonitor to the first display that
                // remains.
                Assert.Same(observer.AvailableMonitors[0], observer.CurrentMonitor);

                File.WriteAllText(displays.DisplaysFile, "");
                Assert.True(changed.WaitOne(10000));
                // With no displays, the list holds a single NullMonitor, which becomes current.
                Assert.IsType<NullMonitor>(Assert.Single(observer.AvailableMonitors));
                Assert.Same(observer.AvailableMonitors[0], observer.CurrentMonitor);
            }
        }
    }
}

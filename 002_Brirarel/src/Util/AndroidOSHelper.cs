/*
 * Works out which Android release the device runs and exposes that release's capability flags. The
 * constructor parses Build.VERSION.Release with FirmwareVersionParser. It then matches the result
 * against a fixed list of release descriptors by major and minor number. A version newer than the
 * newest entry maps to that entry, and an unparsed or unmatched version falls back to a
 * Gingerbread descriptor. IsSupportH264Codec reads the H.264 flag of the chosen descriptor.
 */
using System;
using Android;
using System.Collections.Generic;
using Android.OS;
using Brirarel.Util.OSVersions;

namespace Brirarel.Util
{
    public class AndroidOSHelper
    {
        public AndroidOSVersion CurrentVersion { get; private set; }

        private readonly List<AndroidOSVersion> _existingAndroidVersions = new List<AndroidOSVersion>(8)
        {
            new Froyo(),
            new Gingerbread(), 
            new IceCreamSandwich(), 
            new JellyBean_4_1(), 
            new JellyBean_4_2(), 
            new JellyBean_4_3(),
            new KitKat(),
            new Lollipop()
        };

        private readonly AndroidOSVersion _latestAndroidOS = new Lollipop();
        private bool _useH264Codec = true;

        public AndroidOSHelper()
        {
            var firmware = GetFirmwareVersion();
            // A failed parse yields a NullFirmwareVersion, whose IsNull is true, so Gingerbread is
            // chosen without comparing numbers.
            CurrentVersion = firmware.IsNull ? new Gingerbread() : DetermineCurrentOsVersion(firmware);
        }

        public bool IsSupportH264Codec()
        {
            return CurrentVersion.SupportH264Codec;
        }

        private FirmwareVersion GetFirmwareVersion()
        {
            try
            {
                var parser = new FirmwareVersionParser();

                var strFwVersion = Build.VERSION.Release;
                return parser.Parse (strFwVersion);
            }
            catch (Exception ex)
            {
                // Parse throws ArgumentException for empty strings and strings without a leading
                // digit. If Log is null, the ?. skips logging and the null object is still
                // returned.
                Manager.AndroidApplicationManager.Log?.LogError(ex, "AD67D247-6B12-4C8E-AAF9-E355476DCD05", "Error while getting firmware version");
                return new NullFirmwareVersion();
            }
        }

        private AndroidOSVersion DetermineCurrentOsVersion(FirmwareVersion firmware)
        {
            // Comparison uses major, then minor. Both 6.0 and 5.1 are greater than 5.0, so each
            // returns the Lollipop descriptor.
            if (firmware > _latestAndroidOS.Version)
                return _latestAndroidOS;

            foreach (var versions in this._existingAndroidVersions)
            {
                if (FirmwareVersion.IsEquals(firmware, versions.Version))
                {
                    // Writes the device build number into the matched descriptor that lives in the
                    // list, so the change stays on that instance.
                    versions.Version.Build = firmware.Build;
                    return versions;
                }
            }

            // Reached for versions between entries, such as 3.2.
            return new Gingerbread();
        }
    }
}

/*
 * Describes Android releases as descriptor objects, and parses and compares firmware version
 * numbers. Each AndroidOSVersion subclass fixes a major.minor version and two capability flags:
 * Holo theme from 3.0 on and H.264 from 4.1 on. FirmwareVersionParser turns a release string into
 * a FirmwareVersion. FirmwareVersion compares versions by major and minor only and ignores Build.
 * NullFirmwareVersion marks a version that could not be read.
 */
using System;
using System.Text.RegularExpressions;

namespace Brirarel.Util
{
    #region OS Versions

    #region Android

    /// <summary>
    /// The setters are protected, so only subclass constructors fill in the version and the flags.
    /// </summary>
    public abstract class AndroidOSVersion
    {
        public FirmwareVersion Version { get; protected set; }
        public bool SupportHoloTheme { get; protected set; }
        public bool SupportH264Codec { get; protected set; }

        protected AndroidOSVersion()
        {
        }
    }

    public class Gingerbread : AndroidOSVersion
    {
        public Gingerbread()
        {
            Version = new FirmwareVersion(2, 3, 0);
            SupportHoloTheme = false;
            SupportH264Codec = false;
        }
    }

    public class Froyo : AndroidOSVersion
    {
        public Froyo()
        {
            Version = new FirmwareVersion(2, 2, 0);
            SupportHoloTheme = false;
            SupportH264Codec = false;
        }
    }

    public class Honeycomb : AndroidOSVersion
    {
        public Honeycomb()
        {
            Version = new FirmwareVersion(3, 0, 0);
            SupportHoloTheme = true;
            SupportH264Codec = false;
        }
    }

    public class IceCreamSandwich : AndroidOSVersion
    {
        public IceCreamSandwich()
        {
            Version = new FirmwareVersion(4, 0, 0);
            SupportHoloTheme = true;
            SupportH264Codec = false;
        }
    }

    public class JellyBean_4_1 : AndroidOSVersion
    {
        public JellyBean_4_1()
        {
            Version = new FirmwareVersion(4, 1, 0);
            SupportHoloTheme = true;
            SupportH264Codec = true;
        }
    }

    public class JellyBean_4_2 : AndroidOSVersion
    {
        public JellyBean_4_2()
        {
            Version = new FirmwareVersion(4, 2, 0);
            SupportHoloTheme = true;
            SupportH264Codec = true;
        }
    }

    public class JellyBean_4_3 : AndroidOSVersion
    {
        public JellyBean_4_3()
        {
            Version = new FirmwareVersion(4, 3, 0);
            SupportHoloTheme = true;
            SupportH264Codec = true;
        }
    }

    public class KitKat : AndroidOSVersion
    {
        public KitKat()
        {
            Version = new FirmwareVersion(4, 4, 0);
            SupportHoloTheme = true;
            SupportH264Codec = true;
        }
    }

    public class Lollipop : AndroidOSVersion
    {
        public Lollipop()
        {
            Version = new FirmwareVersion(5, 0, 0);
            SupportHoloTheme = true;
            SupportH264Codec = true;
        }
    }

    #endregion

    #endregion
}

namespace Brirarel.Util.OSVersions
{
    #region Helpers

    public class FirmwareVersionParser
    {
        /// <summary>
        /// The unescaped '.?' matches any single character, so "4.4.2" gives 4,4,2 and "4-1" gives
        /// 4,1,0. Missing groups match empty, so "5" gives 5,0,0.
        /// </summary>
        private const string FirmwareVersionPattern = @"(?<major>\d*).?(?<minor>\d*).?(?<build>\d*)";

        public FirmwareVersion Parse(string rawFirmwareVersionString)
        {
            if (string.IsNullOrEmpty(rawFirmwareVersionString))
                throw new ArgumentException("Incorrect firmware version string");

            var match = Regex.Match(rawFirmwareVersionString, FirmwareVersionPattern);

            // The match always starts at the first index that can match, so a string such as
            // "v4.4" gets an empty major group and is rejected.
            if (string.IsNullOrEmpty(match.Groups["major"].Value))
                throw new ArgumentException("Incorrect firmware version string");

            int major;
            // A non-empty digit run fails TryParse only on overflow, which leaves the value as 0.
            int.TryParse(match.Groups["major"].Value, out major);

            int minor;
            int.TryParse(match.Groups["minor"].Value, out minor);

            int build;
            // An empty build group leaves build at 0.
            int.TryParse(match.Groups["build"].Value, out build);

            return new FirmwareVersion(major, minor, build);
        }
    }

    #endregion
}

namespace Brirarel.Util
{
    #region FirmwareVersions

    public class FirmwareVersion
    {
        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Build { get; set; }

        public virtual bool IsNull => false;

        public FirmwareVersion(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        /// <summary>
        /// Build is ignored, so 4.4.2 equals 4.4.0. Both arguments must be non-null.
        /// </summary>
        public static bool IsEquals(FirmwareVersion ver1, FirmwareVersion ver2)
        {
            return ver1.Major == ver2.Major && ver1.Minor == ver2.Minor;
        }

        /// <summary>
        /// C# requires &gt; and &lt; to be declared as a pair. Like IsEquals, both operators
        /// compare only major and minor and dereference both operands.
        /// </summary>
        public static bool operator >(FirmwareVersion ver1, FirmwareVersion ver2)
        {
            if (ver1.Major != ver2.Major)
                return ver1.Major > ver2.Major;

            return ver1.Minor > ver2.Minor;
        }

        public static bool operator <(FirmwareVersion ver1, FirmwareVersion ver2)
        {
            if (ver1.Major != ver2.Major)
                return ver1.Major < ver2.Major;

            return ver1.Minor < ver2.Minor;
        }
    }

    public class NullFirmwareVersion : FirmwareVersion
    {
        /// <summary>
        /// Every component is -1. Callers should test IsNull rather than compare these numbers.
        /// </summary>
        public NullFirmwareVersion()
            : base(-1, -1, -1)
        {}

        public override bool IsNull => true;
    }

    #endregion
}

/*
 * Gives process-wide, lazily created instances of the Android OS helper, the audio player keeper
 * and the logger. Each getter takes the same lock, builds its object on first use and then returns
 * that single instance to every caller. The logger writes under a Logs folder inside the Personal
 * special folder.
 */
using System;
using System.IO;
using Common.Sound;
using Core.Helpers.Logging;
using Brirarel.Util;

namespace Manager
{
    public static class AndroidApplicationManager
    {
        private static AndroidOSHelper _androidOsHelper = new AndroidOSHelper();
        private static AudioPlayerKeeper _audioPlayerKeeper;
        private static ILogger _log;
        private static object _lockObj = new object();

        public static object LockObj
        {
            // Returns the lock object and creates one if the field is null; every getter below
            // locks on this value.
            get => _lockObj ?? (_lockObj = new object());
        }

        /// <summary>
        /// Помощник работы с окнами Android
        /// </summary>
        public static AndroidOSHelper AndroidOsHelper
        {
            get
            {
                // Holding the lock while checking and creating keeps two threads from each
                // building their own instance on first access.
                lock (LockObj)
                {
                    if (_androidOsHelper == null)
                        _androidOsHelper = new AndroidOSHelper();
                    return _androidOsHelper;
                }
            }
        }

        public static AudioPlayerKeeper AudioPlayerKeeper
        {
            get
            {
                lock (LockObj)
                {
                    if (_audioPlayerKeeper == null)
                        _audioPlayerKeeper = new AudioPlayerKeeper(new Brirarel.Sound.AndroidAudioPlayer(), new Brirarel.Sound.AndroidAudioPlayerConfigFactory());
                    return _audioPlayerKeeper;
                }
            }
        }

        public static ILogger Log
        {
            get
            {
                lock (LockObj)
                {
                    if (_log == null)
                        _log = CreateLogger();
                    return _log;
                }
            }
        }

        private static ILogger CreateLogger()
        {
            var logsFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Logs");
            return new NLogLogger(logsFolderPath);
        }
    }
}

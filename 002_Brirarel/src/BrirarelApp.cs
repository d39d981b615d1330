/*
 * Android application class that records itself as the process-wide instance and sets up
 * current-activity tracking when the app is created. Its manifest attributes request hardware
 * acceleration and a large heap.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Brirarel.Storage;
using Plugin.CurrentActivity;

namespace Brirarel
{
    /// <summary>
    /// Базовый класс, в котором выполяются старт и инициализация всего
    /// приложения под Android.
    /// </summary>
    [Application(
        ManageSpaceActivity = typeof(MainActivity),
        HardwareAccelerated = true,
        LargeHeap = true
    )]
    public class BrirarelApp : Application
    {
        /// <summary>
        /// Guards reads of _instance in GetInstance.
        /// </summary>
        private static readonly object LockObj = new object();
        private static BrirarelApp _instance;

        /// <summary>
        /// Получить инстанс приложения.
        /// </summary>
        /// <returns>Инстанс запущенного приложения.</returns>
        public static BrirarelApp GetInstance()
        {
            lock (LockObj)
            {
                // Returns null until OnCreate has run.
                return _instance;
            }
        }

        /// <inheritdoc />
        public BrirarelApp(IntPtr javaReference, JniHandleOwnership transfer) :
            base(javaReference, transfer)
        {
        }

        /// <inheritdoc />
        public override void OnCreate()
        {
            // The instance is stored before base.OnCreate and the plugin setup, so GetInstance
            // already returns this app while they run.
            _instance = this;
            base.OnCreate();
            CrossCurrentActivity.Current.Init(this);
        }

        /// <inheritdoc />
        public override void OnTrimMemory(TrimMemory level)
        {
            base.OnTrimMemory(level);
        }

        public override void OnTerminate()
        {
            // Logs at error level with the tag BrirarelApp before the base handler runs.
            Log.Error("BrirarelApp", "OnTerminate");
            base.OnTerminate();
        }
    }
}

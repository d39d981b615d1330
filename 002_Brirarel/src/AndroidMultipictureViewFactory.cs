using System;
using System.IO;
using System.Linq;
using Android.Graphics;
using Core.Helpers.Cache;
using Core.Helpers.Helpers;
using Core.Helpers.Logging;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.Storage;
using Brirarel.Cache;
using Brirarel.Fragments;
using Prism.Events;

namespace Brirarel
{
    /// <summary>
    /// Класс для создания формы мультикартинки на андроид переключения
    /// (сетка, лист с картинками). Общая реализация для Нативных проигрывателей.
    /// Предоставляет общие свойства, сущности и методы.
    /// </summary>
    internal class AndroidMultipictureViewFactory : IMultipictureViewFactory
    {
        /// <summary>
        /// One cache serves every view this factory creates. The factory is registered as a
        /// singleton, so the cache lasts for the whole process.
        /// </summary>
        private readonly ImageCache<Bitmap> _imageCache;

        /// <inheritdoc />
        public AndroidMultipictureViewFactory(IEventAggregator eventAggregator, ILogger logger)
        {
            // Previews are stored under the app's personal folder, in the subfolder named by
            // CacheStorage.CameraPreviewsFolderName.
            var previewsPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                CacheStorage.CameraPreviewsFolderName);
            var mpSize = new Size(100, 100);
            var diskCache = new DiskImageCache<Bitmap>(new BitmapSerializer(previewsPath, mpSize));
            var ramCache = new AndroidRamImageCache();
            // The RAM cache and the disk cache both sit behind one ImageCache, which also gets the
            // logger and the event aggregator.
            _imageCache = new ImageCache<Bitmap>(ramCache, diskCache, logger, eventAggregator);
        }
        
        public IMultipictureNativeView CreateMultipictureView(IServer server, Guid lastShowViewId)
        {
            var lastShowGrid = lastShowViewId; // Id последнего показанного грида
            // If no view has lastShowViewId, the server's first view is shown instead.
            var view = server.Views.FirstOrDefault(v => v.ViewId == lastShowGrid) ?? // Пытаемся показать последний
                       server.Views.FirstOrDefault(); // Или первый из возможных
            // IsListView selects the scrolling list. Any other view is shown as a grid.
            if (!view.IsListView) // Если грид
                return new GridMultipictureNativeView(_imageCache, server, view);
            return new ScrollableMultipictureNativeView(_imageCache, server, view);
        }
    }
}

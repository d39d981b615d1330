/*
 * Extension helpers for IServer: naming the user type, pruning view slots whose cameras are no
 * longer active, and replacing a server's views with three default layouts sized from its active
 * channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.Storage;

namespace Core.Helpers.Util
{
    static class ServerExtensions
    {
        const string UserTypeInternal = "Internal";
        const string UserTypeActiveDirectory = "ActiveDirectory";
        public static string GetUserTypeName(this IServer server)
        {
            return server.IsActiveDirectoryUser ? UserTypeActiveDirectory : UserTypeInternal;
        }

        /// <summary>
        /// Does nothing for a null or empty view list; otherwise prunes every view against the
        /// current ActiveChannels.
        /// </summary>
        public static void RemoveMissingCamerasFromViews(this IServer server)
        {
            var gridViews = server.Views;
            if (gridViews == null || !gridViews.Any())
                return;

            foreach(var view in gridViews)
                RemoveMissingCamerasFromView(server, view);
        }

        private static void RemoveMissingCamerasFromView(this IServer server, GridView view)
        {
            var cameras = server.ServerConfig.ActiveChannels;
            if (cameras == null)
                return;

            var cameraIds = view.Cameras;
            // Removals go to a copy because idsToRemove is a lazy query over view.Cameras, which
            // must not change while it is being enumerated.
            var newCameraIds = new Dictionary<int, Guid>(view.Cameras);

            var idsToRemove = cameraIds.Where(kvp => !cameras.Exists(camera => camera.CameraId == kvp.Value))
                .Select(kvp => kvp.Key);

            foreach (var idToRemove in idsToRemove)
                newCameraIds.Remove(idToRemove);

            // The original dictionary is refilled in place rather than replaced, keeping slot
            // keys, so gaps remain: {0:X,1:Y,2:Z} with Y inactive becomes {0:X,2:Z}.
            view.Cameras.Clear();
            foreach (var cameraId in newCameraIds)
            {
                view.Cameras.Add(cameraId.Key, cameraId.Value);
            }
        }

        /// <summary>
        /// Replaces all existing views with six-, eight- and fifteen-slot layouts, each filled with
        /// the leading active channels in order; ten active channels give views holding 6, 8 and 10
        /// cameras.
        /// </summary>
        public static void CreateDefaultViews(this IServer server)
        {
            var views = new List<GridView>();
            for (int i = 0; i < 3; i++)
            {
                var gridType = GridType.One;
                var viewName = string.Empty;
                switch (i)
                {
                    case 0:
                        gridType = GridType.SixCustom;
                        viewName = LocalizationResource.View1;
                        break;
                    case 1:
                        gridType = GridType.EightCustom;
                        viewName = LocalizationResource.View2;
                        break;
                    case 2:
                        gridType = GridType.Fifteen;
                        viewName = LocalizationResource.View3;
                        break;
                }

                var cameras = new Dictionary<int, Guid>();
                for (int j = 0; j < GetCapacityForGridType(gridType); j++)
                {
                    if (server.ServerConfig.ActiveChannels.Count <= j)
                        break;
                    cameras.Add(j, server.ServerConfig.ActiveChannels[j].CameraId);
                }

                views.Add(new GridView(viewName) {GridType = gridType, Cameras = cameras});

                // Clearing and re-adding inside the loop means the server's list ends holding
                // exactly the three views built.
                server.Views.Clear();
                server.Views.AddRange(views);
            }
        }

        /// <summary>
        /// Unknown grid types count as one slot; List returns int.MaxValue, so a list view would
        /// take every channel.
        /// </summary>
        static int GetCapacityForGridType(GridType grid)
        {
            switch (grid)
            {
                case GridType.Eight:
                case GridType.EightCustom:
                    return 8;
                case GridType.Six:
                case GridType.SixCustom:
                    return 6;
                case GridType.Four:
                    return 4;
                case GridType.Two:
                    return 2;
                case GridType.Fifteen:
                    return 15;
                case GridType.List:
                    return int.MaxValue;
                default:
                    return 1;
            }
        }
    }
}

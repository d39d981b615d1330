/*
 * A named camera layout: a grid type plus a map from slot index to camera id, comparable against a
 * server profile and refillable from a grid description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Helpers;
using Core.Helpers.Helpers;
using Core.Helpers.Profiles;
using Core.Helpers.Util;

namespace Core.Helpers.Storage
{
    public class GridView
    {
        public GridView(string name)
        {
            Cameras = new Dictionary<int, Guid>();
            GridType = GridType.One;
            ViewId = Guid.NewGuid();
            ViewName = name;
        }

        public bool IsListView => GridType == GridType.List;

        public Guid ViewId { get; set; }

        public GridType GridType { get; set; }

        public string ViewName { get; set; }

        public Dictionary<int, Guid> Cameras { get; set; }

        public bool IsServerView { get; set; }

        /// <summary>
        /// Matches only a profile with the same id, the same grid type name after conversion, the
        /// same name, and the same slot pairs in the same enumeration order.
        /// </summary>
        public bool IsEqualsProfile(Profile profile)
        {
            if (profile == null)
                return false;

            if (ViewId == profile.Id)
            {
                if (GridType.ToString() == profile.ServerGridType.ConvertToGridType().ToString() &&
                    ViewName == profile.Name &&
                    Cameras.SequenceEqual(profile.Cameras))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Refills slots from zero in list order, stopping at the grid's capacity or the end of the
        /// ids; capacity 4 with six ids fills slots 0 to 3.
        /// </summary>
        public void UpdateGrid(GridDescription gridDescription, IList<Guid> channelsIds)
        {
            Cameras.Clear();
            GridType = gridDescription.GridType;

            for (int i = 0; i < gridDescription.Capacity && i < channelsIds.Count; i++)
            {
                Cameras.Add(i, channelsIds[i]);
            }
        }
    }
}

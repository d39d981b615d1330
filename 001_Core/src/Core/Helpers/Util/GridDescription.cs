/*
 * Supplies the fixed set of camera grid layouts, each pairing a GridType with its camera capacity
 * and a localized name.
 */
using System.Collections.Generic;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;

namespace Core.Helpers.Util
{
    public class GridDescription
    {
        /// <summary>
        /// The protected constructor and private setters mean instances come only from
        /// GetAvailableGrids or a subclass and cannot be changed afterwards.
        /// </summary>
        protected GridDescription()
        {
        }

        public GridType GridType { get; private set; }

        public string Name { get; private set; }

        public int Capacity { get; private set; }

        /// <summary>
        /// Builds a new list on every call and reads names from LocalizationResource at that
        /// moment, so callers may change their copy. The capacities 6 and 8 each appear twice, as a
        /// custom and a standard type sharing one name, so look layouts up by GridType rather than
        /// by Name or Capacity.
        /// </summary>
        public static IList<GridDescription> GetAvailableGrids()
        {
            return new List<GridDescription>
            {
                new GridDescription { Capacity = 1, GridType = GridType.One, Name = LocalizationResource.Cameras1 },
                new GridDescription { Capacity = 2, GridType = GridType.Two, Name = LocalizationResource.Cameras2 },
                new GridDescription { Capacity = 4, GridType = GridType.Four, Name = LocalizationResource.Cameras4 },
                new GridDescription { Capacity = 6, GridType = GridType.SixCustom, Name = LocalizationResource.Cameras6 },
                new GridDescription { Capacity = 6, GridType = GridType.Six, Name = LocalizationResource.Cameras6 },
                new GridDescription { Capacity = 8, GridType = GridType.EightCustom, Name = LocalizationResource.Cameras8 },
                new GridDescription { Capacity = 8, GridType = GridType.Eight, Name = LocalizationResource.Cameras8 },
                new GridDescription { Capacity = 15, GridType = GridType.Fifteen, Name = LocalizationResource.Cameras15 },
                new GridDescription { Capacity = 262, GridType = GridType.List, Name = LocalizationResource.ListGridType }
            };
        }
    }
}

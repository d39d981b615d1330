/*
 * Describes one saved grid layout: its id, its name, its grid kind and a map from cell position to
 * camera id, in binary-serializable form. GridType and UpdateGrid convert between Greed and the
 * helpers' grid types by numeric cast. IsEqualsProfile, by contrast, compares grid kinds by member
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers.Helpers;
using Core.Helpers.Profiles;
using Core.Helpers.Util;

namespace Manager
{
    [Serializable]
    [Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class UserView
    {
        public Guid Id;

        public string Name;
        /// <summary>
        /// Stays -1 until it is assigned.
        /// </summary>
        public int Position = -1;
        public Greed GreedView;

        /// <summary>
        /// Keys are cell positions counted from 0, as UpdateGrid fills them.
        /// </summary>
        public Dictionary<int, Guid> Dict = new Dictionary<int, Guid>();
        
        public int IsDemo;

        [System.Runtime.Serialization.OptionalField]
        public bool IsServerView;
        
        public Guid GetCameraId(int position)
        {
            // A position with no camera yields a new random id that differs on every call, not
            // Guid.Empty.
            if (!Dict.ContainsKey(position))
                return Guid.NewGuid();
            return Dict[position];
        }
        
        public bool IsListView => GreedView == Greed.List;

        public Guid ViewId => Id;

        /// <summary>
        /// Numeric cast: the GridType member with the same underlying value is chosen, so SixCustom
        /// maps to value 106.
        /// </summary>
        public GridType GridType => (GridType)GreedView;

        public string ViewName
        {
            get => Name;
            set => Name = value;
        }

        public Dictionary<int, Guid> Cameras => Dict;

        public override bool Equals(object obj)
        {
            var view = obj as UserView;
            if (view == null)
                return false;

            // Camera maps are compared pair by pair in their enumeration order.
            return Id == view.Id && GreedView == view.GreedView && Name == view.Name && Dict.SequenceEqual(view.Cameras);
        }

        public bool IsEqualsProfile(Profile profile)
        {
            if (profile == null)
                return false;
            
            if (Id == profile.Id)
                if ($"{GreedView}" == $"{ServerGridTypesExtension.ConvertToGridType(profile.ServerGridType)}" &&
                    Name == profile.Name)
                    return Dict.SequenceEqual(profile.Cameras);

            return false;
        }

        public void UpdateGrid(GridDescription gridDescription, IList<Guid> channelsIds)
        {
            // Old positions are removed first, so cells beyond the new count do not survive.
            Dict.Clear();
            
            GreedView = (Greed)gridDescription.GridType;

            // Fills positions from 0 up to the smaller of Capacity and the id count: capacity 4
            // with 6 ids fills 0 to 3, and with 2 ids fills 0 to 1.
            for (var gridPosition = 0; gridPosition < gridDescription.Capacity && gridPosition < channelsIds.Count; gridPosition++)
                Dict.Add(gridPosition, channelsIds[gridPosition]);
        }
    }
}

using System;

namespace Core.Helpers.GUI.TreesAndSearch
{
    /// <summary>
    /// One row of the search results: a camera or a folder of the channel tree.
    /// </summary>
    public class SearchedItem
    {
        public SearchedItem(Guid channelOrFolderId, string header, bool isSecObject)
        {
            ChannelOrFolderId = channelOrFolderId;
            Header = header;
            IsSecObject = isSecObject;
        }

        public Guid ChannelOrFolderId { get; }

        public string Header { get; }

        /// <summary>
        /// A folder (security object) rather than a camera.
        /// </summary>
        public bool IsSecObject { get; }
    }
}

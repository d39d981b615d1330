/*
 * An item in a sectioned list that exposes its item type code and id.
 */
using System;

namespace Brirarel.Interfaces
{
    public interface ISectionedRecyclerViewItem
    {
        int ItemType { get; }
        Guid Id { get; }
    }
}

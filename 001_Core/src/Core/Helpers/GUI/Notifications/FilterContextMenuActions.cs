/*
 * Declares the filter context-menu actions and a tree filter, which builds node trees from items
 * and accepts a new selection of nodes.
 */
using Core.Helpers.GUI.TreesAndSearch;
using System.Collections.Generic;

namespace Core.Helpers.GUI.Notifications {
  internal enum FilterContextMenuAction {
    FilterCameras,
    FilterServers,
    FilterTime,
    Clear
  }

  internal interface ITreeFilter<in TEntity> : IFilter<TEntity> {
    List<TreeNodeVm> GetFilterTree(IEnumerable<TEntity> items);
    void SetNewFilter(IEnumerable<TreeNodeVm> newFilter);
  }
}

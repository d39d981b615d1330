/*
 * Builds channel tree nodes, checkable or not. One overload also takes a selected camera id and
 * the current camera list.
 */
using System;
using System.Collections.Generic;

namespace Core.Helpers.GUI.TreesAndSearch {
  public interface IChannelTreeBuilder {
    List<TreeNodeVm> BuildChannelsTree(
      Guid selectedCameraId,
      List<Guid> currentCameras,
      bool isCheckable);

    List<TreeNodeVm> BuildChannelsTree(bool isCheckable);
  }
}

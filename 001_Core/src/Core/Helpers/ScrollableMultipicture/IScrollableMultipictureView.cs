/*
 * Multipicture grid view addressed by cell index. It shows bitmaps and states per cell, gives cell
 * sizes, and reloads one cell or the whole grid. It can open one camera full screen with a mode,
 * previews keyed by Guid, and the grid.
 */
using System;
using System.Collections.Generic;
using Common.Helpers;
using Core.Helpers.Helpers;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.Storage;

namespace Core.Helpers.ScrollableMultipicture {
  public interface IScrollableMultipictureView<TImage> {
    void ShowBitmap(TImage bitmap, int cameraIndex);
    void SetCellState(PlayerState cellState, int cameraIndex);
    Size GetCellSize(int cellIndex);

    void ShowFullscreenView(
      Guid cameraId,
      VideoModeTypes mode,
      Dictionary<Guid, RawFrame> previews,
      GridView grid);

    void ReloadCell(int cellIndex);
    void ReloadGrid();
  }
}

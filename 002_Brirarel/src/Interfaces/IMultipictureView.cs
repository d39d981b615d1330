using System;
using System.Collections.Generic;
using System.Drawing;
using Common.Helpers;
using Core.Helpers.Storage;

namespace Brirarel.Interfaces
{
    /// <summary>
    /// Multi-camera grid; cells are addressed either by camera id or by grid position.
    /// </summary>
    public interface IMultipictureView
    {
        /// <summary>
        /// Receives several frames at once, keyed by cell id.
        /// </summary>
        void ShowFrames(Dictionary<Guid, RawFrame> frame);
        void ShowLoadIndicator(Guid cellId);
        void ShowLoadIndicator(int cellPosition);
        void ShowNoConnectionIndicator(Guid cellId);
        void ShowPreview(Guid cellId, RawFrame frame);
        void ShowGrid(GridView grid);
        void SetCellTitle(int cellPosition, string title);
        void SetCellId(int cellPosition, Guid newId);
        void HideCell(int cellPosition);

        /// <summary>
        /// Отдает размер видимости камеры в гриде. Используется для подбора корректного размера стрима в SD режиме. 
        /// </summary>
        /// <returns></returns>
        Size GetCellSize(Guid cellId);

        void ShowNoAutorizationMessage(Guid cellId);
    }
}

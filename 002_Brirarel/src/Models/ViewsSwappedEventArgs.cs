/*
 * Carries the two GridView objects that were swapped. GridView here resolves to the
 * Core.Helpers.Storage type, not an Android widget.
 */
using Core.Helpers.Storage;
using System;

namespace Brirarel.Models
{
    public class ViewsSwappedEventArgs : EventArgs
    {
        public ViewsSwappedEventArgs(GridView firstGrid, GridView secondGrid)
        {
            FirstGrid = firstGrid;
            SecondGrid = secondGrid;
        }

        public GridView FirstGrid { get; set; }

        public GridView SecondGrid { get; set; }
    }
}

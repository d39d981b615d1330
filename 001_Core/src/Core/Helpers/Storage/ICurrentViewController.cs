using System;

namespace Core.Helpers.Storage
{
    /// <summary>
    /// The view shown for the current server, kept as the server's LastViewId.
    /// </summary>
    public interface ICurrentViewController
    {
        event Action<GridView> CurrentViewChanged;

        GridView CurrentView { get; }

        void ChangeCurrentView(GridView view, bool generateEvent = true);
    }
}

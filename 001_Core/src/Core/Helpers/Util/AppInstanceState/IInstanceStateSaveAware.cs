namespace Core.Helpers.Util.AppInstanceState
{
    /// <summary>
    /// A view model that writes what it needs to be restored when its page is the current one as
    /// the app state is saved.
    /// </summary>
    public interface IInstanceStateSaveAware
    {
        void OnSaveInstanceState(IInstanceState instanceState);
    }
}

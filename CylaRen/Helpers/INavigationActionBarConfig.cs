namespace CylaRen.Helpers
{
    /// <summary>
    /// Marks a page whose navigation action bar the platform head configures.
    /// </summary>
    public interface INavigationActionBarConfig
    {
    }
}

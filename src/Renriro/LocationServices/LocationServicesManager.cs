namespace Renriro.LocationServices
{
    /// <summary>
    /// Holds the platform's location watcher for whoever starts monitoring.
    /// </summary>
    public static class LocationServicesManager
    {
        public static LocationWatcher Watcher { get; private set; }

        public static void RegisterWatcherService(LocationWatcher watcher)
        {
            Watcher = watcher;
        }
    }
}

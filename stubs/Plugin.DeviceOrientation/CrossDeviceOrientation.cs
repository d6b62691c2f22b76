// Stand-in for Plugin.DeviceOrientation (not served here): there is no sensor, so the orientation
// is the one last locked (portrait at start). Locking to another one raises OrientationChanged.
using System;
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static IDeviceOrientation Current { get; } = new DeviceOrientationImplementation();
    }

    public class DeviceOrientationImplementation : IDeviceOrientation
    {
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        public DeviceOrientations CurrentOrientation { get; private set; } = DeviceOrientations.Portrait;

        /// <summary>True while an orientation is locked.</summary>
        public bool IsLocked { get; private set; }

        public void LockOrientation(DeviceOrientations orientation)
        {
            IsLocked = true;
            if (orientation != CurrentOrientation)
            {
                CurrentOrientation = orientation;
                OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(orientation));
            }
        }

        public void UnlockOrientation()
        {
            // Only the flag is cleared here: CurrentOrientation keeps the last locked value and no
            // OrientationChanged follows. The plugin on a device would again report the sensor's
            // orientation and raise the event when the device turns.
            IsLocked = false;
        }
    }
}

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait,
        LandscapeFlipped,
        PortraitFlipped
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(DeviceOrientations orientation)
        {
            Orientation = orientation;
        }

        public DeviceOrientations Orientation { get; }
    }

    public interface IDeviceOrientation
    {
        event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        DeviceOrientations CurrentOrientation { get; }

        void LockOrientation(DeviceOrientations orientation);

        void UnlockOrientation();
    }
}

using System.Net.NetworkInformation;

namespace iTuner
{
    /// <summary>
    /// The network is available while an interface other than loopback and tunnel is up.
    /// AvailabilityChanged is raised when a system network change flips that.
    /// </summary>
    public static class NetworkStatus
    {
        private static bool isAvailable;

        public static event NetworkStatusChangedHandler AvailabilityChanged;

        static NetworkStatus()
        {
            isAvailable = IsAvailable;
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => SignalAvailabilityChange(sender);
            NetworkChange.NetworkAddressChanged += (sender, e) => SignalAvailabilityChange(sender);
        }

        public static bool IsAvailable
        {
            get
            {
                foreach (NetworkInterface face in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (face.OperationalStatus == OperationalStatus.Up
                        && face.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        && face.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private static void SignalAvailabilityChange(object sender)
        {
            bool available = IsAvailable;
            if (available == isAvailable)
            {
                return;
            }
            isAvailable = available;
            NetworkStatusChangedHandler handler = AvailabilityChanged;
            if (handler != null)
            {
                handler(sender, new NetworkStatusChangedArgs(available));
            }
        }
    }
}

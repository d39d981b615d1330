// Stand-in for Xamarin.Essentials, written from the project's calls: network access and connection
// profiles read from the machine's network interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        static readonly object Gate = new object();
        static EventHandler<ConnectivityChangedEventArgs> changed;
        static bool listening;
        static string lastState;

        /// <summary>Internet when a non-loopback interface is up, Local when only loopback is, else None.</summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var interfaces = Operational();
                if (interfaces == null) return NetworkAccess.Unknown;
                if (interfaces.Any(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback)) return NetworkAccess.Internet;
                return interfaces.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            (Operational() ?? new List<NetworkInterface>())
                .Where(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(i => ProfileOf(i.NetworkInterfaceType))
                .Distinct()
                .ToList();

        /// <summary>
        /// Raised on the main thread when the machine reports an address change that alters the access or
        /// the profiles. Where the machine gives no change notifications, the event is never raised.
        /// </summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (Gate)
                {
                    changed += value;
                    if (changed != null && !listening) Listen();
                }
            }
            remove
            {
                lock (Gate) changed -= value;
            }
        }

        // Called under Gate. The notification stays subscribed once started.
        static void Listen()
        {
            lastState = State(NetworkAccess, ConnectionProfiles);
            try
            {
                NetworkChange.NetworkAddressChanged += OnAddressChanged;
                listening = true;
            }
            catch (Exception)
            {
                // No change notifications on this machine: the event stays declared and is never raised.
                // (The App subscribes in its constructor, which must not fail for this.)
            }
        }

        static void OnAddressChanged(object sender, EventArgs e)
        {
            var args = new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles);
            lock (Gate)
            {
                var state = State(args.NetworkAccess, args.ConnectionProfiles);
                if (state == lastState) return;
                lastState = state;
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {
                EventHandler<ConnectivityChangedEventArgs> handlers;
                lock (Gate) handlers = changed;
                handlers?.Invoke(null, args);
            });
        }

        static string State(NetworkAccess access, IEnumerable<ConnectionProfile> profiles) =>
            access + ":" + string.Join(",", profiles.OrderBy(p => p));

        static List<NetworkInterface> Operational()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().Where(IsOperational).ToList();
            }
            catch (Exception e) when (e is NetworkInformationException || e is PlatformNotSupportedException)
            {
                return null;
            }
        }

        // Linux reports some working interfaces (loopback among them) as Unknown rather than Up; those
        // count when they hold an address.
        static bool IsOperational(NetworkInterface i)
        {
            if (i.OperationalStatus == OperationalStatus.Up) return true;
            if (i.OperationalStatus != OperationalStatus.Unknown) return false;
            try
            {
                return i.GetIPProperties().UnicastAddresses.Any(a =>
                    a.Address.AddressFamily == AddressFamily.InterNetwork || (a.Address.AddressFamily == AddressFamily.InterNetworkV6 && !a.Address.IsIPv6LinkLocal));
            }
            catch (NetworkInformationException)
            {
                return false;
            }
        }

        static ConnectionProfile ProfileOf(NetworkInterfaceType type)
        {
            switch (type)
            {
                case NetworkInterfaceType.Wireless80211:
                    return ConnectionProfile.WiFi;
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.Ethernet3Megabit:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.GigabitEthernet:
                    return ConnectionProfile.Ethernet;
                default:
                    return ConnectionProfile.Unknown;
            }
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        Ethernet,
        WiFi
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }
}

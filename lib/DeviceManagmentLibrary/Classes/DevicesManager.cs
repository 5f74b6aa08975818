/*
 * Keeps one static table of attached probes, which Refresh rebuilds from the simulated probe
 * driver on each list, lock or firmware request, so every service instance sees the same table.
 * Entries are matched by path and serial number. A lock is a PID stored on an entry, and each
 * refresh carries it over. Calls may arrive concurrently, so all table and subscriber access
 * happens under tableLock. Notices are sent on a background thread after the table work is done,
 * one sender at a time under sendLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using DeviceCommunicationModule.Simulation;
using DeviceManagmentLibrary.Interfaces;
using Enums.Device;

namespace DeviceManagmentLibrary.Classes
{
    /// <summary>
    /// The device-management service: one table of the attached probes, shared by every client,
    /// in which a process locks the probes it acquires from. Subscribers are told whenever the
    /// set, a mode or a lock changes.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DevicesManager : IDeviceNotificationContract
    {
        /// <summary>
        /// Guards both the table and the subscribers, since ConcurrencyMode.Multiple lets calls run
        /// on several threads at once.
        /// </summary>
        static readonly object tableLock = new object();
        /// <summary>
        /// Refresh replaces this list as a whole; only PIDOfLockingProcess is changed in place.
        /// </summary>
        static List<DeviceDetails> table = new List<DeviceDetails>();
        /// <summary>
        /// Keyed by the client's PID, so a process that subscribes again replaces its earlier
        /// callback.
        /// </summary>
        static readonly Dictionary<int, IDeviceNotificationCallback> subscribers = new Dictionary<int, IDeviceNotificationCallback>();
        /// <summary>
        /// Lets only one sender thread call the subscribers at a time, so notices from separate
        /// changes do not interleave.
        /// </summary>
        static readonly object sendLock = new object();

        public DeviceDetails[] GetDeviceList()
        {
            bool isChanged;
            DeviceDetails[] list;
            lock (tableLock)
            {
                isChanged = Refresh();
                list = table.ToArray();
            }
            // Subscribers are told only when the refresh found a change, and only after the table
            // lock is released.
            if (isChanged)
                NotifySubscribers();
            return list;
        }

        public void SubscribeEvent(int PID)
        {
            // This is the callback channel of the calling client's duplex session.
            IDeviceNotificationCallback callback = OperationContext.Current.GetCallbackChannel<IDeviceNotificationCallback>();
            lock (tableLock)
                subscribers[PID] = callback;
        }

        public void UnSubscribeEvent(int PID)
        {
            lock (tableLock)
                subscribers.Remove(PID);
        }

        /// <summary>
        /// Locks every requested probe for PID, or none when one of them cannot be had.
        /// </summary>
        public ErrorInfo LockDevices(DeviceDetails[] devices, int PID)
        {
            lock (tableLock)
            {
                // Refreshing first means the checks run against the probes attached now.
                Refresh();
                List<DeviceDetails> entries = new List<DeviceDetails>();
                // Every probe is checked before any lock is set, so one failure leaves all of them
                // as they were. For example, if PID 5 asks for A (free) and B (held by 7), it gets
                // B's error and A stays unlocked.
                foreach (DeviceDetails requested in devices)
                {
                    DeviceDetails entry = Find(requested);
                    string error = null;
                    if (entry == null)
                        error = "Device " + requested.Settings.SrNo + " is no longer attached";
                    else if (entry.PIDOfLockingProcess != null && entry.PIDOfLockingProcess != PID)
                        error = "Device " + entry.Settings.SrNo + " is in use by another application";
                    // A probe already held by the same PID passes the check, so locking it again
                    // succeeds.
                    if (error != null)
                        return new ErrorInfo { IsNotFaulted = false, Error = error };
                    entries.Add(entry);
                }
                foreach (DeviceDetails entry in entries)
                    entry.PIDOfLockingProcess = PID;
            }
            // On success, subscribers are notified even when nothing changed, for example with an
            // empty request.
            NotifySubscribers();
            return new ErrorInfo { IsNotFaulted = true, Error = string.Empty };
        }

        public void UnLockDevices(DeviceDetails[] devices, int PID)
        {
            // Probes that are not found map to null, and Unlock skips them; probes held by another
            // PID are left untouched. No refresh runs here.
            lock (tableLock)
                Unlock(devices.Select(Find), PID);
        }

        public void UnLockAllDevices(int PID)
        {
            lock (tableLock)
                Unlock(table, PID);
        }

        static void Unlock(IEnumerable<DeviceDetails> entries, int PID)
        {
            // Collecting the held probes first lets a notice go out only when at least one lock
            // was actually released. Callers hold tableLock, and NotifySubscribers takes it again
            // on the same thread, which Monitor allows.
            List<DeviceDetails> held = entries.Where(x => x != null && x.PIDOfLockingProcess == PID).ToList();
            foreach (DeviceDetails entry in held)
                entry.PIDOfLockingProcess = null;
            if (held.Count > 0)
                NotifySubscribers();
        }

        /// <summary>
        /// Writes the firmware into a probe that no process holds.
        /// </summary>
        public ErrorInfo ForceFirmwareUpdateForDevice(DeviceDetails selectedDevice, int PID)
        {
            lock (tableLock)
            {
                Refresh();
                DeviceDetails entry = Find(selectedDevice);
                string error;
                // The checks run in order: not attached, held by any process (the caller
                // included), then the firmware write, whose own error comes back through out.
                if (entry == null)
                    error = "Device " + selectedDevice.Settings.SrNo + " is no longer attached";
                else if (entry.PIDOfLockingProcess != null)
                    error = "Device " + entry.Settings.SrNo + " is in use; disconnect it first";
                else if (SimulatedProbes.UpdateFirmware(entry.Settings.Path, out error))
                    error = null;
                if (error != null)
                    return new ErrorInfo { IsNotFaulted = false, Error = error };
                // Refreshing again brings in the new firmware version; Refresh sees that as a
                // change, replaces the entry and keeps its lock.
                Refresh();
            }
            NotifySubscribers();
            return new ErrorInfo { IsNotFaulted = true, Error = string.Empty };
        }

        static DeviceDetails Find(DeviceDetails device)
        {
            // Both path and serial number must match, so the same serial number at another path
            // counts as a different entry, with no lock.
            return table.Find(x => x.Settings.Path == device.Settings.Path && x.Settings.SrNo == device.Settings.SrNo);
        }

        /// <summary>
        /// Rebuilds the table from the probes attached now, keeping each probe's lock. Returns
        /// whether the set or a probe's settings changed.
        /// </summary>
        static bool Refresh()
        {
            List<DeviceDetails> attached = new List<DeviceDetails>();
            bool isChanged = false;
            foreach (SimulatedProbe probe in SimulatedProbes.GetAttached())
            {
                DeviceDetails entry = new DeviceDetails
                {
                    Settings = new Settings_Base
                    {
                        BootLoaderVersion = probe.Identifier.BootLoaderVersion,
                        FirmwareVersion = probe.Identifier.FirmwareVersion,
                        HardwareVersion = probe.Identifier.HardwareVersion,
                        Mode = probe.IsInBootLoader ? DeviceModeType.BootLoader : DeviceModeType.Device,
                        Path = probe.Identifier.Path,
                        SrNo = probe.Identifier.SrNo,
                        Type = TypeOf(probe)
                    }
                };
                DeviceDetails known = Find(entry);
                // A known probe with an unchanged firmware version keeps its existing entry
                // object, lock included.
                if (known != null && known.Settings.FirmwareVersion == entry.Settings.FirmwareVersion)
                    entry = known;
                else
                {
                    // A new probe, or a known one with new firmware, gets a fresh entry and counts
                    // as a change; a known probe's lock moves over.
                    isChanged = true;
                    if (known != null)
                        entry.PIDOfLockingProcess = known.PIDOfLockingProcess;
                }
                attached.Add(entry);
            }
            // Probes that are gone are dropped along with their locks. A count that differs flags
            // the change even when every remaining probe is unchanged; for example, three entries
            // falling to two.
            if (attached.Count != table.Count)
                isChanged = true;
            table = attached;
            return isChanged;
        }

        /// <summary>
        /// The type the clients know a probe by, from the driver's type.
        /// </summary>
        static DeviceType TypeOf(SimulatedProbe probe)
        {
            // Any driver type other than the three listed maps to INTi2_A1.
            switch (probe.Identifier.Type)
            {
                case SolutionWideEnums.Device.DeviceType.INTEGRATED_DAQ__VERSION_A1P0:
                    return DeviceType.INTDAQ_A1;
                case SolutionWideEnums.Device.DeviceType.INTEGRATED_BRIDGE__VERSION_A1P0:
                    return DeviceType.INTBridge_A1;
                case SolutionWideEnums.Device.DeviceType.PE_CONTROLLER__VERSION_A1P0:
                    return DeviceType.PEController;
                default:
                    return DeviceType.INTi2_A1;
            }
        }

        /// <summary>
        /// Sends the one-way callback to every subscriber on a thread of its own, one notice at a
        /// time; a subscriber that cannot be reached is dropped.
        /// </summary>
        static void NotifySubscribers()
        {
            KeyValuePair<int, IDeviceNotificationCallback>[] targets;
            lock (tableLock)
                targets = subscribers.ToArray();
            // The subscriber snapshot is taken under tableLock, so the calls out are made without
            // holding it.
            Thread sender = new Thread(() =>
            {
                lock (sendLock)
                    foreach (KeyValuePair<int, IDeviceNotificationCallback> target in targets)
                    {
                        try
                        {
                            // The notice carries a null sender and empty arguments, so a client
                            // learns only that something changed.
                            target.Value.DeviceCollectionUpdatedEventHandler(null, EventArgs.Empty);
                        }
                        catch (Exception)
                        {
                            // A subscriber is removed only if its PID still maps to the callback
                            // that failed, so a client that subscribed again in the meantime is
                            // kept.
                            IDeviceNotificationCallback current;
                            lock (tableLock)
                                if (subscribers.TryGetValue(target.Key, out current) && current == target.Value)
                                    subscribers.Remove(target.Key);
                        }
                    }
            });
            // As a background thread, the sender does not keep the process alive.
            sender.IsBackground = true;
            sender.Start();
        }
    }
}

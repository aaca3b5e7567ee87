/*
 * Watches for device changes through native notifications and lists device keys of three kinds,
 * each cached until the device list changes. JA registers a callback and a notification handle,
 * starts a hotplug thread and an event thread, and then pumps messages on the calling thread until
 * its wait ends. After that it stops both threads and unregisters everything. The hotplug thread
 * replaces _deviceListToken and _extendedListToken on each wake-up and pulses the event thread,
 * which then calls HVW.UA.EI with the lock released. QA and WA cache against _deviceListToken and
 * CA against _extendedListToken, all locking on the _eventThread object; OA, NA and HA turn each
 * key type into a stream.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace A {
internal sealed partial class HIO : XHW
{
    /// <summary>
    /// Set only by the constructor; KA reports it.
    /// </summary>
    private bool _isSupported;
    /// <summary>
    /// Set only by the constructor; CA enumerates identified keys only when it is true.
    /// </summary>
    private bool _supportsExtendedKeys;
    private static Thread _hotplugThread;
    /// <summary>
    /// Created in JA. It fills the first wait slot of the hotplug thread, and JA passes it to
    /// EUO.DD during shutdown.
    /// </summary>
    private static nint _hotplugEvent;
    private static Thread _eventThread;
    /// <summary>
    /// SignalDeviceListChanged sets this and the event thread clears it, both while holding the
    /// _eventThread monitor.
    /// </summary>
    private static volatile bool _devicesChanged;
    private static volatile bool _shuttingDown;
    /// <summary>
    /// Replaced by a new object on every device change. QA and WA compare it by reference with
    /// their cache tokens.
    /// </summary>
    private static object _deviceListToken;
    /// <summary>
    /// Plays the same role for CA.
    /// </summary>
    private static object _extendedListToken;
    /// <summary>
    /// Each array stays valid while its matching token field still equals the list token it was
    /// built against.
    /// </summary>
    private static object[] _plainKeys;
    private static object[] _namedKeys;
    private static object[] _identifiedKeys;
    private static object _plainKeysToken;
    private static object _namedKeysToken;
    private static object _identifiedKeysToken;
    /// <summary>
    /// Holds the JA handle until shutdown. StopNotifications and JA zero it under
    /// _notificationLock, so the handle reaches EUO.ZM at most once.
    /// </summary>
    private static nint _notificationHandle;
    
    /// <summary>
    /// Support is decided once here: only when the platform reports MacOSX, EUO.NM succeeds and the
    /// returned MI equals 8. Any exception leaves both flags false.
    /// </summary>
    public HIO()
    {
        if (Environment.OSVersion.Platform == PlatformID.MacOSX)
        {
            EUO.WKW versionInfo = default(EUO.WKW);
            versionInfo.II = Marshal.SizeOf(typeof(EUO.WKW));
            try
            {
                if (EUO.NM(ref versionInfo) && (int)versionInfo.MI == 8)
                {
                    _isSupported = true;
                    // Extended keys also need OS version 6.2 or later; version 6.1, for example,
                    // leaves _supportsExtendedKeys false.
                    if (Environment.OSVersion.Version >= new Version(6, 2))
                    {
                        _supportsExtendedKeys = true;
                    }
                }
            }
            catch
            {
            }
        }
    }
    
    private static object _notificationLock = new object();
    
    /// <summary>
    /// Serves as the ProcessExit or DomainUnload handler and as the body of LA, ignoring both
    /// arguments. Because the handle is read and zeroed under the lock, only the first caller
    /// passes it to EUO.ZM and later callers return early.
    /// </summary>
    private static void StopNotifications(object info, EventArgs e)
    {
        lock (_notificationLock)
        {
            nint objPointer = _notificationHandle;
            
            if (objPointer == IntPtr.Zero)
            {
                return;
            }
            
            _notificationHandle = IntPtr.Zero;
            
            bool result3 = EUO.ZM(objPointer, 1, IntPtr.Zero, IntPtr.Zero);
        }
    }
    
    public override void LA()
    {
        StopNotifications(null, null);
    }
    
    /// <summary>
    /// Blocks the calling thread for as long as notifications run. startupCompleteCallback is
    /// invoked once, after setup and before the message loop starts.
    /// </summary>
    protected override void JA(System.Action startupCompleteCallback)
    {
        // Held in a local and passed to GC.KeepAlive at the end, so the delegate stored in the
        // registration stays reachable until JA returns.
        EUO.HUO hotPlugCallback = CF;
        EUO.ZKW registration = default(EUO.ZKW);
        registration.ZI = YAO.AI(12580);
        registration.AI = hotPlugCallback;
        XHW.AF(0 == EUO.MM(ref registration), "Unable to set up notification for devices becoming available.");

        nint hotPlugHandle = EUO.GM(2, YAO.AI(12580), YAO.AI(12580), 0, 0, 0, 0, 0, EUO.RS, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        XHW.AF(hotPlugHandle != IntPtr.Zero, "Unable to set up hotplug event handle.");
        
        // Two sources are added to the same handle, one for the EUO.HM() interface GUID and one
        // for EUO.NF. Both are removed after the loop.
        nint usbDeviceNotification = AddNotificationSource(hotPlugHandle, EUO.HM());
        nint hidDeviceNotification = AddNotificationSource(hotPlugHandle, EUO.NF);
        
        _hotplugEvent = EUO.LS();
        
        // Both threads are background threads, so they do not keep the process alive on their own.
        var hotplugThread = new Thread(RunHotplugLoop);
        hotplugThread.IsBackground = true;
        hotplugThread.Name = "HidSharp Mac Hotplug Loop";
        _hotplugThread = hotplugThread;
        _hotplugThread.Start();
        
        // These are fresh token objects, so any cache built against an earlier token no longer
        // matches.
        _deviceListToken = new object();
        _extendedListToken = new object();
        
        var eventThread = new Thread(RunEventLoop);
        eventThread.IsBackground = true;
        eventThread.Name = "HidSharp Mac Event Reader";
        _eventThread = eventThread;
        _eventThread.Start();
        
        // Published only after both threads have started; StopNotifications returns early while
        // this is zero.
        _notificationHandle = hotPlugHandle;
        // The default domain hooks ProcessExit and any other domain hooks DomainUnload, so
        // StopNotifications runs when this domain goes away.
        if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(StopNotifications);
        else
            AppDomain.CurrentDomain.DomainUnload += new EventHandler(StopNotifications);

        startupCompleteCallback();
        
        // The loop stops when TM returns 0, returns PAO.FI(6416), or yields a message whose AI
        // equals PAO.FI(6420); every other message goes to JM and then RM.
        while (true)
        {
            EUO.TKW message;
            int result2 = EUO.TM(out message, hotPlugHandle, (uint)PAO.FI(6408), 0);
            if (result2 == 0 || result2 == PAO.FI(6416) || (int)message.AI == PAO.FI(6420))
            {
                break;
            }
            
            bool result3 = EUO.JM(ref message);
            nint value3 = EUO.RM(ref message);
        }
  
        // Zeroing the handle under the lock keeps a later StopNotifications call from passing the
        // same handle again.
        lock (_notificationLock)
        {
            _notificationHandle = IntPtr.Zero;
        }
    
        // Shutdown order: flag and pulse the event thread, call EUO.DD on _hotplugEvent, join both
        // threads, and only then remove the sources and tear down the handle.
        lock (_eventThread)
        {
            _shuttingDown = true;
            Monitor.Pulse(_eventThread);
        }
        
        bool result4 = EUO.DD(_hotplugEvent);
        _eventThread.Join();
        _hotplugThread.Join();
        
        RemoveNotificationSource(usbDeviceNotification);
        RemoveNotificationSource(hidDeviceNotification);
        XHW.AF(EUO.WM(hotPlugHandle), "Unable to destroy run loop notification.");
        
        XHW.AF(EUO.OM(YAO.AI(12580), IntPtr.Zero), "Notification port create failure 2.");
        
        GC.KeepAlive(hotPlugCallback);
    }
    
    /// <summary>
    /// Builds a request with its size in II, the GUID in SI and AI set to 3, and passes it to
    /// EUO.CM with a final argument of 1. A zero source goes to XHW.AF with a setup error message.
    /// </summary>
    private static nint AddNotificationSource(nint port, System.Guid interfaceGuid)
    {
        EUO.RKW request = default(EUO.RKW);
        request.II = Marshal.SizeOf(typeof(EUO.RKW));
        request.SI = interfaceGuid;
        request.AI = 3;
        
        nint source = EUO.CM(port, ref request, 1);
        XHW.AF(source != IntPtr.Zero, "Unable to set up device notification source.");
        return source;
    }
    
    /// <summary>
    /// Same as the GUID overload, but the request carries a handle and the final argument to EUO.CM
    /// is 0.
    /// </summary>
    private static nint AddNotificationSource(nint port, nint handle)
    {
        EUO.QKW request = default(EUO.QKW);
        request.II = Marshal.SizeOf(typeof(EUO.QKW));
        request.SI = handle;
        request.AI = 3;
        
        nint source = EUO.CM(port, ref request, 0);
        XHW.AF(source != IntPtr.Zero, "Unable to set up device notification source.");
        return source;
    }
    
    private static void RemoveNotificationSource(nint source)
    {
        XHW.AF(EUO.QM(source), "Incomplete device notification cleanup.");
    }
    
    /// <summary>
    /// A new token object invalidates every cache built against the old one, and the flag and pulse
    /// hand the change to the event thread. Two calls are made per wake-up; if the event thread
    /// clears the flag between them, EI runs twice for one change.
    /// </summary>
    private static void SignalDeviceListChanged(ref object outDeviceListChangeToken)
    {
        lock (_eventThread)
        {
            outDeviceListChangeToken = new object();
            
            _devicesChanged = true;
            
            Monitor.Pulse(_eventThread);
        }
    }
    
    /// <summary>
    /// Creates a null run-loop source and a pool, then alternates EUO.ZG with a wait on two
    /// handles. A non-zero ZG result, or any wait result other than 1, ends the loop. EUO.JG and
    /// EUO.NX are called in finally blocks, so they run even when an exception is thrown.
    /// </summary>
    private static unsafe void RunHotplugLoop()
    {
        nint nullRunLoopSource = EUO.HS();
        
        try
        {
            nint pool;
            if (EUO.TG(new IntPtr(0), YAO.AI(13599), 0, 2, out pool) == 0)
            {
                try
                {
                    // Stack array of two handles: slot 0 holds _hotplugEvent and slot 1 the
                    // run-loop source, both passed to EUO.TD.
                    nint* handles = stackalloc nint[2];
                    *handles = _hotplugEvent;
                    
                    handles[1] = nullRunLoopSource;
                    
                    while (true)
                    {
                        int result1 = EUO.ZG(pool, true, (uint)PAO.FI(6540), nullRunLoopSource, false);
                        if (result1 != 0)
                        {
                            break;
                        }
                        
                        uint waitResult = EUO.TD((uint)PAO.FI(6548), handles, false, (uint)PAO.FI(6556));
                        if (waitResult != 1)
                        {
                            break;
                        }
                        
                        // Each wait result of 1 logs a line and replaces both list tokens.
                        AIO.SI("subsystem_iokit_registrydeviceattached callback.");
                        
                        SignalDeviceListChanged(ref _deviceListToken);
                        SignalDeviceListChanged(ref _extendedListToken);
                    }
                }
                finally
                {
                    int toIgnore = EUO.JG(pool);
                }
            }
        }
        finally
        {
            bool toIgnore2 = EUO.NX(nullRunLoopSource);
        }
    }
    
    /// <summary>
    /// Holds the _eventThread monitor except while HVW.UA.EI runs, so list calls and signals are
    /// not blocked during EI. The flag is cleared before EI runs, so a change signalled during EI
    /// is picked up on the next pass. With no change pending the thread waits for a pulse, and it
    /// exits once _shuttingDown is set.
    /// </summary>
    private static void RunEventLoop()
    {
        lock (_eventThread)
        {
            while (!_shuttingDown)
            {
                if (_devicesChanged)
                {
                    _devicesChanged = false;
                    
                    Monitor.Exit(_eventThread);
                    try
                    {
                        HVW.UA.EI();
                    }
                    finally
                    {
                        // Re-entering in finally keeps the lock statement's final exit balanced
                        // even if EI throws.
                        Monitor.Enter(_eventThread);
                    }
                }
                else
                {
                    bool toIgnore = Monitor.Wait(_eventThread);
                }
            }
        }
    }
    
    /// <summary>
    /// Returns the identified keys and rebuilds them only when _extendedListToken has changed.
    /// Enumeration runs outside the lock and stores the token read before it started, so a change
    /// during enumeration makes the next call rebuild.
    /// </summary>
    protected override object[] CA()
    {
        object outDeviceListChangeToken;
        
        object[] result;
        
        lock (_eventThread)
        {
            outDeviceListChangeToken = _extendedListToken;
            
            // Reads _extendedListToken, which the hotplug loop replaces on each device change, so
            // this cache stays valid only until the next change.
            if (outDeviceListChangeToken == _identifiedKeysToken)
            {
                return _identifiedKeys;
            }
        }
        
        var keys = new List<object>();
        
        // Without extended-key support the result is an empty array, which is still cached.
        if (_supportsExtendedKeys)
        {
            Guid interfaceGuid = EUO.NF;
            
            EUO.KG(interfaceGuid, (device, info, kind, id, path) =>
            {
                string identifier;
                
                // Devices whose identifier cannot be read, or is empty, are skipped.
                if (!EUO.YG(device, ref info, 0, out identifier))
                {
                    identifier = null;
                }
                
                if (!string.IsNullOrEmpty(identifier))
                {
                    keys.Add(new HIO.IdentifiedDeviceKey { Id = id, Path = path, Identifier = identifier });
                }
            });
        }
        
        result = keys.ToArray();
        
        lock (_eventThread)
        {
            _identifiedKeysToken = outDeviceListChangeToken;
            
            _identifiedKeys = result;
        }
        
        return result;
    }
    
    /// <summary>
    /// Same caching as CA, but against _deviceListToken; every device found for the EUO.HM()
    /// interface becomes a PlainDeviceKey.
    /// </summary>
    protected override object[] QA()
    {
        object outDeviceListChangeToken;
        
        Guid interfaceGuid;
        
        object[] result;
        
        lock (_eventThread)
        {
            outDeviceListChangeToken = _deviceListToken;
            
            if (outDeviceListChangeToken == _plainKeysToken)
            {
                return _plainKeys;
            }
        }
        
        var keys = new List<object>();
        
        interfaceGuid = EUO.HM();
        
        EUO.KG(interfaceGuid, (device, info, kind, id, path) =>
        {
            keys.Add(new HIO.PlainDeviceKey { Id = id, Path = path });
        });
        
        result = keys.ToArray();
        
        lock (_eventThread)
        {
            _plainKeysToken = outDeviceListChangeToken;
            
            _plainKeys = result;
        }
        
        return result;
    }
    
    /// <summary>
    /// Same caching against _deviceListToken. A device is kept only when both PG and BG succeed,
    /// giving its name and its address.
    /// </summary>
    protected override object[] WA()
    {
        object outDeviceListChangeToken;
        
        object[] result;
        
        lock (_eventThread)
        {
            outDeviceListChangeToken = _deviceListToken;
            
            if (outDeviceListChangeToken == _namedKeysToken)
            {
                return _namedKeys;
            }
        }
        
        var keys = new List<object>();
        
        EUO.EG(EUO.BF, (device, info, id) =>
        {
            string name;
            string address;

            if (EUO.PG(device, ref info, out name))
            {
                if (EUO.BG(device, ref info, out address))
                {
                    // The path is "HID#" followed by the address; address 01 gives HID#01.
                    var path = "HID#" + address;
                    keys.Add(new HIO.NamedDeviceKey { Id = id, Path = path, Address = address, Name = name });
                }
            }
        });
        
        result = keys.ToArray();
        
        lock (_eventThread)
        {
            _namedKeysToken = outDeviceListChangeToken;
            
            _namedKeys = result;
        }
        
        return result;
    }
    
    /// <summary>
    /// Equality compares only Identifier and ignores Path and Id; the hash comes from JFO.AI.
    /// </summary>
    private sealed class IdentifiedDeviceKey : HIO.DeviceKey
    {
        public string Identifier;
        
        public override bool Equals(object other)
        {
            var tmp = other as HIO.IdentifiedDeviceKey;
            return tmp != null && (Identifier == tmp.Identifier);
        }
        
        public override int GetHashCode()
        {
            return JFO.AI(this);
        }
    }
    
    /// <summary>
    /// The cast is unchecked, so only keys built by CA may be passed; the method returns false when
    /// XNW.ZS yields null.
    /// </summary>
    protected override bool OA(object outDevice, out HWW outStream)
    {
        var tmp = (HIO.IdentifiedDeviceKey)outDevice;
        outStream = XNW.ZS(tmp.Path, tmp.Id, tmp.Identifier);
        return outStream != null;
    }
    
    /// <summary>
    /// Inherits equality on Path and Id, and the hash on Path, from DeviceKey.
    /// </summary>
    private sealed class PlainDeviceKey : HIO.DeviceKey
    {
    }
    
    /// <summary>
    /// Expects a key built by QA; the method returns false when RVW.ZS yields null.
    /// </summary>
    protected override bool NA(object outDevice, out HWW outStream)
    {
        var tmp = (HIO.PlainDeviceKey)outDevice;
        outStream = RVW.ZS(tmp.Path, tmp.Id);
        return outStream != null;
    }
    
    /// <summary>
    /// Equal when both Address and Name match; Path and Id are ignored.
    /// </summary>
    private sealed class NamedDeviceKey : HIO.DeviceKey
    {
        public string Address;
        public string Name;
        
        public override bool Equals(object other)
        {
            var tmp = other as HIO.NamedDeviceKey;
            return tmp != null && (Address == tmp.Address && Name == tmp.Name);
        }
        
        public override int GetHashCode()
        {
            return JFO.AI(this);
        }
    }
    
    /// <summary>
    /// Unlike OA and NA, this returns true without checking what PNW.ZS returned.
    /// </summary>
    protected override bool HA(object outDevice, out HWW outStream)
    {
        var tmp = (HIO.NamedDeviceKey)outDevice;
        outStream = PNW.ZS(tmp.Id, tmp.Path, tmp.Address, tmp.Name);
        return true;
    }

    /// <summary>
    /// Forwards its three arguments unchanged to RLW.II.
    /// </summary>
    public override void VA(int var_1, int var_2, TAO var_3)
    {
        RLW.II(var_1, var_2, var_3);
    }

    /// <summary>
    /// Keys are equal when both Path and Id match. The hash uses Path alone, which equal keys
    /// always share, and ToString returns Path.
    /// </summary>
    private class DeviceKey
    {
        public string Path;
        public string Id;
        
        public override bool Equals(object obj)
        {
            var tmp = obj as HIO.DeviceKey;
            return tmp != null && (Path == tmp.Path && Id == tmp.Id);
        }
        
        public override int GetHashCode()
        {
            return Path.GetHashCode();
        }
        
        public override string ToString()
        {
            return Path;
        }
    }
    
    public override bool PA
    {
        get
        {
            return true;
        }
    }
    
    /// <summary>
    /// True only when EUO.SM(0) returns 0; any exception gives false.
    /// </summary>
    public override bool YA
    {
        get
        {
            try
            {
                return 0 == EUO.SM(0);
            }
            catch
            {
                return false;
            }
        }
    }
    
    public override string BA
    {
        get
        {
            return ("Mac OS X 10.1+");
        }
    }
    
    public override bool KA
    {
        get
        {
            return _isSupported;
        }
    }
}
}

/*
 * Reads and writes reports for one device. KS opens a path through EUO.OX and, when any item has
 * CI or QI set, calls EUO.LD with a table of those items and VM as the callback. AS waits on
 * _reportEvent and _closeEvent and dequeues one GAO under _reportLock, throwing on close or
 * timeout. Dispose stops the listener and calls EUO.DD on _closeEvent, and WF passes the handle
 * and both events to EUO.NX. LF and VF check the item, then turn MAO timeout flags into EUO.MUO
 * options.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace A {
internal sealed partial class ZAO : JBW
{
    private static int _sharedCount;
    
    private object _readLock = new object();
    private object _writeLock = new object();
    /// <summary>
    /// Guards _reports; IS and AS both take it.
    /// </summary>
    private object _reportLock = new object();
    private nint _handle;
    private nint _closeEvent;
    private nint _listenerHandle;
    private nint _reportEvent;
    
    /// <summary>
    /// Kept in a field, so the delegate passed to EUO.LD stays reachable while the instance lives.
    /// </summary>
    private EUO.SUO _reportCallback;
    private Queue<GAO> _reports;
    /// <summary>
    /// Maps each registered entry's II.SI id to its item; KS fills it.
    /// </summary>
    private Dictionary<ushort, LYW> _itemsById;
    
    private int _readTimeout;
    private int _writeTimeout;
    
    internal ZAO(XNW stream, ZOW item) : base(stream, item)
    {
        _closeEvent = EUO.LS();
        _reportEvent = EUO.LS();
        
        _reports = new Queue<GAO>();
        _itemsById = new Dictionary<ushort, LYW>();
    }
    
    ~ZAO()
    {
        Close();
        
        bool dummy = EUO.NX(_closeEvent);
    }
    
    /// <summary>
    /// Stores the handle and calls HS before scanning items; a zero handle throws XLW.II with the
    /// path in the message.
    /// </summary>
    internal unsafe void KS(string value1)
    {
        nint handle = EUO.OX(value1, EUO.IKW.SVW, EUO.AKW.VVW);
        if (handle == IntPtr.Zero)
        {
            throw (XLW.II((HWW)RS, "Unable to open Linux hidraw device at `" + value1 + "'."));
        }
        
        _handle = handle;
        HS();
        
        List<VYW> items = new List<VYW>();
        
        // An item is skipped only when both CI and QI are false.
        foreach (LYW item in WM.MI())
        {
            if (!item.CI)
                if (!item.QI)
                    continue;
            
            items.Add((VYW)(object)item);
        }
        
        if (items.Count > 0)
        {
            // Layout is a 4-byte header holding the count, then one 4-byte slot per item; 3 items
            // need 4 + 12 = 16 bytes, and checked makes an oversized count throw instead of
            // wrapping.
            byte* buffer = stackalloc byte[checked(4 + (4 * items.Count))];
            EUO.HEW* header = (EUO.HEW*)buffer;
            header->AI = (ushort)items.Count;
            // buffer moves past the header, while header still points at the start and is what
            // EUO.LD receives.
            buffer += 4;
            
            for (int index = 0; index < items.Count; index++)
            {
                VYW entry = items[index];
                // Each entry's II struct fills its slot, and its SI becomes the key in _itemsById,
                // so a later duplicate id replaces the earlier item.
                Marshal.StructureToPtr(entry.II, (IntPtr)buffer, false);
                buffer += 4;
                
                _itemsById[entry.II.SI] = (LYW)entry;
            }
            
            // Assigned before the LD call so the delegate passed in is already referenced by the
            // field.
            _reportCallback = VM;
                
            int listenResult = EUO.LD(handle, (EUO.FUO)PAO.FI(6952), header, _reportCallback, IntPtr.Zero, out _listenerHandle, 0);
            // A non-zero result only clears _listenerHandle, so Dispose skips EUO.VD; no exception
            // is thrown.
            if (listenResult != 0)
            {
                _listenerHandle = IntPtr.Zero;
            }
        }
    }
    
    /// <summary>
    /// Returns at once when LS() is false, skipping base.Dispose too. Otherwise EUO.DD on
    /// _closeEvent affects the second slot AS waits on, whose result 1 makes AS throw DLW.II().
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!LS())
            return;

        if (_listenerHandle != IntPtr.Zero)
        {
            int stopResult = EUO.VD(_listenerHandle, 0);
        }
        
        bool signaled = EUO.DD(_closeEvent);
        PS();

        base.Dispose(disposing);
    }
    
    /// <summary>
    /// Passes each of the three handles by reference to EUO.NX and ignores the results.
    /// </summary>
    internal override void WF()
    {
        {
            bool closedHandle = EUO.NX(ref _handle);
            bool closedCloseEvent = EUO.NX(ref _closeEvent);
            bool closedReportEvent = EUO.NX(ref _reportEvent);
        }
    }

    /// <summary>
    /// Rejects a null item, checks item.JI through AIO.FI, then calls the MUO overload with options
    /// from GetOptions.
    /// </summary>
    public override void LF (LYW item, byte[] report, int reportOffset, int reportLength, MAO timeout)
    {
        object check = ZYW.FI(TYW.II, item, "item");
        
        AIO.FI(item.JI, "Attempt to write to an input.");
        
        EUO.MUO options = GetOptions(timeout);
        
        LF(item, report, reportOffset, reportLength, options);
    }
    
    /// <summary>
    /// Same checks, using RI, before the same overload with 0x01 ORed into the options; options
    /// 0x04 become 0x05.
    /// </summary>
    public override void VF (LYW item, byte[] report, int reportOffset, int reportLength, MAO timeout)
    {
        object check = ZYW.FI(TYW.II, item, "item");
        
        AIO.FI(item.RI, "Attempt to read from an output.");
        
        EUO.MUO options = GetOptions(timeout);
        
        LF(item, report, reportOffset, reportLength, (EUO.MUO)((uint)options | 0x01));
    }
    
    /// <summary>
    /// True when at least one report is waiting, read under _reportLock.
    /// </summary>
    public override bool IS()
    {
        bool pendingReports;
        
        lock (_reportLock)
        {
            pendingReports = _reports.Count > 0;
        }
        return pendingReports;
    }
    
    /// <summary>
    /// YS is called before waiting, and PS in finally, so the two always pair around a read.
    /// </summary>
    public override unsafe GAO AS()
    {
        YS();
        
        try
        {
            while (true)
            {
                nint* handles = stackalloc nint[2];
                *handles = _reportEvent;
                
                handles[1] = _closeEvent;
                
                // ReadTimeout goes through EUO.ZD before it is passed to the wait.
                uint waitResult = (uint)EUO.TD((uint)PAO.FI(7220), handles, false, EUO.ZD(ReadTimeout));
                
                // Result 0 reads the queue, 1 throws DLW.II(), and any other result throws
                // TimeoutException.
                switch (waitResult)
                {
                case 1:
                    throw (DLW.II());
                default:
                    throw (new TimeoutException());
                case 0:
                    lock (_reportLock)
                    {
                        // If the event fired with an empty queue, the event is passed to EUO.XD
                        // and the loop waits again.
                        if (_reports.Count == 0)
                        {
                            EUO.XD(_reportEvent);
                            
                            continue;
                        }

                        GAO report = _reports.Dequeue();
                        // Taking the last report also passes the event to EUO.XD, matching the
                        // empty case above.
                        if (_reports.Count == 0)
                        {
                            EUO.XD(_reportEvent);
                        }
                        return report;
                    }
                }
            }
        }
        finally
        {
            PS();
        }
    }
    
    /// <summary>
    /// Starts from PAO.FI(7228) and ORs in one extra value for each MAO flag present. (timeout
    /// &amp; flag) == flag requires every bit of that flag.
    /// </summary>
    private static EUO.MUO GetOptions(MAO timeout)
    {
        EUO.MUO options = (EUO.MUO)PAO.FI(7228);
        if ((timeout & MAO.II) == MAO.II)
        {
            options |= (EUO.MUO)PAO.FI(7236);
        }
        if ((timeout & MAO.AI) == MAO.AI)
        {
            options |= (EUO.MUO)PAO.FI(7244);
        }
        return options;
    }
    
    public sealed override int ReadTimeout
    {
        get
        {
            return _readTimeout;
        }
        set
        {
            _readTimeout = value;
        }
    }
    
    public sealed override int WriteTimeout
    {
        get
        {
            return _writeTimeout;
        }
        set
        {
            _writeTimeout = value;
        }
    }
}
}

/*
 * Wraps a device, opened by path through VNW, as a MOW stream whose settings can change while it
 * is open. The constructor opens the handle, calls VNW.AS with UF, saves the device's original
 * settings, derives a working copy and applies the UOW settings; a failure at any step reverses
 * the earlier steps before throwing. The DF, TF, ZF and JF setters hand new values to UOW together
 * with _syncRoot and _settingsDirty, and UpdateSettings writes to the handle only while that flag
 * is set. Dispose writes the original settings back, calls AS with AF and then VNW.CF, once per
 * instance, and then calls CF().
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace A {
internal sealed partial class FAO : MOW
{
    private object _syncRoot;
    private VNW.HNW _originalSettings;
    private VNW.HNW _currentSettings;
    private UOW _settings;
    /// <summary>
    /// Starts true so that the constructor's UpdateSettings call writes the settings once.
    /// </summary>
    private bool _settingsDirty;
    /// <summary>
    /// This is -1 after Dispose or after a failed constructor, and Flush and UpdateSettings then do
    /// nothing.
    /// </summary>
    private int _handle;
    private int _readTimeout;
    private int _writeTimeout;
    
    internal FAO(POW device) : base(device)
    {
        _syncRoot = new object();
        
        _settings = UOW.II;
        _settingsDirty = true;
        
        int result;
        
        string path = device.KA();
        int handle = VNW.ZF((() => VNW.RF(path, (VNW.CNW)3)));
        // The last Win32 error separates the NPW sharing conflict, reported through XLW.FI, from
        // every other open failure.
        if (handle < 0) {
            var error = (VNW.RNW)Marshal.GetLastWin32Error();
            if (error == VNW.RNW.NPW) {
                throw XLW.FI(device, "Unable to open logical device, another handle is already open with a higher sharing degree. Please close or disconnect " + path + " in order to free it.");
            }
            throw XLW.II((HWW)device, "Unable to open logical device (handle open failure, " + error.ToString() + ").");
        }
        
        // Each later failure reverses the calls already made, newest first, before it throws: here
        // only VNW.CF, next AS with AF and then CF.
        if ((result = VNW.ZF((() => VNW.AS(handle, VNW.UF)))) < 0) {
            VNW.ZF((() => VNW.CF(handle)));
            throw (new IOException("Unable to set Win32 overlapped mode."));
        }
        
        if ((result = VNW.ZF((() => VNW.MS(handle, out _originalSettings)))) < 0) {
            VNW.ZF((() => VNW.AS(handle, VNW.AF)));
            VNW.ZF((() => VNW.CF(handle)));
            throw (new IOException("Unable to retrieve Win32 device capabilities."));
        }
        
        // The working copy starts as the original and is adjusted by FS; _handle is assigned only
        // after that, just before XM and UpdateSettings read it.
        _currentSettings = _originalSettings;
        VNW.FS(ref _currentSettings);
        _handle = handle;

        // On failure _handle is reset to -1 first, so a later Dispose skips its own cleanup; that
        // cleanup runs here instead, before the rethrow.
        try
        {
            this.XM();
            this.UpdateSettings();
        }
        catch
        {
            _handle = -1;
            VNW.ZF((() => VNW.GS(handle, 0, ref _originalSettings)));
            VNW.ZF((() => VNW.AS(handle, VNW.AF)));
            VNW.ZF((() => VNW.CF(handle)));
            throw;
        }
    }
    
    protected override void Dispose(bool disposing)
    {
        // dead records that this call did the cleanup, so CF() runs once and outside the lock.
        bool dead = default(bool);
        try
        {
            lock (_syncRoot)
            {
                // Swapped out atomically so a second Dispose sees -1 and skips the restore and
                // close.
                int handle = Interlocked.Exchange(ref _handle, -1);
                
                // After an earlier dispose the handle is -1, so the restore and close are skipped.
                if (handle >= 0)
                {
                    VNW.ZF((() => VNW.GS(handle, 0, ref _originalSettings)));
                    
                    VNW.ZF((() => VNW.AS(handle, VNW.AF)));
                    
                    VNW.ZF((() => VNW.CF(handle)));
                    
                    dead = true;
                }
            }
        }
        catch
        {
        }
        // Exceptions from the cleanup are swallowed so base.Dispose still runs; if one was thrown
        // before dead was set, CF() is skipped.
        if (dead)
        {
            CF();
        }
        base.Dispose(disposing);
    }
    
    public override void Flush()
    {
        int handle = _handle;
        if (handle >= 0)
        {
            VNW.ZF((() => VNW.XS(handle)));
        }
    }
    
    /// <summary>
    /// A negative timeout gives Timeout.Infinite. Otherwise the result is startTime + timeout -
    /// TickCount: start 1000, timeout 500, now 1300 gives 200; now 1500 gives 0, and any result
    /// under 1 throws TimeoutException.
    /// </summary>
    private static int GetRemainingTimeout(int startTime, int timeout)
    {
        int remaining;
        if (timeout < 0)
        {
            remaining = Timeout.Infinite;
        }
        else
        {
            remaining = Math.Min((int)int.MaxValue, startTime + timeout - Environment.TickCount);
            if (remaining < 1)
            {
                throw ((new TimeoutException("Unable to finish I/O operation within the specified timeout.")));
            }
        }
        return remaining;
    }
    
    /// <summary>
    /// Runs under _syncRoot and returns early when the handle is negative or nothing is dirty.
    /// _settingsDirty is cleared only after SS, GS and TS all succeed, so a failure leaves it set
    /// and the next call retries.
    /// </summary>
    private void UpdateSettings()
    {
        int result;

        lock (_syncRoot)
        {
            int handle = _handle;
            if (handle >= 0) {
            if (_settingsDirty)
            {
                {
                    int level = _settings.AI;
                    int shareMode = _settings.FI;
                    UIO acquireMode = _settings.SI;
                    
                    int timeoutMode = _settings.MI;
                    
                    // The requested level is raised to at least PAO.FI(7988).
                    if ((result = VNW.ZF((() => VNW.SS(ref _currentSettings, (uint)Math.Max(PAO.FI(7988), level))))) < 0)
                    {
                        throw ((new IOException("Unable to configure featured device capabilities.")));
                    }
                    
                    // Each group below clears its bits with one PAO.FI mask and then ORs in one
                    // PAO.FI value, so the other bits of FI stay as they were.
                    uint flags = _currentSettings.FI;
                    
                    flags &= (uint)PAO.FI(6812);
                    // shareMode 3 selects one value, and every other shareMode selects the other.
                    if (shareMode == 3)
                    {
                        flags |= (uint)PAO.FI(6820);
                    }
                    else
                    {
                        flags |= (uint)PAO.FI(6824);
                    }
                    
                    flags &= (uint)PAO.FI(6828);
                    // Only UIO.XI and UIO.DI add bits; any other mode leaves this group cleared.
                    if (acquireMode == UIO.XI)
                    {
                        flags |= (uint)PAO.FI(6836);
                    }
                    else if (acquireMode == UIO.DI)
                    {
                        flags |= (uint)PAO.FI(6844);
                    }
                    
                    flags &= (uint)PAO.FI(6848);
                    // A timeoutMode of 0 sets these bits; any other value leaves them cleared.
                    if (timeoutMode == 0)
                    {
                        flags |= (uint)PAO.FI(6856);
                    }
                    
                    _currentSettings.FI = flags;
                    
                    if ((result = VNW.ZF((() => VNW.GS(handle, 0, ref _currentSettings)))) < 0)
                    {
                        throw ((new IOException("Unable to set featured device capabilities.")));
                    }
                    
                    if ((result = VNW.ZF((() => VNW.TS(handle, 1)))) < 0)
                    {
                        throw (new IOException("Unable to get featured device capabilities."));
                    }
                    
                    _settingsDirty = false;
                }
            }
            }
        }
    }
    
    /// <summary>
    /// Getters read _settings. Setters pass the value, _syncRoot and _settingsDirty to UOW, and the
    /// device sees the change only when UpdateSettings next runs with the flag set. DF is the level
    /// that UpdateSettings reads.
    /// </summary>
    public sealed override int DF
    {
        get
        {
            return _settings.AI;
        }
        set
        {
            _settings.GI(value, _syncRoot, ref _settingsDirty);
        }
    }
    
    /// <summary>
    /// This is the share mode that UpdateSettings compares with 3.
    /// </summary>
    public sealed override int TF
    {
        get
        {
            return _settings.FI;
        }
        set
        {
            _settings.XI(value, _syncRoot, ref _settingsDirty);
        }
    }
    
    /// <summary>
    /// This is the acquire mode that UpdateSettings checks for UIO.XI and UIO.DI.
    /// </summary>
    public sealed override UIO ZF
    {
        get
        {
            return _settings.SI;
        }
        set
        {
            _settings.DI(value, _syncRoot, ref _settingsDirty);
        }
    }
    
    /// <summary>
    /// This is the timeout mode that UpdateSettings compares with 0.
    /// </summary>
    public sealed override int JF
    {
        get
        {
            return _settings.MI;
        }
        set
        {
            _settings.TI(value, _syncRoot, ref _settingsDirty);
        }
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

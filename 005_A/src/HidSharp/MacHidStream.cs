/*
 * Gives macOS HID access: it opens an IOHIDDevice from an IOKit service and moves reports through
 * two queues. ReportCallback adds incoming input reports to a bounded input queue, and Read drains
 * that queue through CommonRead. Write and SetFeature push output reports onto the output queue
 * through CommonWrite, for WriteThread to send. Dispose sets the shutdown flag, wakes both queues,
 * stops the read run loop, and joins both threads before the device handle is released.
 */
namespace HidSharp
{
    using System;
    using System.Collections.Generic;

    internal sealed partial class MacHidStream : SysHidStream 
    {
        /// <summary>
        /// Both threads are created here but started only after Init has opened the device. Their
        /// background flag comes from a table constant.
        /// </summary>
        internal MacHidStream(MacHidDevice device) : base(device) 
        {
            _inputQueue = new System.Collections.Generic.Queue<byte[]>();
            _outputQueue = new System.Collections.Generic.Queue<SysHidStream.CommonOutputReport>();

            System.Threading.Thread readThread = new System.Threading.Thread(new System.Threading.ThreadStart(ReadThread));
            readThread.IsBackground = ConstantTable.Get(1588) != 0;
            readThread.Name = StringTable.Get(4653);
            _readThread = readThread;

            System.Threading.Thread writeThread = new System.Threading.Thread(new System.Threading.ThreadStart(WriteThread));
            writeThread.IsBackground = ConstantTable.Get(1592) != 0;
            writeThread.Name = StringTable.Get(4674);
            _writeThread = writeThread;
        }

        /// <summary>
        /// Creates and opens the device, trying again up to maxAttempts times. Between attempts it
        /// traces the failure and sleeps. When the counter reaches the limit, the last failure
        /// message is thrown as an IO exception.
        /// </summary>
        internal void Init(MacNativeMethods.IOObject service) 
        {
            System.IntPtr handle;
            int attempt = ConstantTable.Get(1452);
            int maxAttempts = ConstantTable.Get(1456);
            while (true) 
            {
                // A clone is passed by reference to CopyServiceProperty, so the caller's service
                // value is never handed over on any attempt.
                MacNativeMethods.IOObject serviceCopy = service.Clone();
                using (MacNativeMethods.CFType property = MacNativeMethods.ToCFType(MacNativeMethods.CopyServiceProperty(ConstantTable.Get(1460), ref serviceCopy))) 
                {
                    string message;
                    if (property.IsSet) 
                    {
                        handle = MacNativeMethods.IOHIDDeviceCreate(System.IntPtr.Zero, MacNativeMethods.CFType.ToIntPtr(property));
                        if (handle != System.IntPtr.Zero) 
                        {
                            MacNativeMethods.IOReturn result = MacNativeMethods.IOHIDDeviceOpen(handle, (MacNativeMethods.IOOptionBits)ConstantTable.Get(1464));
                            if (result == 0) 
                            {
                                break;
                            }

                            // When open fails, the created handle is released before the next
                            // attempt, so each attempt owns at most one handle.
                            MacNativeMethods.CFRelease(handle);
                            message = string.Format(StringTable.Get(4354), serviceCopy.ToString(), result);
                        }
                        else 
                        {
                            message = string.Format(StringTable.Get(4451), serviceCopy.ToString());
                        }
                    }
                    else 
                    {
                        message = string.Format(StringTable.Get(4514), serviceCopy.ToString());
                    }

                    attempt = attempt + ConstantTable.Get(1468);
                    if (attempt == maxAttempts) 
                    {
                        throw DeviceException.CreateIOException(Device, message);
                    }

                    HidSharpDiagnostics.Trace(StringTable.Get(4587), message);
                    System.Threading.Thread.Sleep(ConstantTable.Get(1472));
                }
            }

            // The threads start only after the handle is stored and HandleInitAndOpen has run, so
            // they never see an unset handle.
            _handle = handle;
            base.HandleInitAndOpen();
            _readThread.Start();
            _writeThread.Start();
        }

        protected override void Dispose(bool disposing) 
        {
            // When HandleClose reports false, Dispose returns at once, so a repeated Dispose does
            // nothing.
            if (!HandleClose()) 
            {
                return;
            }

            // _shutdown is set before the pulses, so threads woken from either queue see it.
            _shutdown = ConstantTable.Get(1476) != 0;
            try 
            {
                lock (_inputQueue) 
                {
                    System.Threading.Monitor.PulseAll(_inputQueue);
                }
            }
            catch 
            {
            }

            try 
            {
                lock (_outputQueue) 
                {
                    System.Threading.Monitor.PulseAll(_outputQueue);
                }
            }
            catch 
            {
            }

            System.IntPtr runLoop;
            // _readRunLoop is read again on every pass, because the read thread may publish its
            // run loop after the first check. The loop keeps stopping it and joining with a
            // timeout until the thread ends, and an exception from Join also ends the loop.
            while (true) 
            {
                runLoop = _readRunLoop;
                if (runLoop != System.IntPtr.Zero) 
                {
                    MacNativeMethods.CFRunLoopStop(runLoop);
                }
                try 
                {
                    if (_readThread.Join(ConstantTable.Get(1480))) 
                    {
                        break;
                    }
                }
                catch 
                {
                    break;
                }
            }

            try 
            {
                _writeThread.Join();
            }
            catch 
            {
            }

            // The handle is released only after both threads have been joined, so neither thread
            // can use it afterwards.
            HandleRelease();
            DisposeHelper.Finish(this, disposing);
        }

        internal override void HandleFree() 
        {
            MacNativeMethods.CFRelease(_handle);
            _handle = System.IntPtr.Zero;
        }

        /// <summary>
        /// Only successful reports of type 0 with a nonzero length are queued. The copy starts at
        /// an offset picked from one of two table constants, depending on ReportsUseID. The checked
        /// conversion throws if length plus offset overflows an int. When the queue already holds
        /// the table maximum, the report is dropped without notice.
        /// </summary>
        private void ReportCallback(System.IntPtr context, MacNativeMethods.IOReturn result, System.IntPtr sender, MacNativeMethods.IOHIDReportType type, uint reportID, System.IntPtr report, System.IntPtr reportLength) 
        {
            if (result == 0) 
            {
                if (reportLength != System.IntPtr.Zero && type == 0) 
                {
                    bool reportsUseID = ((MacHidDevice)Device).ReportsUseID;
                    int offset = reportsUseID ? ConstantTable.Get(1488) : ConstantTable.Get(1484);
                    byte[] reportBytes = new byte[checked((int)reportLength + offset)];
                    System.Runtime.InteropServices.Marshal.Copy(report, reportBytes, offset, (int)reportLength);
                    System.Collections.Generic.Queue<byte[]> queue = _inputQueue;
                    lock (queue) 
                    {
                        if (queue.Count < ConstantTable.Get(1492)) 
                        {
                            queue.Enqueue(reportBytes);
                            System.Threading.Monitor.PulseAll(queue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the stream as disconnected through the input queue, so readers waiting on it wake.
        /// </summary>
        private void RemovalCallback(System.IntPtr context, MacNativeMethods.IOReturn result, System.IntPtr sender) 
        {
            CommonDisconnected(_inputQueue);
        }

        public override int Read(byte[] buffer, int offset, int count) 
        {
            return CommonRead(buffer, offset, count, _inputQueue);
        }

        /// <summary>
        /// Write and SetFeature differ only in the flag passed to CommonWrite and the maximum
        /// report length used.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count) 
        {
            CommonWrite(buffer, offset, count, _outputQueue, ConstantTable.Get(1580) != 0, Device.GetMaxOutputReportLength());
        }

        public override void SetFeature(byte[] buffer, int offset, int count) 
        {
            CommonWrite(buffer, offset, count, _outputQueue, ConstantTable.Get(1584) != 0, Device.GetMaxFeatureReportLength());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace HidSharp
{
#if LIBRARY_REPORT_TREE // A report tree from another version (DeviceInputParser, Library, SpecBehavior, Device, ReportDescriptor) whose item types no file holds; the Reports/ model is built.
    /// <summary>
    /// Holds one flat array of value slots covering every input report of a device. After each
    /// parse it queues the indices of the slots whose value changed.
    /// </summary>
    public sealed class DeviceInputParser
    {
      private Device device;

      private MainItemState[] previousValues;

      private MainItemState[] values;

      private Queue<int> changedIndices;

      private int[][] dataItemStarts;

      private int[] reportStarts;

      private Dictionary<byte, int> reportIndexByID;

      private object syncRoot;

      public DeviceInputParser(Device device)
      {
        Throw.If.Null(device);
        this.device = device;
        this.changedIndices = new Queue<int>();
        this.reportIndexByID = new Dictionary<byte, int>();

        int valueIndex = 0;
        var dataItemStartsByReport = new List<int[]>();
        // The list starts with 0 and gains one entry per input report, so report r owns the slots
        // reportStarts[r] up to reportStarts[r+1]. TryParseReport relies on the r+1 entry
        // existing.
        var reportStartList = new List<int>() { 0 };
        int reportIndex = 0;
        var valueList = new List<MainItemState>();

        foreach (Report report in device.InputReports)
        {
          // When two input reports share an ID, the later one wins this lookup, while the earlier
          // one still owns slots that are never parsed.
          this.reportIndexByID[report.ReportID] = reportIndex;
          var dataItemStartList = new List<int>() { valueIndex };

          foreach (ReportDescriptorItem dataItem in report.DataItems)
          {
            int elementCount = dataItem.ElementCount;
            int usageCount = dataItem.Usages.Count;

            // Values are created for a data item only when its usages map one-to-one onto slots.
            // An array item needs one usage per logical value, for example a logical range of 1..4
            // with 4 usages. A variable item needs one usage per element. Any other item gets no
            // slots, so its start and end entries are equal.
            if ((dataItem.IsArray && dataItem.LogicalMaximum - dataItem.LogicalMinimum + 1 == usageCount) ||
                (!dataItem.IsArray && elementCount == usageCount))
            {
              for (int i = 0; i < usageCount; i++)
              {
                MainItemState value = new MainItemState();
                value.Item = dataItem;
                value.ReportOffset = i;
                this.ClearValue(ref value);
                valueList.Add(value);
                valueIndex++;
              }
            }

            // This records where the next data item's slots begin, so dataItemStarts[r] has one
            // more entry than the report has data items. The pair [k] and [k+1] bounds item k, and
            // equal entries mean the item has no slots.
            dataItemStartList.Add(valueIndex);
          }

          reportIndex++;
          dataItemStartsByReport.Add(dataItemStartList.ToArray());
          reportStartList.Add(valueIndex);
        }

        // These are two separate array copies of the same states. Because MainItemState is a
        // struct, the two arrays never share entries.
        this.previousValues = valueList.ToArray();
        this.values = valueList.ToArray();
        this.dataItemStarts = dataItemStartsByReport.ToArray();
        this.reportStarts = reportStartList.ToArray();
        this.syncRoot = new object();
      }

      /// <summary>
      /// This is the cleared sentinel. A variable item is set to LogicalMaximum + 1, one past its
      /// valid range, and an array item is set to 0. With LogicalMaximum 255, for example, a
      /// cleared variable reads 256.
      /// </summary>
      private void ClearValue(ref MainItemState value)
      {
        int logicalValue;
        if (!value.Item.IsArray)
        {
          logicalValue = value.Item.LogicalMaximum + 1;
        }
        else
        {
          logicalValue = 0;
        }
        value.SetSize(logicalValue);
      }

      public bool TryParseReport(byte[] buffer, int offset, Report report)
      {
        Throw.If.Null(buffer).Null(report).OutOfRange(buffer, offset, report.Length);

        lock (this.syncRoot)
        {
          int reportIndex;
          // A report ID that was not among the device's input reports leaves every value untouched
          // and reports failure.
          if (!this.reportIndexByID.TryGetValue(report.ReportID, out reportIndex))
          {
            return false;
          }

          int start = this.reportStarts[reportIndex];
          int end = this.reportStarts[reportIndex + 1];
          // Before the report is cleared, its current slots are copied into previousValues so the
          // change scan below compares this report with its last parse. Only the range [start,
          // end) of this report is touched, so values of other reports keep their last parsed
          // state.
          Array.Copy(this.values, start, this.previousValues, start, end - start);
          // Every slot is reset to its cleared sentinel first, so an element that the report read
          // does not fill ends up cleared rather than keeping a stale value.
          for (int i = start; i < end; i++)
          {
            this.ClearValue(ref this.values[i]);
          }

          int[] itemStarts = this.dataItemStarts[reportIndex];
          // The callback runs once per data item of the report. It is handed the index of that
          // item, which selects the item's slot range in itemStarts.
          report.Read(buffer, offset, (readBuffer, readOffset, dataItem, dataItemIndex) =>
          {
            int first = itemStarts[dataItemIndex];
            int last = itemStarts[dataItemIndex + 1];
            // This data item was given no slots in the constructor, so any values it reads have
            // nowhere to go.
            if (first == last)
            {
              return;
            }

            int elementCount = dataItem.ElementCount;
            for (int i = 0; i < elementCount; i++)
            {
              MainItemState value;
              if (dataItem.TryReadValue(readBuffer, readOffset, i, out value))
              {
                // The slot comes from the ReportOffset that TryReadValue sets on the value it
                // returns, not from the loop index i. An array element therefore lands in the slot
                // of the usage it names.
                this.values[first + value.ReportOffset] = value;
              }
            }
          });

          // Only the changes from the most recent parse are kept. Indices from an earlier parse
          // that nobody dequeued are dropped here.
          this.changedIndices.Clear();
          for (int i = start; i < end; i++)
          {
            // Only Size() is compared, so a slot counts as changed when its raw value differs,
            // including a change to or from the cleared sentinel.
            if (this.previousValues[i].Size() != this.values[i].Size())
            {
              this.changedIndices.Enqueue(i);
            }
          }

          return true;
        }
      }

      /// <summary>
      /// These accessors take no lock, so a read that runs alongside TryParseReport can see a
      /// partly updated report.
      /// </summary>
      public MainItemState GetPreviousValue(int index)
      {
        return this.previousValues[index];
      }

      public MainItemState GetValue(int index)
      {
        return this.values[index];
      }

      public int GetNextChangedIndex()
      {
        // The check and the Dequeue happen under the same lock as parsing, so a parse cannot clear
        // the queue between the two steps. When the queue is empty, this returns -1.
        lock (this.syncRoot)
        {
          if (!this.HasChanged)
          {
            return -1;
          }
          return this.changedIndices.Dequeue();
        }
      }

      public Device Device
      {
        get
        {
          return this.device;
        }
      }

      public int ValueCount
      {
        get
        {
          return this.values.Length;
        }
      }

      public bool HasChanged
      {
        get
        {
          return this.changedIndices.Count > 0;
        }
      }
    }

    public class Library
    {
      private Indexes usages;

      private Indexes usageMins;

      private Indexes usageMaxs;

      private SpecBehavior collectionParent;

      /// <summary>
      /// One shared empty read-only list serves every node that cannot have children.
      /// </summary>
      private static readonly IList<Library> empty = new ReadOnlyCollection<Library>(new Library[0]);

      public Library()
      {
      }

      public virtual IList<Library> CollectionChildren
      {
        get
        {
          return empty;
        }
      }

      public SpecBehavior CollectionParent
      {
        get
        {
          return this.collectionParent;
        }
        internal set
        {
          this.collectionParent = value;
        }
      }

      public Indexes Usages
      {
        get
        {
          // An unset usage list reads as Indexes.Unset and never as null.
          return this.usages ?? Indexes.Unset;
        }
        set
        {
          this.usages = value;
        }
      }

      public Indexes UsageMins
      {
        get
        {
          return this.usageMins ?? Indexes.Unset;
        }
        set
        {
          this.usageMins = value;
        }
      }

      public Indexes UsageMaxs
      {
        get
        {
          return this.usageMaxs ?? Indexes.Unset;
        }
        set
        {
          this.usageMaxs = value;
        }
      }
    }

    public class SpecBehavior : Library
    {
      private readonly SpecBehavior.CollectionBehavior collectionChildren;

      private MainItemBehavior mainItemBehavior;

      public MainItemBehavior MainItemBehavior
      {
        get
        {
          return this.mainItemBehavior;
        }
        set
        {
          this.mainItemBehavior = value;
        }
      }

      public override IList<Library> CollectionChildren
      {
        get
        {
          return this.collectionChildren;
        }
      }

      public SpecBehavior()
      {
        this.collectionChildren = new SpecBehavior.CollectionBehavior(this);
      }

      private sealed class CollectionBehavior : Collection<Library>
      {
        private SpecBehavior parent;

        public CollectionBehavior(SpecBehavior parent)
        {
          this.parent = parent;
        }

        protected override void ClearItems()
        {
          // Parent links are cleared before the base clear runs, because the items can no longer
          // be enumerated once it has.
          foreach (Library current in this)
          {
            current.CollectionParent = null;
          }
          base.ClearItems();
        }

        protected override void InsertItem(int index, Library item)
        {
          // An item may belong to only one parent at a time. Inserting an item that already has a
          // CollectionParent throws, so it must be removed from its old collection first.
          Throw.If.Null(item).False(item.CollectionParent == null);
          item.CollectionParent = this.parent;
          base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
          base[index].CollectionParent = null;
          base.RemoveItem(index);
        }

        protected override void SetItem(int index, Library item)
        {
          Throw.If.Null(item).False(item.CollectionParent == null || item == base[index]);
          base[index].CollectionParent = null;
          item.CollectionParent = this.parent;
          base.SetItem(index, item);
        }
      }
    }

    public sealed class Device : SpecBehavior
    {
      private Device.ChildCollection collectionChildren;

      public Device()
      {
        this.collectionChildren = new Device.ChildCollection(this);
      }

      public DeviceInputParser CreateDeviceInputParser()
      {
        return new DeviceInputParser(this);
      }

      public IList<Report> Reports
      {
        get
        {
          return this.collectionChildren;
        }
      }

      public IEnumerable<Report> InputReports
      {
        get
        {
          // This is filtered lazily, so it reflects the Reports list at the time it is enumerated.
          return this.Reports.Where(report => report.ReportType == ReportType.Input);
        }
      }

      public IEnumerable<Report> OutputReports
      {
        get
        {
          return this.Reports.Where(report => report.ReportType == ReportType.Output);
        }
      }

      public IEnumerable<Report> FeatureReports
      {
        get
        {
          return this.Reports.Where(report => report.ReportType == ReportType.Feature);
        }
      }

      private sealed class ChildCollection : Collection<Report>
      {
        private Device parent;

        public ChildCollection(Device parent)
        {
          this.parent = parent;
        }

        protected override void ClearItems()
        {
          foreach (Report current in this)
          {
            current.Parent = null;
          }
          base.ClearItems();
        }

        protected override void InsertItem(int index, Report item)
        {
          // Like collection children, a report may belong to only one device. Inserting a report
          // whose Parent is already set throws.
          Throw.If.Null(item).False(item.Parent == null);
          item.Parent = this.parent;
          base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
          base[index].Parent = null;
          base.RemoveItem(index);
        }

        protected override void SetItem(int index, Report item)
        {
          Throw.If.Null(item).False(item.Parent == null || item == base[index]);
          base[index].Parent = null;
          item.Parent = this.parent;
          base.SetItem(index, item);
        }
      }
    }

    public struct MainItemState
    {
        private int inputBytes;

        private ReportDescriptorItem valueItem;

        private int reportOffset;

        public int Size()
        {
            return this.inputBytes;
        }

        public void SetSize(int value)
        {
            this.inputBytes = value;
        }

        public double GetUsage()
        {
            return this.GetUsage(0.0, 1.0);
        }

        public double GetUsage(double mapMin, double mapMax)
        {
            return MainItem.Map(this.Item, this.Size(), mapMin, mapMax);
        }

        public double GetUnit()
        {
            return MainItem.GetUnit(this.Item, this.Size());
        }

        public ReportDescriptorItem Item
        {
            get
            {
                return this.valueItem;
            }
            set
            {
                this.valueItem = value;
            }
        }

        public int ReportOffset
        {
            get
            {
                return this.reportOffset;
            }
            set
            {
                this.reportOffset = value;
            }
        }

        public bool HasValue
        {
            get
            {
                if (this.HasItem)
                {
                    if (this.Item.HasView)
                    {
                        return MainItem.HasValue(this.Item, this.Size());
                    }
                    return false;
                }
                return false;
            }
        }

        public bool HasItem
        {
            get
            {
                return this.Item != null;
            }
        }

        public Report Report
        {
            get
            {
                if (!this.HasItem)
                {
                    return null;
                }
                return this.Item.Report;
            }
        }

        public IEnumerable<uint> Usages
        {
            get
            {
                if (!this.HasItem)
                {
                    return Enumerable.Empty<uint>();
                }
                return this.Item.Usages.GetValues(this.ReportOffset);
            }
        }

        public IEnumerable<uint> UsageMins
        {
            get
            {
                if (!this.HasItem)
                {
                    return Enumerable.Empty<uint>();
                }
                return this.Item.UsageMins.GetValues(this.ReportOffset);
            }
        }

        public IEnumerable<uint> UsageMaxs
        {
            get
            {
                if (!this.HasItem)
                {
                    return Enumerable.Empty<uint>();
                }
                return this.Item.UsageMaxs.GetValues(this.ReportOffset);
            }
        }
    }

    public sealed class ReportDescriptor : ICloneable
    {
      private Dictionary<ReportDescriptorItemKnownTag, object> tagOverrides;

      public ReportDescriptor()
      {
        this.tagOverrides = new Dictionary<ReportDescriptorItemKnownTag, object>();
      }

      private ReportDescriptor(Dictionary<ReportDescriptorItemKnownTag, object> tagOverrides)
      {
        // The dictionary is copied, so a clone and its source can change their overrides
        // independently. The values themselves are shared.
        this.tagOverrides = new Dictionary<ReportDescriptorItemKnownTag, object>(tagOverrides);
      }

      public ReportDescriptor Clone()
      {
        return new ReportDescriptor(this.tagOverrides);
      }

      object ICloneable.Clone()
      {
        return this.Clone();
      }

      public object GetTagOverride(ReportDescriptorItemKnownTag schema)
      {
        Throw.If.Null(schema, "schema");
        object result;
        if (!this.tagOverrides.TryGetValue(schema, out result))
        {
          return schema.DefaultValue;
        }
        return result;
      }

      public IEnumerable<ReportDescriptorItemKnownTag> GetTagOverrideSchemas()
      {
        return this.tagOverrides.Keys;
      }

      public bool ContainsTagOverride(ReportDescriptorItemKnownTag schema)
      {
        Throw.If.Null(schema, "schema");
        return this.tagOverrides.ContainsKey(schema);
      }

      public void SetTagOverride(ReportDescriptorItemKnownTag schema, object value)
      {
        Throw.If.Null(schema, "schema");
        // Setting null removes the override, and GetTagOverride then falls back to the tag's
        // DefaultValue. A null override can therefore never be stored.
        if (value != null)
        {
          this.tagOverrides[schema] = value;
          return;
        }
        this.tagOverrides.Remove(schema);
      }
    }
#endif

    internal sealed class Result<T> : IAsyncResult
    {
      internal delegate T Operation();

      private volatile bool isCompleted;

      private ManualResetEvent completeWaitHandle;

      private AsyncCallback callback;

      private object state;

      private Exception exception;

      private T value;

      private Result(AsyncCallback callback, object state)
      {
        this.Callback = callback;
        this.AsyncState = state;
      }

      private void CompleteOperation()
      {
        // The lock together with the isCompleted check lets only the first completion set the
        // event and run the callback. Any later call returns early.
        lock (this)
        {
          if (this.isCompleted)
          {
            return;
          }

          this.isCompleted = true;
          if (this.completeWaitHandle != null)
          {
            this.completeWaitHandle.Set();
          }
        }

        // The callback runs outside the lock, so code inside it that calls AsyncWaitHandle or End
        // cannot deadlock on this object.
        if (this.Callback != null)
        {
          this.Callback(this);
        }
      }

      internal static Result<T> Create(AsyncCallback callback, object state)
      {
        Result<T> result = new Result<T>(callback, state);
        return result;
      }

      internal static void Complete(IAsyncResult result, T value)
      {
        Result<T> operation = (Result<T>)result;
        operation.Value = value;
        operation.CompleteOperation();
      }

      internal static void Complete(IAsyncResult result, Exception exception)
      {
        Result<T> operation = (Result<T>)result;
        operation.Exception = exception;
        operation.CompleteOperation();
      }

      internal static IAsyncResult Invoke(Result<T>.Operation call, AsyncCallback callback, object state)
      {
        Result<T> result = Result<T>.Create(callback, state);

        ThreadPool.QueueUserWorkItem(delegate(object asyncState)
        {
          Result<T> operation = (Result<T>)asyncState;
          T value;
          try
          {
            value = call();
          }
          catch (Exception exception)
          {
            // A thrown exception is stored and rethrown by End, instead of going unhandled on the
            // pool thread.
            Result<T>.Complete(operation, exception);
            return;
          }
          Result<T>.Complete(operation, value);
        }, result);
        return result;
      }

      private T End()
      {
        // The loop checks IsCompleted again after each wake-up. The wait handle is created with
        // the current completion state, so an operation that finishes first leaves the handle
        // already signalled.
        while (true)
        {
          if (this.IsCompleted)
          {
            lock (this)
            {
              if (this.completeWaitHandle != null)
              {
                this.completeWaitHandle.Close();
                this.completeWaitHandle = null;
              }
            }
            if (this.Exception != null)
            {
              // Throwing the stored exception again replaces its original stack trace with this
              // one.
              throw this.Exception;
            }
            return this.Value;
          }
          this.AsyncWaitHandle.WaitOne();
        }
      }

      internal static T End(IAsyncResult result)
      {
        Throw.If.Null(result);
        return ((Result<T>)result).End();
      }

      public AsyncCallback Callback
      {
        get
        {
          return this.callback;
        }
        private set
        {
          this.callback = value;
        }
      }

      public object AsyncState
      {
        get
        {
          return this.state;
        }
        private set
        {
          this.state = value;
        }
      }

      public WaitHandle AsyncWaitHandle
      {
        get
        {
          lock (this)
          {
            if (this.completeWaitHandle == null)
            {
              // The event is created lazily. When the operation has already completed, it starts
              // out signalled, so a waiter never blocks on a finished operation.
              this.completeWaitHandle = new ManualResetEvent(this.isCompleted);
            }
          }
          return this.completeWaitHandle;
        }
      }

      public bool CompletedSynchronously
      {
        get
        {
          return false;
        }
      }

      public bool IsCompleted
      {
        get
        {
          return this.isCompleted;
        }
      }

      private Exception Exception
      {
        get
        {
          return this.exception;
        }
        set
        {
          this.exception = value;
        }
      }

      private T Value
      {
        get
        {
          return this.value;
        }
        set
        {
          this.value = value;
        }
      }
    }

    internal abstract class NativeLibraryInstance
    {
        static NativeLibraryInstance instance;

        static NativeLibraryInstance()
        {
            // Sorted in descending order of preference.
            var classes = new NativeLibraryInstance[]
            {
                new LibudevPrimary(),
                new LibudevFallback(),
            };

            // The first library whose udev_new returns a context wins. That context is released at
            // once, because it only serves as a probe. Any exception, such as a missing library,
            // is swallowed so the next candidate is tried, and Instance stays null when none
            // works.
            foreach (var lib in classes)
            {
                try
                {
                    IntPtr handle = lib.udev_new();
                    if (IntPtr.Zero != handle)
                    {
                        lib.udev_unref(handle);
                        Instance = lib;
                        break;
                    }
                }
                catch
                {
                }
            }
        }

        protected NativeLibraryInstance()
        {
        }

        /// <summary>
        /// Returns the current instance of the library.
        /// </summary>
        public static NativeLibraryInstance Instance
        {
            get
            {
                return instance;
            }
            private set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Returns the name of the native library.
        /// </summary>
        public abstract string LibraryName { get; }

        public abstract IntPtr udev_new();

        public abstract IntPtr udev_ref(IntPtr udev);

        public abstract void udev_unref(IntPtr udev);

        public abstract IntPtr udev_monitor_new_from_netlink(IntPtr udev, string name);

        public abstract void udev_monitor_unref(IntPtr monitor);

        public abstract int udev_monitor_filter_add_match_subsystem_devtype(IntPtr monitor, string subsystem, string devtype);

        public abstract int udev_monitor_enable_receiving(IntPtr monitor);

        public abstract int udev_monitor_get_fd(IntPtr monitor);

        public abstract IntPtr udev_monitor_receive_device(IntPtr monitor);

        public abstract IntPtr udev_enumerate_new(IntPtr udev);

        public abstract IntPtr udev_enumerate_ref(IntPtr enumerate);

        public abstract void udev_enumerate_unref(IntPtr enumerate);

        public abstract int udev_enumerate_add_match_parent(IntPtr enumerate, IntPtr parent);

        public abstract int udev_enumerate_add_match_subsystem(IntPtr enumerate, string subsystem);

        public abstract int udev_enumerate_scan_devices(IntPtr enumerate);

        public abstract IntPtr udev_enumerate_get_list_entry(IntPtr enumerate);

        public abstract IntPtr udev_list_entry_get_next(IntPtr listEntry);

        public abstract string udev_list_entry_get_name(IntPtr listEntry);

        public abstract IntPtr udev_device_new_from_syspath(IntPtr udev, string syspath);

        public abstract IntPtr udev_device_new_from_subsystem_sysname(IntPtr udev, string subsystem, string sysname);

        public abstract IntPtr udev_device_ref(IntPtr device);

        public abstract void udev_device_unref(IntPtr device);

        public abstract string udev_device_get_devnode(IntPtr device);

        public abstract string udev_device_get_syspath(IntPtr device);

        public abstract IntPtr udev_device_get_parent(IntPtr device);

        public abstract IntPtr udev_device_get_parent_with_subsystem_devtype(IntPtr device, string subsystem, string devtype);

        public abstract string udev_device_get_sysattr_value(IntPtr device, string sysattr);

        public abstract int udev_device_get_is_initialized(IntPtr device);
    }

    public sealed class EventArgsEmpty : EventArgs
    {
      public EventArgsEmpty()
      {
      }
    }

    /// <summary>
    /// Indicates an error with regard to a PathDevice.
    /// </summary>
    internal sealed class PathIOException : IOException, IDeviceHolder
    {
      private Device device;

      public PathIOException(Device device, string message)
        : base(message)
      {
        this.Device = device;
      }

      public PathIOException(Device device, string message, int hresult)
        : base(message, hresult)
      {
        this.Device = device;
      }

      /// <summary>
      /// The device object associated with the exception.
      /// </summary>
      public Device Device
      {
        get
        {
          return this.device;
        }
        private set
        {
          this.device = value;
        }
      }
    }

    /// <summary>
    /// Defines a custom marshaller for marshalling UTF-8 strings.
    /// </summary>
    internal sealed class Utf8Marshaler : ICustomMarshaler
    {
        /// <summary>
        /// The set of allocated buffers is kept per thread, so a buffer is freed only on the thread
        /// that allocated it. A pointer from another thread, or one from native code, is left
        /// alone.
        /// </summary>
        [ThreadStatic]
        static HashSet<IntPtr> allocatedBuffers;

        public Utf8Marshaler()
        {
        }

        /// <summary>
        /// Creates the set of allocated buffers unless it already exists.
        /// </summary>
        static HashSet<IntPtr> GetAllocatedBuffers()
        {
            if (Utf8Marshaler.allocatedBuffers == null)
            {
                Utf8Marshaler.allocatedBuffers = new HashSet<IntPtr>();
            }
            return Utf8Marshaler.allocatedBuffers;
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public void CleanUpNativeData(IntPtr buffer)
        {
            var allocatedBuffers = GetAllocatedBuffers();
            // Only buffers this marshaller allocated are freed. Strings returned by native code
            // are not owned here and are never freed.
            if (IntPtr.Zero != buffer && allocatedBuffers.Contains(buffer))
            {
                Marshal.FreeHGlobal(buffer);
                allocatedBuffers.Remove(buffer);
            }
        }

        public int GetNativeDataSize()
        {
            // -1 indicates unknown size.
            return -1;
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            var s = managedObj as string;

            if (s == null)
            {
                return IntPtr.Zero;
            }

            var buffer = Encoding.UTF8.GetBytes(s);
            // One extra byte holds the zero terminator that native code expects after the UTF-8
            // bytes.
            var nativeMemory = Marshal.AllocHGlobal(buffer.Length + 1);

            Marshal.Copy(buffer, 0, nativeMemory, buffer.Length);
            Marshal.WriteByte(nativeMemory, buffer.Length, 0);

            GetAllocatedBuffers().Add(nativeMemory);

            return nativeMemory;
        }

        public object MarshalNativeToManaged(IntPtr buffer)
        {
            if (buffer == IntPtr.Zero)
            {
                return null;
            }

            int size = 0;
            // This scans for the zero terminator to find the length, so the native string must be
            // zero-terminated.
            while (Marshal.ReadByte(buffer, size) != 0)
            {
                size++;
            }

            var bytes = new byte[size];
            Marshal.Copy(buffer, bytes, 0, bytes.Length);

            return Encoding.UTF8.GetString(bytes);
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            // Currently, ignoring cookie.
            return new Utf8Marshaler();
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace HidSharp
{
    /// <summary>
    /// libudev 1, the current udev library. Named with its version, since systems without development files have no unversioned libudev.so.
    /// </summary>
    sealed class LibudevPrimary : NativeLibraryInstance
    {
        const string Library = "libudev.so.1";

        public override string LibraryName
        {
            get { return Library; }
        }

        [DllImport(Library, EntryPoint = "udev_new")]
        static extern IntPtr native_udev_new();

        public override IntPtr udev_new()
        {
            return native_udev_new();
        }

        [DllImport(Library, EntryPoint = "udev_ref")]
        static extern IntPtr native_udev_ref(IntPtr udev);

        public override IntPtr udev_ref(IntPtr udev)
        {
            return native_udev_ref(udev);
        }

        [DllImport(Library, EntryPoint = "udev_unref")]
        static extern void native_udev_unref(IntPtr udev);

        public override void udev_unref(IntPtr udev)
        {
            native_udev_unref(udev);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_new_from_netlink")]
        static extern IntPtr native_udev_monitor_new_from_netlink(IntPtr udev, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string name);

        public override IntPtr udev_monitor_new_from_netlink(IntPtr udev, string name)
        {
            return native_udev_monitor_new_from_netlink(udev, name);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_unref")]
        static extern void native_udev_monitor_unref(IntPtr monitor);

        public override void udev_monitor_unref(IntPtr monitor)
        {
            native_udev_monitor_unref(monitor);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_filter_add_match_subsystem_devtype")]
        static extern int native_udev_monitor_filter_add_match_subsystem_devtype(IntPtr monitor, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string subsystem, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string devtype);

        public override int udev_monitor_filter_add_match_subsystem_devtype(IntPtr monitor, string subsystem, string devtype)
        {
            return native_udev_monitor_filter_add_match_subsystem_devtype(monitor, subsystem, devtype);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_enable_receiving")]
        static extern int native_udev_monitor_enable_receiving(IntPtr monitor);

        public override int udev_monitor_enable_receiving(IntPtr monitor)
        {
            return native_udev_monitor_enable_receiving(monitor);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_get_fd")]
        static extern int native_udev_monitor_get_fd(IntPtr monitor);

        public override int udev_monitor_get_fd(IntPtr monitor)
        {
            return native_udev_monitor_get_fd(monitor);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_receive_device")]
        static extern IntPtr native_udev_monitor_receive_device(IntPtr monitor);

        public override IntPtr udev_monitor_receive_device(IntPtr monitor)
        {
            return native_udev_monitor_receive_device(monitor);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_new")]
        static extern IntPtr native_udev_enumerate_new(IntPtr udev);

        public override IntPtr udev_enumerate_new(IntPtr udev)
        {
            return native_udev_enumerate_new(udev);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_ref")]
        static extern IntPtr native_udev_enumerate_ref(IntPtr enumerate);

        public override IntPtr udev_enumerate_ref(IntPtr enumerate)
        {
            return native_udev_enumerate_ref(enumerate);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_unref")]
        static extern void native_udev_enumerate_unref(IntPtr enumerate);

        public override void udev_enumerate_unref(IntPtr enumerate)
        {
            native_udev_enumerate_unref(enumerate);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_add_match_parent")]
        static extern int native_udev_enumerate_add_match_parent(IntPtr enumerate, IntPtr parent);

        public override int udev_enumerate_add_match_parent(IntPtr enumerate, IntPtr parent)
        {
            return native_udev_enumerate_add_match_parent(enumerate, parent);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_add_match_subsystem")]
        static extern int native_udev_enumerate_add_match_subsystem(IntPtr enumerate, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string subsystem);

        public override int udev_enumerate_add_match_subsystem(IntPtr enumerate, string subsystem)
        {
            return native_udev_enumerate_add_match_subsystem(enumerate, subsystem);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_scan_devices")]
        static extern int native_udev_enumerate_scan_devices(IntPtr enumerate);

        public override int udev_enumerate_scan_devices(IntPtr enumerate)
        {
            return native_udev_enumerate_scan_devices(enumerate);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_get_list_entry")]
        static extern IntPtr native_udev_enumerate_get_list_entry(IntPtr enumerate);

        public override IntPtr udev_enumerate_get_list_entry(IntPtr enumerate)
        {
            return native_udev_enumerate_get_list_entry(enumerate);
        }

        [DllImport(Library, EntryPoint = "udev_list_entry_get_next")]
        static extern IntPtr native_udev_list_entry_get_next(IntPtr listEntry);

        public override IntPtr udev_list_entry_get_next(IntPtr listEntry)
        {
            return native_udev_list_entry_get_next(listEntry);
        }

        [DllImport(Library, EntryPoint = "udev_list_entry_get_name")]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
        static extern string native_udev_list_entry_get_name(IntPtr listEntry);

        public override string udev_list_entry_get_name(IntPtr listEntry)
        {
            return native_udev_list_entry_get_name(listEntry);
        }

        [DllImport(Library, EntryPoint = "udev_device_new_from_syspath")]
        static extern IntPtr native_udev_device_new_from_syspath(IntPtr udev, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string syspath);

        public override IntPtr udev_device_new_from_syspath(IntPtr udev, string syspath)
        {
            return native_udev_device_new_from_syspath(udev, syspath);
        }

        [DllImport(Library, EntryPoint = "udev_device_new_from_subsystem_sysname")]
        static extern IntPtr native_udev_device_new_from_subsystem_sysname(IntPtr udev, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string subsystem, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string sysname);

        public override IntPtr udev_device_new_from_subsystem_sysname(IntPtr udev, string subsystem, string sysname)
        {
            return native_udev_device_new_from_subsystem_sysname(udev, subsystem, sysname);
        }

        [DllImport(Library, EntryPoint = "udev_device_ref")]
        static extern IntPtr native_udev_device_ref(IntPtr device);

        public override IntPtr udev_device_ref(IntPtr device)
        {
            return native_udev_device_ref(device);
        }

        [DllImport(Library, EntryPoint = "udev_device_unref")]
        static extern void native_udev_device_unref(IntPtr device);

        public override void udev_device_unref(IntPtr device)
        {
            native_udev_device_unref(device);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_devnode")]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
        static extern string native_udev_device_get_devnode(IntPtr device);

        public override string udev_device_get_devnode(IntPtr device)
        {
            return native_udev_device_get_devnode(device);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_syspath")]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
        static extern string native_udev_device_get_syspath(IntPtr device);

        public override string udev_device_get_syspath(IntPtr device)
        {
            return native_udev_device_get_syspath(device);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_parent")]
        static extern IntPtr native_udev_device_get_parent(IntPtr device);

        public override IntPtr udev_device_get_parent(IntPtr device)
        {
            return native_udev_device_get_parent(device);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_parent_with_subsystem_devtype")]
        static extern IntPtr native_udev_device_get_parent_with_subsystem_devtype(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string subsystem, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string devtype);

        public override IntPtr udev_device_get_parent_with_subsystem_devtype(IntPtr device, string subsystem, string devtype)
        {
            return native_udev_device_get_parent_with_subsystem_devtype(device, subsystem, devtype);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_sysattr_value")]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
        static extern string native_udev_device_get_sysattr_value(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string sysattr);

        public override string udev_device_get_sysattr_value(IntPtr device, string sysattr)
        {
            return native_udev_device_get_sysattr_value(device, sysattr);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_is_initialized")]
        static extern int native_udev_device_get_is_initialized(IntPtr device);

        public override int udev_device_get_is_initialized(IntPtr device)
        {
            return native_udev_device_get_is_initialized(device);
        }
    }

    /// <summary>
    /// libudev 0, for older systems; tried when libudev 1 cannot be loaded.
    /// </summary>
    sealed class LibudevFallback : NativeLibraryInstance
    {
        const string Library = "libudev.so.0";

        public override string LibraryName
        {
            get { return Library; }
        }

        [DllImport(Library, EntryPoint = "udev_new")]
        static extern IntPtr native_udev_new();

        public override IntPtr udev_new()
        {
            return native_udev_new();
        }

        [DllImport(Library, EntryPoint = "udev_ref")]
        static extern IntPtr native_udev_ref(IntPtr udev);

        public override IntPtr udev_ref(IntPtr udev)
        {
            return native_udev_ref(udev);
        }

        [DllImport(Library, EntryPoint = "udev_unref")]
        static extern void native_udev_unref(IntPtr udev);

        public override void udev_unref(IntPtr udev)
        {
            native_udev_unref(udev);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_new_from_netlink")]
        static extern IntPtr native_udev_monitor_new_from_netlink(IntPtr udev, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string name);

        public override IntPtr udev_monitor_new_from_netlink(IntPtr udev, string name)
        {
            return native_udev_monitor_new_from_netlink(udev, name);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_unref")]
        static extern void native_udev_monitor_unref(IntPtr monitor);

        public override void udev_monitor_unref(IntPtr monitor)
        {
            native_udev_monitor_unref(monitor);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_filter_add_match_subsystem_devtype")]
        static extern int native_udev_monitor_filter_add_match_subsystem_devtype(IntPtr monitor, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string subsystem, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string devtype);

        public override int udev_monitor_filter_add_match_subsystem_devtype(IntPtr monitor, string subsystem, string devtype)
        {
            return native_udev_monitor_filter_add_match_subsystem_devtype(monitor, subsystem, devtype);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_enable_receiving")]
        static extern int native_udev_monitor_enable_receiving(IntPtr monitor);

        public override int udev_monitor_enable_receiving(IntPtr monitor)
        {
            return native_udev_monitor_enable_receiving(monitor);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_get_fd")]
        static extern int native_udev_monitor_get_fd(IntPtr monitor);

        public override int udev_monitor_get_fd(IntPtr monitor)
        {
            return native_udev_monitor_get_fd(monitor);
        }

        [DllImport(Library, EntryPoint = "udev_monitor_receive_device")]
        static extern IntPtr native_udev_monitor_receive_device(IntPtr monitor);

        public override IntPtr udev_monitor_receive_device(IntPtr monitor)
        {
            return native_udev_monitor_receive_device(monitor);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_new")]
        static extern IntPtr native_udev_enumerate_new(IntPtr udev);

        public override IntPtr udev_enumerate_new(IntPtr udev)
        {
            return native_udev_enumerate_new(udev);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_ref")]
        static extern IntPtr native_udev_enumerate_ref(IntPtr enumerate);

        public override IntPtr udev_enumerate_ref(IntPtr enumerate)
        {
            return native_udev_enumerate_ref(enumerate);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_unref")]
        static extern void native_udev_enumerate_unref(IntPtr enumerate);

        public override void udev_enumerate_unref(IntPtr enumerate)
        {
            native_udev_enumerate_unref(enumerate);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_add_match_parent")]
        static extern int native_udev_enumerate_add_match_parent(IntPtr enumerate, IntPtr parent);

        public override int udev_enumerate_add_match_parent(IntPtr enumerate, IntPtr parent)
        {
            return native_udev_enumerate_add_match_parent(enumerate, parent);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_add_match_subsystem")]
        static extern int native_udev_enumerate_add_match_subsystem(IntPtr enumerate, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string subsystem);

        public override int udev_enumerate_add_match_subsystem(IntPtr enumerate, string subsystem)
        {
            return native_udev_enumerate_add_match_subsystem(enumerate, subsystem);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_scan_devices")]
        static extern int native_udev_enumerate_scan_devices(IntPtr enumerate);

        public override int udev_enumerate_scan_devices(IntPtr enumerate)
        {
            return native_udev_enumerate_scan_devices(enumerate);
        }

        [DllImport(Library, EntryPoint = "udev_enumerate_get_list_entry")]
        static extern IntPtr native_udev_enumerate_get_list_entry(IntPtr enumerate);

        public override IntPtr udev_enumerate_get_list_entry(IntPtr enumerate)
        {
            return native_udev_enumerate_get_list_entry(enumerate);
        }

        [DllImport(Library, EntryPoint = "udev_list_entry_get_next")]
        static extern IntPtr native_udev_list_entry_get_next(IntPtr listEntry);

        public override IntPtr udev_list_entry_get_next(IntPtr listEntry)
        {
            return native_udev_list_entry_get_next(listEntry);
        }

        [DllImport(Library, EntryPoint = "udev_list_entry_get_name")]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
        static extern string native_udev_list_entry_get_name(IntPtr listEntry);

        public override string udev_list_entry_get_name(IntPtr listEntry)
        {
            return native_udev_list_entry_get_name(listEntry);
        }

        [DllImport(Library, EntryPoint = "udev_device_new_from_syspath")]
        static extern IntPtr native_udev_device_new_from_syspath(IntPtr udev, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string syspath);

        public override IntPtr udev_device_new_from_syspath(IntPtr udev, string syspath)
        {
            return native_udev_device_new_from_syspath(udev, syspath);
        }

        [DllImport(Library, EntryPoint = "udev_device_new_from_subsystem_sysname")]
        static extern IntPtr native_udev_device_new_from_subsystem_sysname(IntPtr udev, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string subsystem, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string sysname);

        public override IntPtr udev_device_new_from_subsystem_sysname(IntPtr udev, string subsystem, string sysname)
        {
            return native_udev_device_new_from_subsystem_sysname(udev, subsystem, sysname);
        }

        [DllImport(Library, EntryPoint = "udev_device_ref")]
        static extern IntPtr native_udev_device_ref(IntPtr device);

        public override IntPtr udev_device_ref(IntPtr device)
        {
            return native_udev_device_ref(device);
        }

        [DllImport(Library, EntryPoint = "udev_device_unref")]
        static extern void native_udev_device_unref(IntPtr device);

        public override void udev_device_unref(IntPtr device)
        {
            native_udev_device_unref(device);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_devnode")]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
        static extern string native_udev_device_get_devnode(IntPtr device);

        public override string udev_device_get_devnode(IntPtr device)
        {
            return native_udev_device_get_devnode(device);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_syspath")]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
        static extern string native_udev_device_get_syspath(IntPtr device);

        public override string udev_device_get_syspath(IntPtr device)
        {
            return native_udev_device_get_syspath(device);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_parent")]
        static extern IntPtr native_udev_device_get_parent(IntPtr device);

        public override IntPtr udev_device_get_parent(IntPtr device)
        {
            return native_udev_device_get_parent(device);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_parent_with_subsystem_devtype")]
        static extern IntPtr native_udev_device_get_parent_with_subsystem_devtype(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string subsystem, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string devtype);

        public override IntPtr udev_device_get_parent_with_subsystem_devtype(IntPtr device, string subsystem, string devtype)
        {
            return native_udev_device_get_parent_with_subsystem_devtype(device, subsystem, devtype);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_sysattr_value")]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
        static extern string native_udev_device_get_sysattr_value(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string sysattr);

        public override string udev_device_get_sysattr_value(IntPtr device, string sysattr)
        {
            return native_udev_device_get_sysattr_value(device, sysattr);
        }

        [DllImport(Library, EntryPoint = "udev_device_get_is_initialized")]
        static extern int native_udev_device_get_is_initialized(IntPtr device);

        public override int udev_device_get_is_initialized(IntPtr device)
        {
            return native_udev_device_get_is_initialized(device);
        }
    }
}

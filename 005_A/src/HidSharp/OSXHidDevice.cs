/*
 * Describes a macOS HID device whose identity, strings, descriptor and report sizes are read once
 * from the I/O Registry when it is created, then served from fields. TryCreate looks up the
 * registry entry for a path and reads its properties. It then walks the device's HID elements to
 * learn which report kinds exist and whether any element carries a report ID, and adjusts the
 * stored sizes to match. OpenDeviceDirectly passes the stored path to a new stream, and
 * ReportsUseID exposes the report-ID finding internally.
 */
using System;

namespace HidSharp
{
	sealed class OSXHidDevice : HidDevice
	{
		NativeMethods.io_string_t m_Path;
		int m_VendorID;
		int m_ProductID;
		int m_Version;
		int m_MaxInputReportLength;
		int m_MaxOutputReportLength;
		int m_MaxFeatureReportLength;
		string m_ManufacturerName;
		string m_ProductName;
		string m_SerialNumber;
		byte[] m_ReportDescriptor;
		/// <summary>
		/// Set when at least one element of the device has a nonzero report ID.
		/// </summary>
		bool m_ReportsUseID;

		private OSXHidDevice() { }

		/// <summary>
		/// Returns null instead of throwing for any path it cannot describe: a missing registry
		/// entry, missing identity, no report sizes, or an IOHIDDevice or element list that cannot
		/// be created.
		/// </summary>
		internal static OSXHidDevice TryCreate(NativeMethods.io_string_t path)
		{
			var device = new OSXHidDevice { m_Path = path };

			var handle = NativeMethods.IORegistryEntryFromPath(0, ref path).ToIOObject();
			if (!handle.IsSet) { return null; }

			using (handle)
			{
				var vid = NativeMethods.IORegistryEntryGetCFProperty_Int(handle, NativeMethods.kIOHIDVendorIDKey);
				var pid = NativeMethods.IORegistryEntryGetCFProperty_Int(handle, NativeMethods.kIOHIDProductIDKey);
				var version = NativeMethods.IORegistryEntryGetCFProperty_Int(handle, NativeMethods.kIOHIDVersionNumberKey);

				// Vendor ID, product ID and version are required. The report-size and string
				// properties fall back to 0 or null.
				if (vid == null || pid == null || version == null) { return null; }

				device.m_VendorID = vid.Value;
				device.m_ProductID = pid.Value;
				device.m_Version = version.Value;
				device.m_MaxInputReportLength = NativeMethods.IORegistryEntryGetCFProperty_Int(handle, NativeMethods.kIOHIDMaxInputReportSizeKey) ?? 0;
				device.m_MaxOutputReportLength = NativeMethods.IORegistryEntryGetCFProperty_Int(handle, NativeMethods.kIOHIDMaxOutputReportSizeKey) ?? 0;
				device.m_MaxFeatureReportLength = NativeMethods.IORegistryEntryGetCFProperty_Int(handle, NativeMethods.kIOHIDMaxFeatureReportSizeKey) ?? 0;
				device.m_ManufacturerName = NativeMethods.IORegistryEntryGetCFProperty_String(handle, NativeMethods.kIOHIDManufacturerKey);
				device.m_ProductName = NativeMethods.IORegistryEntryGetCFProperty_String(handle, NativeMethods.kIOHIDProductKey);
				device.m_SerialNumber = NativeMethods.IORegistryEntryGetCFProperty_String(handle, NativeMethods.kIOHIDSerialNumberKey);
				device.m_ReportDescriptor = NativeMethods.IORegistryEntryGetCFProperty_Data(handle, NativeMethods.kIOHIDReportDescriptorKey);

				// A device whose registry lists no input, output or feature size has nothing to
				// exchange, so it is rejected before the element scan.
				if (device.m_MaxInputReportLength == 0 && device.m_MaxOutputReportLength == 0 && device.m_MaxFeatureReportLength == 0) { return null; }

				device.m_ReportsUseID = false;
				bool hasInput = false, hasOutput = false, hasFeature = false;

				using (var hidDevice = NativeMethods.IOHIDDeviceCreate(IntPtr.Zero, handle).ToCFType())
				{
					if (!hidDevice.IsSet) { return null; }

					using (var elements = NativeMethods.IOHIDDeviceCopyMatchingElements(hidDevice, IntPtr.Zero, NativeMethods.IOOptionBits.None).ToCFType())
					{
						if (!elements.IsSet) { return null; }

						int count = (int)NativeMethods.CFArrayGetCount(elements);
						for (int i = 0; i < count; i++)
						{
							IntPtr element = NativeMethods.CFArrayGetValueAtIndex(elements, (IntPtr)i);
							if (element == IntPtr.Zero) { continue; }

							switch (NativeMethods.IOHIDElementGetType(element))
							{
								case NativeMethods.IOHIDElementType.InputMisc:
								case NativeMethods.IOHIDElementType.InputButton:
								case NativeMethods.IOHIDElementType.InputAxis:
								case NativeMethods.IOHIDElementType.InputScanCodes:
									hasInput = true;
									break;

								case NativeMethods.IOHIDElementType.Output:
									hasOutput = true;
									break;

								case NativeMethods.IOHIDElementType.Feature:
									hasFeature = true;
									break;
							}

							// A single element with a nonzero report ID marks the whole device as
							// using IDs.
							if (NativeMethods.IOHIDElementGetReportID(element) != 0)
							{
								device.m_ReportsUseID = true;
							}
						}
					}
				}

				// Without report IDs, each nonzero size grows by one byte. For example, a registry
				// input size of 8 becomes 9, while a size of 0 stays 0.
				if (!device.m_ReportsUseID)
				{
					if (device.m_MaxInputReportLength != 0) { device.m_MaxInputReportLength += 1; }
					if (device.m_MaxOutputReportLength != 0) { device.m_MaxOutputReportLength += 1; }
					if (device.m_MaxFeatureReportLength != 0) { device.m_MaxFeatureReportLength += 1; }
				}

				// This runs after the increment, so a report kind that has a registry size but no
				// matching element ends up at 0.
				if (!hasInput) { device.m_MaxInputReportLength = 0; }
				if (!hasOutput) { device.m_MaxOutputReportLength = 0; }
				if (!hasFeature) { device.m_MaxFeatureReportLength = 0; }
			}

			return device;
		}

		protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
		{
			// If Init throws, the half-initialised stream is closed before the exception is
			// rethrown.
			var stream = new OSXHidDeviceStream(this);
			try
			{
				stream.Init(m_Path);
				return stream;
			}
			catch { stream.Close(); throw; }
		}

		public override int GetMaxInputReportLength()
		{
			return m_MaxInputReportLength;
		}

		public override int GetMaxOutputReportLength()
		{
			return m_MaxOutputReportLength;
		}

		public override int GetMaxFeatureReportLength()
		{
			return m_MaxFeatureReportLength;
		}

		/// <summary>
		/// The mode is ignored because the strings were read at creation. A property that was
		/// absent then surfaces here as an IOException.
		/// </summary>
		public override string GetManufacturer(DeviceMode mode)
		{
			if (m_ManufacturerName == null)
			{
				throw DeviceException.CreateIOException(this, "Manufacturer name is not available.");
			}

			return m_ManufacturerName;
		}

		public override string GetProductName(DeviceMode mode)
		{
			if (m_ProductName == null)
			{
				throw DeviceException.CreateIOException(this, "Product name is not available.");
			}

			return m_ProductName;
		}

		public override string GetSerialNumber(DeviceMode mode)
		{
			if (m_SerialNumber == null)
			{
				throw DeviceException.CreateIOException(this, "Serial number is not available.");
			}

			return m_SerialNumber;
		}

		/// <summary>
		/// There is no file-system name on this platform, so this always throws.
		/// </summary>
		public override string GetFileSystemName()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns a copy, so callers cannot alter the cached descriptor.
		/// </summary>
		public override byte[] GetRawReportDescriptor()
		{
			byte[] descriptor = m_ReportDescriptor;
			if (descriptor == null)
			{
				throw new NotSupportedException("Couldn't retrieve device's report descriptor.");
			}

			return (byte[])descriptor.Clone();
		}

		/// <summary>
		/// Reports the MacOS detail on top of whatever the base class reports.
		/// </summary>
		public override bool HasImplementationDetail(Guid detail)
		{
			if (base.HasImplementationDetail(detail)) { return true; }

			return detail == ImplementationDetail.MacOS;
		}

		public override string DevicePath
		{
			get { return m_Path.ToString(); }
		}

		public override int VendorID
		{
			get { return m_VendorID; }
		}

		public override int ProductID
		{
			get { return m_ProductID; }
		}

		/// <summary>
		/// Returns the registry's version number unchanged.
		/// </summary>
		public override int ReleaseNumberBcd
		{
			get { return m_Version; }
		}

		internal bool ReportsUseID { get { return m_ReportsUseID; } }
	}
}

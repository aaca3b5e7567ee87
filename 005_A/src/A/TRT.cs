/*
 * Describes a device reached through a filesystem path. A factory looks up the device's service
 * through UVT and reads vendor, product, serial and two numbers from a parent entry. TP() lists
 * files in a directory whose names start with either of two prefixes, and TP(IntPtr, string) maps
 * a path under that directory to a service. Handles from UVT are released in finally blocks,
 * service before iterator. The vendor, product and serial getters throw when the lookup left them
 * null.
 */
using System;
using System.Linq;

namespace A
{
	internal sealed class TRT : WZT
	{
		protected override EZT PY(PVT s)
		{
			return new SIT(this);
		}

		internal static object[] TP()
		{
			try
			{
				string[] files = System.IO.Directory.GetFiles(PUT.YY(3854));
				return files.Where(s => s.StartsWith(PUT.YY(3865)) || s.StartsWith(PUT.YY(3888))).Cast<object>().ToArray();
			}
			catch
			{
				// Any failure to list the directory gives an array of CUT-given length in which
				// every element is null.
				return new object[CUT.YY(1032)];
			}
		}

		internal static IntPtr TP(IntPtr deviceSet, string path)
		{
			// A path outside the directory returns IntPtr.Zero, which the factory treats as no
			// service found.
			if (path.StartsWith(PUT.YY(3854)))
			{
				// The remainder of the path after the directory prefix is passed to UVT as a name.
				string device = path.Substring(PUT.YY(3854).Length);
				var service = UVT.get_TP().UY(deviceSet, PUT.YY(1103), device);
				return service;
			}
			else
			{
				return IntPtr.Zero;
			}
		}

		internal static TRT TP(string path)
		{
			string vid = null;
			string pid = null;
			string serialNumber = null;
			// These defaults stay when no service or parent is found, or when the pair does not
			// parse.
			int firstValue = CUT.YY(1036), secondValue = CUT.YY(1040);
			IntPtr iterator = UVT.get_TP().PY();
			if (IntPtr.Zero != iterator)
			{
				try
				{
					var service = TP(iterator, path);
					if (service != IntPtr.Zero)
					{
						try
						{
							// The parent is read only when UVT's CP on the service exceeds a CUT
							// threshold.
							if (UVT.get_TP().CP(service) > CUT.YY(1044))
							{
								var parent = UVT.get_TP().YP(service, PUT.YY(922), PUT.YY(929));
								if (IntPtr.Zero != parent)
								{
									vid = UVT.get_TP().PP(parent, PUT.YY(950));
									pid = UVT.get_TP().PP(parent, PUT.YY(975));
									serialNumber = UVT.get_TP().PP(parent, PUT.YY(990));
									var firstText = UVT.get_TP().PP(parent, PUT.YY(1003));
									var secondText = UVT.get_TP().PP(parent, PUT.YY(1020));
									int parsedFirst, parsedSecond;
									// Both numbers must parse before either is assigned, so a
									// half-parsed pair keeps both defaults.
									if (PST.YY(firstText, out parsedFirst))
									{
										if (PST.YY(secondText, out parsedSecond))
										{
											firstValue = parsedFirst;
											secondValue = parsedSecond;
										}
									}
								}
							}
						}
						finally
						{
							// Releases the service even if a read or a parse throws; the outer
							// finally releases the iterator afterwards.
							UVT.get_TP().AY(service);
						}
					}
				}
				finally
				{
					UVT.get_TP().TY(iterator);
				}
			}

			// The device is built even when every lookup failed; the three strings then stay null
			// and their getters throw.
			var device = new TRT();
			device.fileSystemName = path;
			device.vendorId = vid;
			device.productId = pid;
			device.serial = serialNumber;
			device.firstNumber = firstValue;
			device.secondNumber = secondValue;
			return device;
		}

		public override string TY()
		{
			return fileSystemName;
		}

		public override bool SY(Guid ds)
		{
			return base.SY(ds) || ds == OVT.get_CY();
		}

		public override string WY(VIT s)
		{
			if (vendorId == null) throw BVT.YY(this, PUT.YY(1110));
			return vendorId;
		}
		public override string ZY(VIT s)
		{
			if (productId == null) throw BVT.YY(this, PUT.YY(1153));
			return productId;
		}
		public override string RY(VIT s)
		{
			if (serial == null) throw BVT.YY(this, PUT.YY(1186));
			return serial;
		}


		string fileSystemName;
		public override string KY
		{
			get
			{
				return fileSystemName;
			}
		}

		string vendorId;
		string productId;
		string serial;
		int firstNumber;
		int secondNumber;
		public override int IY
		{
			get
			{
				return firstNumber;
			}
		}
		public override int JY
		{
			get
			{
				return secondNumber;
			}
		}
	}
}

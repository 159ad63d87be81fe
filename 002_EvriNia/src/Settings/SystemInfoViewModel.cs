/*
 * Builds an HTML fragment with diagnostics about the app configuration, logged user, OS, CPU,
 * graphics, .NET, proxy, video codecs and MPEG-2 DirectShow filters. GetSystemInfo appends each
 * section to one StringBuilder, using <b> headings and <br> line ends. Each section catches its
 * own exceptions and writes an error line in its place, so one failing probe does not stop the
 * sections after it. WMI reads go through ManagementObjectDisposer and GetManagementProperty.
 * Services come from Caliburn's IoC container in the constructor, so the container must be
 * configured before this class is created.
 */
using System;
using System.Linq;
using System.Text;
using System.Management;
using alroVel.Device;
using log4net;
using Microsoft.Win32;
using System.Windows.Media;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using DirectShowLib;
using alroVel.User;
using alroVel.User.Subscription;
using alroVel;
using alroVel.ComponentModel;
using alroVel.Trial;
using System.IO;
using EvriNia.Properties;
using EvriNia.Controls;
using EvriNia.Helper;

namespace EvriNia.Settings
{
	public class SystemInfoViewModel
	{
		private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

		private string _systemInfo;
		private readonly dravivioUser _user;
		private readonly dravivioTrialInfo _trial;
		private readonly DialogService _dialogService;

		/// <summary>
		/// LoggedUser is read once here; a null user is handled later by UserInfo.
		/// </summary>
		public SystemInfoViewModel()
		{
			_user = Caliburn.Micro.IoC.Get<dravivioUsersManager>().LoggedUser;
			_trial = Caliburn.Micro.IoC.Get<dravivioTrialInfo>();
			_dialogService = Caliburn.Micro.IoC.Get<DialogService>();
		}

		public string SystemInfo
		{
			get
			{
				// Built once with secret set to false, so the cached text never holds the extra
				// configuration lines. Callers that need those call GetSystemInfo(true) directly.
				if (_systemInfo == null)
					_systemInfo = GetSystemInfo(false);
				return _systemInfo;
			}
		}

		public void OpenSystemProxySettings()
		{
			try
			{
				// Opens the Internet Options control panel applet at the tab with index 4.
				StartProcessHelper.StartAbsolute("control", "inetcpl.cpl,,4");
			}
			catch (VTException e)
			{
				// Only VTException is handled here: its message is logged and shown in an OK
				// dialog. Other exception types reach the caller.
				dravivioLogger.GetLogger(this).Info(e.Message, e);
				_dialogService.ShowOkDialog(e.Message);
			}
		}

		public string GetSystemInfo(bool secret)
		{
			// 2048 is only the initial capacity; the builder grows as the sections are added.
			var sb = new StringBuilder(2048);
			AppendBold(sb, "App Configuration");
			AppendBr(sb);
			ConfigInfo(sb, secret);

			AppendBr(sb);
			AppendBold(sb, "User Info");
			AppendBr(sb);
			UserInfo(sb);

			AppendBr(sb);
			AppendBold(sb, "OS info");
			AppendBr(sb);

			OsInfo(sb);
			CpuInfo(sb);
			VgaInfo(sb);
			DotNetInfo(sb);
			NetworkInfo(sb);

			AppendBr(sb);
			AppendBold(sb, "Video Codecs");
			AppendBr(sb);

			VideoCodecs(sb);
			AppendBr(sb);

			AppendBold(sb, "MPEG Filters");
			AppendBr(sb);
			DxFilters(sb);
			return sb.ToString();
		}

		private void ConfigInfo(StringBuilder sb, bool secret)
		{
			sb.Append("Version: ").Append(AssemblyInfoHelper.GetInformationalVersion());
			AppendBr(sb);
			sb.Append("Data dir: ");
			// Concatenating with an empty string turns DataDir into text, and a null value into an
			// empty link.
			AppendAHref(sb, "" + dravivioApplicationBackendConfig.DataDir);
			AppendBr(sb);
			sb.Append("Log dir: ");
			AppendAHref(sb, dravivioLogger.LogDir);
			AppendBr(sb);
			// Every line below this check is written only for the secret report.
			if (!secret)
				return;
			sb.Append("Log config: ").Append(dravivioLogger.ConfigFileName);
			AppendBr(sb);
			sb.Append("VT config: ").Append(Properties.EvriNiaIni.ConfPath);
			AppendBr(sb);
			sb.Append("GA Id: ").Append(Properties.EvriNiaIni.GAId);
			AppendBr(sb);
			sb.Append("API URL: ").Append(dravivioApplicationBackendConfig.ApiUrl);
			AppendBr(sb);
			sb.Append("Updater URL: ").Append(Properties.EvriNiaIni.UpdaterUrl);
			AppendBr(sb);
		}

		private void UserInfo(StringBuilder sb)
		{
			try
			{
				// The trial line does not depend on a logged user, so it is written before the
				// user check.
				if (_trial != null)
				{
					sb.AppendFormat("Trial days: {0:0.#}, device id: {1}", _trial.RemainingDays, dravivioHwFingerPrint.FingerPrint());
					AppendBr(sb);
				}
				// Without a user the section ends here, after the optional trial line.
				if (_user == null)
				{
					sb.Append("No user logged in.");
					AppendBr(sb);
					return;
				}

				dravivioUserSubscription subscription = _user.Subscription;
				// Flags are appended in a fixed order. For example, a valid subscription that is
				// also expired and offline reads "valid, expired, offline".
				string status = subscription.IsValid ? "valid" : "invalid";
				if (subscription.IsExpired)
					status += ", expired";
				if (subscription.IsOffline)
					status += ", offline";
				if (!subscription.DeviceAllowed)
					status += ", device not allowed";
				// Format 0.# prints days with at most one decimal: 12.35 prints as 12.4 and 3.0 as
				// 3.
				sb.AppendFormat("Logged user: {0}, subscription: {1}, type: {2}, days: {3:0.#}, last verified: {4}, status: {5}",
					_user.UserName, subscription.LicenceNumber, subscription.Type.ToString().ToUpper(),
					subscription.SubscriptionDaysToEnd, subscription.LastVerify, status);
				AppendBr(sb);

				dravivioDeviceMainManager manager = _user.DeviceManager;
				if (manager == null)
				{
					sb.Append("User has no DeviceManager.");
					AppendBr(sb);
					return;
				}

				// A trainer is optional: without one the trainer type prints as "none".
				sb.AppendFormat("Bike: {0}, trainer type: {1}", _user.Bikes.SelectedBike.Name, manager.Trainer == null ? "none" : manager.Trainer.TrainerType.ToString());
				AppendBr(sb);

				// One line per device known to the device manager.
				foreach (dravivioDevice device in manager.Devices)
				{
					sb.AppendFormat("Device name: {0}, type: {1}, id: {2}", device.Name, device.MainType, device.DeviceInfo.DeviceID);
					AppendBr(sb);
				}
			}
			catch (Exception ex)
			{
				// Lines written before the failure stay in the report, and the error line follows
				// them.
				AppendException(sb, "UserInfo", ex);
			}
		}

		private void OsInfo(StringBuilder sb)
		{
			string QueryString = "Win32_OperatingSystem";
			try
			{
				ManagementBaseObject os;
				using (var mngDisposer = new ManagementObjectDisposer())
					os = mngDisposer.Search("SELECT * FROM " + QueryString).FirstOrDefault();
				if (os == null)
					return;

				sb.AppendFormat("OS: {0} {1}, arch: {2}",
					GetManagementProperty(os, "Caption"),
					GetManagementProperty(os, "Version"),
					GetManagementProperty(os, "OSArchitecture"));
				AppendBr(sb);

				string locCurr = CultureInfo.CurrentCulture.Name;
				string locSys = "unknown";
				string locSysOS = "" + GetManagementProperty(os, "Locale");
				try
				{
					// WMI reports Locale as a hex LCID string. For example, "0409" parses to 1033,
					// which gives en-US. If parsing fails the name stays "unknown" and only the
					// log records the error.
					locSys = new CultureInfo(int.Parse(locSysOS, NumberStyles.HexNumber)).Name;
				}
				catch (Exception e)
				{
					log.Error("System locale name", e);
				}

				sb.AppendFormat("Locale: system: {0} - {1}, user: {2}", GetManagementProperty(os, "Locale"), locSys, locCurr);
				AppendBr(sb);

				var process = Process.GetCurrentProcess();
				// Counter instances are looked up by process name. A null result prints "no
				// access" instead of failing the line.
				long? memDotNet = GetPerformanceCounterValue(".NET CLR Memory", "# Bytes in all Heaps", process.ProcessName);
				long? memDotNetLOH = GetPerformanceCounterValue(".NET CLR Memory", "Large Object Heap size", process.ProcessName);
				// The WMI memory sizes are in kilobytes, hence the multiplier of 1024. The
				// process's private bytes are already in bytes.
				sb.AppendFormat("Memory physical: {0} virtual: {1}, used: {2}, used by heap: {3} (LOH {4})",
					BytesToHuman(GetManagementProperty(os, "TotalVisibleMemorySize"), 1024),
					BytesToHuman(GetManagementProperty(os, "TotalVirtualMemorySize"), 1024),
					BytesToHuman(process.PrivateMemorySize64),
					memDotNet.HasValue ? BytesToHuman(memDotNet.Value) : "no access",
					memDotNetLOH.HasValue ? BytesToHuman(memDotNetLOH.Value) : "no access");
				AppendBr(sb);
			}
			catch (Exception ex)
			{
				AppendException(sb, "OsInfo", ex);
			}
		}

		private void CpuInfo(StringBuilder sb)
		{
			string QueryString = "Win32_Processor";
			try
			{
				using (var mngDisposer = new ManagementObjectDisposer())
				{
					// Writes one line for each processor instance that WMI returns.
					foreach (ManagementBaseObject mo in mngDisposer.Search("SELECT * FROM " + QueryString))
					{
						sb.AppendFormat("CPU {0}: {1}, {2}, arch: {3}",
							GetManagementProperty(mo, "DeviceID"),
							GetManagementProperty(mo, "Caption"),
							GetManagementProperty(mo, "Name"),
							GetManagementProperty(mo, "DataWidth"));
						AppendBr(sb);
					}
				}
			}
			catch (Exception ex)
			{
				// The WMI class name doubles as the label for the error line.
				AppendException(sb, QueryString, ex);
			}
		}

		private void VgaInfo(StringBuilder sb)
		{
			string QueryString = "Win32_VideoController";
			try
			{
				using (var mngDisposer = new ManagementObjectDisposer())
				{
					foreach (ManagementBaseObject mo in mngDisposer.Search("SELECT * FROM " + QueryString))
					{
						// This is a return, not a continue: the first controller without
						// CurrentBitsPerPixel ends the section, and controllers after it are not
						// listed.
						if (GetManagementProperty(mo, "CurrentBitsPerPixel") == null)
							return;
						sb.AppendFormat("VGA {0}: {1}, memory: {2}, video mode: {3}",
							GetManagementProperty(mo, "DeviceID"),
							GetManagementProperty(mo, "Description"),
							BytesToHuman(GetManagementProperty(mo, "AdapterRAM")),
							GetManagementProperty(mo, "VideoModeDescription"));
						AppendBr(sb);
					}
				}
			}
			catch (Exception ex)
			{
				AppendException(sb, QueryString, ex);
			}
		}

		private void DotNetInfo(StringBuilder sb)
		{
			try
			{
				string clr = Environment.Version.ToString();
				string dotnetVer = null, dotnetRel = null;
				// Reads the 32-bit registry view of the .NET Framework 4 Full key. If the key is
				// absent, version and release print as empty.
				using (var regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
					.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
				{
					if (regKey != null)
					{
						dotnetVer = "" + regKey.GetValue("Version");
						dotnetRel = "" + regKey.GetValue("Release");
					}
				}
				sb.AppendFormat(".NET CLR: {0}, version: {1} ({2})", clr, dotnetVer, dotnetRel);
				AppendBr(sb);

				// RenderCapability.Tier keeps the rendering tier in its high word, so the value is
				// shifted right by 16. For example, 0x20000 gives 2.
				sb.AppendFormat("WPF Tier: {0}", RenderCapability.Tier >> 16);
				AppendBr(sb);
			}
			catch (Exception ex)
			{
				AppendException(sb, "DotNetInfo", ex);
			}
		}

		private void NetworkInfo(StringBuilder sb)
		{
			try
			{
				var proxyServer = WebRequest.DefaultWebProxy;
				Uri reqUri = dravivioApplicationBackendConfig.ApiUrl;
				Uri proxy = proxyServer.GetProxy(reqUri);
				// GetProxy returns the request URI itself when no proxy applies, and that case is
				// reported as "none".
				sb.AppendFormat("Proxy to API: {0}", proxy == reqUri ? "none" : proxy.ToString());
				AppendBr(sb);
			}
			catch (Exception ex)
			{
				AppendException(sb, "NetworkInfo", ex);
			}
		}

		private void VideoCodecs(StringBuilder sb)
		{
			string QueryString = "Win32_CodecFile";
			try
			{
				using (var mngDisposer = new ManagementObjectDisposer())
				{
					foreach (ManagementBaseObject mo in mngDisposer.Search("SELECT * FROM " + QueryString))
					{
						// Keeps only entries whose Group is the string "Video". A missing or
						// non-string value is skipped.
						if ("Video" != GetManagementProperty(mo, "Group") as string)
							continue;
						sb.AppendFormat("{0}: {1}, status: {2}", GetManagementProperty(mo, "FileName"), GetManagementProperty(mo, "Version"), GetManagementProperty(mo, "Status"));
						AppendBr(sb);
					}
				}
			}
			catch (Exception ex)
			{
				AppendException(sb, QueryString, ex);
			}
		}

		private void DxFilters(StringBuilder sb)
		{
			try
			{
				IFilterMapper2 mapper = (IFilterMapper2)new FilterMapper2();
				// Filters must accept video major type with the MPEG-2 video subtype.
				Guid[] types = { MediaType.Video, MediaSubType.Mpeg2Video };

				IEnumMoniker enumMoniker;
				// Asks for exact matches with merit above DoNotUse, an input pin of the given type
				// and an output pin. A failing HRESULT throws and is reported as a DxFilters
				// error.
				DsError.ThrowExceptionForHR(mapper.EnumMatchingFilters(
					out enumMoniker, 0, true, Merit.DoNotUse + 1, true,
					1, types, null, null, false, true, 0, null, null, null));

				IMoniker[] monikers = new IMoniker[1];
				// Fetches one moniker per call; Next returns 0 while filters remain.
				while (enumMoniker.Next(monikers.Length, monikers, IntPtr.Zero) == 0)
				{
					Guid grCLSID = typeof(IPropertyBag).GUID;
					object bagObj;
					monikers[0].BindToStorage(null, null, ref grCLSID, out bagObj);
					// The moniker is released as soon as its property bag is bound, because only
					// the bag is read afterwards.
					Marshal.ReleaseComObject(monikers[0]);

					IPropertyBag bag = (IPropertyBag)bagObj;
					object o;

					bag.Read("FriendlyName", out o, null);
					object data;
					bag.Read("FilterData", out data, null);
					object classId;
					bag.Read("CLSID", out classId, null);
					// The merit is read as a little-endian uint at byte offset 4 of the FilterData
					// blob.
					uint merit = UIntFromBytes((byte[])data, 4);

					// The filter's DLL is found through its CLSID registration. Without one, the
					// name and version print as "-".
					string filePath = GetFileByClsid(classId as string);
					string fileName = "-", fileVer = "-";
					if (filePath != null)
					{
						fileName = System.IO.Path.GetFileName(filePath);
						fileVer = FileVersionInfo.GetVersionInfo(filePath).ProductVersion;
					}

					// Merit is printed in hexadecimal.
					sb.AppendFormat("{0}, {1}, version: {2}, merit: {3:X}", o, fileName, fileVer, merit);
					AppendBr(sb);

					Marshal.ReleaseComObject(bag);
				}
				Marshal.ReleaseComObject(enumMoniker);
				Marshal.ReleaseComObject(mapper);
			}
			catch (Exception ex)
			{
				AppendException(sb, "DxFilters", ex);
			}
		}

		private static uint UIntFromBytes(byte[] b, int iOffset)
		{
			// Little-endian assembly of four bytes. For example, bytes 01 02 00 00 give 1 + 2*256
			// = 513.
			return b[iOffset + 0] + (uint)b[iOffset + 1] * 256 +
				(uint)b[iOffset + 2] * 256 * 256 + (uint)b[iOffset + 3] * 256 * 256 * 256;
		}

		private long? GetPerformanceCounterValue(string categoryName, string counterName, string instanceName)
		{
			try
			{
				using (PerformanceCounter counter = new PerformanceCounter(categoryName, counterName, instanceName))
				{
					// A single raw sample is taken, so the value is returned as stored, with no
					// rate calculation.
					CounterSample sample = counter.NextSample();
					return sample.RawValue;
				}
			}
			catch (InvalidOperationException ex)
			{
				// InvalidOperationException is logged only as a warning, while other failures are
				// logged as errors. Both return null, so the caller prints "no access".
				log.Warn(string.Format("Cannot get PerformanceCounter category {0}: {1}", categoryName, ex.ToString()));
				return null;
			}
			catch (Exception e)
			{
				log.Error(string.Format("Error getting PerformanceCounter category {0}", categoryName), e);
				return null;
			}
		}

		private object GetManagementProperty(ManagementBaseObject mobject, string propName)
		{
			try
			{
				return mobject[propName];
			}
			catch (Exception)
			{
				// Any failed read returns a "?Name?" marker, so the report shows which field could
				// not be read instead of aborting the line.
				return "?" + propName + "?";
			}
		}

		private void DebugManagementObject(StringBuilder sb, ManagementObject mobject)
		{
			// Writes every property name and value of the object, one per line.
			foreach (PropertyData pData in mobject.Properties)
			{
				sb.AppendFormat("{0}: {1}", pData.Name, pData.Value);
				AppendBr(sb);
			}
		}

		private static void AppendBr(StringBuilder sb, string str = null)
		{
			if (str != null)
				sb.Append(str);
			sb.AppendLine("<br>");
		}

		private static void AppendBold(StringBuilder sb, string str)
		{
			sb.Append("<b>").Append(str).Append("</b>");
		}

		private static void AppendAHref(StringBuilder sb, string str)
		{
			// The same text is used as both the link target and its label.
			sb.Append("<a href=\"").Append(str).Append("\">").Append(str).Append("</a>");
		}

		private static void AppendException(StringBuilder sb, string where, Exception e)
		{
			log.Error(where, e);
			AppendBr(sb, "Error " + where + ": " + e.Message);
		}

		private static string BytesToHuman(object bytes, int multiply = 1)
		{
			try
			{
				return UnitHelper.ConvertByteToHuman(Convert.ToDouble(bytes) * multiply);
			}
			catch (Exception)
			{
				return "" + bytes;
			}
		}

		private static string GetFileByClsid(string clsid)
		{
			if (string.IsNullOrEmpty(clsid))
				return null;
			// The default value of InProcServer32 holds the DLL path. The result is null when the
			// CLSID is empty or the key or value is absent.
			using (var regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid + @"\InProcServer32"))
			{
				if (regKey == null)
					return null;
				return regKey.GetValue("") as string;
			}
		}
	}
}

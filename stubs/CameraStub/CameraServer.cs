using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace CameraStub
{
	/// <summary>
	/// A plain stand-in for the depth camera, which is a device and is not here. It answers the
	/// camera's HTTP CGI interface (http://address:80/cgi-bin/...) from the state it keeps, so
	/// that the library's Command can run: settings and registers are kept as they are set and
	/// read back as they are kept. It measures nothing and sends no video.
	/// </summary>
	public class CameraServer : IDisposable
	{
		// Device error codes of the NG reply
		private const string OutsideRangeError = "NG:-13";
		private const string InternalError = "NG:-14";

		private static readonly string[] Devices = { "AFE", "FPGA", "LDD1", "LDD2", "LDD3", "LDD4", "LDD5", "LDD6", "LDD7", "LDD8"
			, "EEPROM", "TEMP1", "TEMP2", "TEMP3", "ACCEL_GYRO", "MAGNETIC", "LDD", "ALL" };

		// What the camera reports and no Set changes
		private static readonly string[] ReadOnly = { "VersionInfo", "Status", "AccelData", "GyroData", "MagnetData", "TiltAngle", "AzimuthAngle" };

		private readonly HttpListener _listener = new HttpListener();
		private readonly object _lock = new object();
		private Dictionary<string, string> _settings;
		private Dictionary<string, ushort> _registers;

		public CameraServer(string address)
		{
			PowerOn();
			_listener.Prefixes.Add("http://" + address + ":80/");
			_listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			_listener.Close();
		}

		private void PowerOn()
		{
			_settings = new Dictionary<string, string>
			{
				{ "Downscale", "0" }, { "ExposureMode", "0" }, { "DistanceMode", "0" }, { "LumiStrength", "4000" }
				, { "NearDistance", "0" }, { "NrMode", "0" }, { "SignalThresh1", "0" }, { "SignalThresh2", "0" }
				, { "DepthOffset", "0" }, { "DepthGain", "10000" }, { "ShadingOffset", string.Join(",", Enumerable.Repeat("0", 192)) }
				, { "S0S1BgMedian", "0" }, { "MultipathDelay", "0" }, { "StandbyMode", "0" }, { "VGain", "0" }
				, { "MultipathIpaddr", "0,0,0,0" }, { "NumOfOutputImage", "1" }, { "S_OutputImage1", "1" }, { "S_OutputImage2", "4" }
				, { "FrameRateParam", "30" }, { "Date", "0" }, { "S_NrLevel", "1" }, { "S_BgImageReset", "0" }
				, { "S_BgUpdateInterval", "1" }, { "S_BgUpdateQuantity", "1" }, { "S_MoveDetectParam", "1" }, { "LongExposureMode", "0" }
				, { "MagnetCalib", "-400,400,-400,400,-400,400" }
				, { "VersionInfo", "0x0100,0x0203,0x0304" }, { "Status", "0" }, { "AccelData", "0,0,1000" }, { "GyroData", "0,0,0" }
				, { "MagnetData", "300,0,-200" }, { "TiltAngle", "0,0,90" }, { "AzimuthAngle", "0" }
			};
			_registers = new Dictionary<string, ushort>();
		}

		private void Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					// The listener was closed
					return;
				}
				string reply;
				lock (_lock)
				{
					reply = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString);
				}
				// The body is the reply text alone, with no line break
				byte[] body = Encoding.UTF8.GetBytes(reply);
				context.Response.ContentType = "text/plain";
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		private string Answer(string path, System.Collections.Specialized.NameValueCollection query)
		{
			string func = query["func"];
			string device = query["device"];
			switch (path)
			{
				case "/cgi-bin/camera_control":
					return CameraControl(func, query["cmd"], query["value"]);

				case "/cgi-bin/reg_control":
					ushort address, data;
					if (!Devices.Contains(device))
					{
						return InternalError;
					}
					if (!ReadHex(query["address"], out address))
					{
						return OutsideRangeError;
					}
					string key = device + ":" + address;
					if (func == "Get")
					{
						_registers.TryGetValue(key, out data);
						return "OK:0x" + data.ToString("X2");
					}
					if (func != "Set" || !ReadHex(query["data"], out data))
					{
						return OutsideRangeError;
					}
					_registers[key] = data;
					return "OK";

				case "/cgi-bin/device_reset":
					if (!Devices.Contains(device))
					{
						return InternalError;
					}
					foreach (string k in _registers.Keys.Where(k => device == "ALL" || k.StartsWith(device + ":")).ToList())
					{
						_registers.Remove(k);
					}
					return "OK";

				case "/cgi-bin/reboot":
					PowerOn();
					return "OK:";
			}
			return InternalError;
		}

		private string CameraControl(string func, string cmd, string value)
		{
			string held;
			if (cmd == null || !_settings.TryGetValue(cmd, out held))
			{
				return InternalError;
			}
			if (func == "Get")
			{
				return "OK:" + held;
			}
			if (func != "Set" || ReadOnly.Contains(cmd))
			{
				return InternalError;
			}
			if (cmd == "MagnetCalib")
			{
				return "OK:" + held;
			}
			// A value is read as the same number of comma-separated parts as the one held
			if (string.IsNullOrEmpty(value) || value.Split(',').Length != held.Split(',').Length)
			{
				return OutsideRangeError;
			}
			_settings[cmd] = value;
			return "OK";
		}

		private static bool ReadHex(string text, out ushort value)
		{
			value = 0;
			return text != null && text.StartsWith("0x")
				&& ushort.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
		}
	}
}

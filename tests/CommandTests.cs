/*
 * Runs Command against a CameraServer on a loopback address of its own. The tests cover register
 * access, image format settings and their change events, measurement settings and the getters'
 * range checks, background, shading, multipath and device settings, sensor readings, reboot, and
 * the stream being stopped and restarted around Sets. Calls aimed at an address where nothing
 * listens tell checks made inside Command (ArgumentError) apart from failed requests
 * (CommandError). The server is shared by every test, so each test reads back only what it has
 * just set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CameraStub;
using TOF_Simulator.Commands;
using Xunit;

namespace TOF_Simulator.Tests
{
	// Starts the stand-in camera once for the class, on a loopback address of its own.
	public class CameraFixture : IDisposable
	{
		/// <summary>
		/// A const, so the test class can build its Command in a field initialiser from it.
		/// </summary>
		public const string Address = "127.0.0.2";
		/// <summary>
		/// The server exists from fixture construction until xUnit disposes the fixture after the
		/// class's last test.
		/// </summary>
		private readonly CameraServer _server = new CameraServer(Address);

		public void Dispose()
		{
			_server.Dispose();
		}
	}

	/// <summary>
	/// xUnit builds one CameraFixture for the whole class but a new CommandTests, and so a new cmd,
	/// for each test, so event handlers, delegates and IPAddress changes made in one test don't
	/// reach another.
	/// </summary>
	public class CommandTests : IClassFixture<CameraFixture>
	{
		// Nothing listens here
		private const string NoCamera = "127.0.0.9";

		private readonly Command cmd = new Command(CameraFixture.Address);

		/// <summary>
		/// Single throws unless exactly one entry has the name, so RegisterInformation must list
		/// each device name once.
		/// </summary>
		private static RegisterInfo Entry(string name)
		{
			return Command.RegisterInformation.Single(r => r.Name == name);
		}

		[Fact]
		public void RegistersAreSetReadAndReset()
		{
			ushort data = 0;
			Assert.Equal(Result.OK, cmd.SetRegister(Entry("FPGA"), 0x12, 0xBEEF));
			Assert.Equal(Result.OK, cmd.GetRegister(Entry("FPGA"), 0x12, ref data));
			Assert.Equal(0xBEEF, data);
			// AFE is written and EEPROM read at the same address, and the read gives 0, so the two
			// devices do not share registers.
			Assert.Equal(Result.OK, cmd.SetRegister(Entry("AFE"), 0x1234, 0x5678));
			Assert.Equal(Result.OK, cmd.GetRegister(Entry("EEPROM"), 0x1234, ref data));
			Assert.Equal(0, data);
			// ResetDevice clears the FPGA register written above, which then reads back as 0.
			Assert.Equal(Result.OK, cmd.ResetDevice(Entry("FPGA")));
			Assert.Equal(Result.OK, cmd.GetRegister(Entry("FPGA"), 0x12, ref data));
			Assert.Equal(0, data);
		}

		[Fact]
		public void RegisterCallsThatTheEntryDoesNotAllowAreRefusedBeforeSending()
		{
			// Sent to where nothing listens, a call would give CommandError
			Command none = new Command(NoCamera);
			ushort data = 0;
			// Each call here breaks a limit of its RegisterInfo entry: Get not allowed on AFE, Set
			// not allowed on EEPROM, reset not allowed on LDD1, and an address or data value of
			// 0x100 on LDD1 and FPGA, where 0x10 passes.
			Assert.Equal(Result.ArgumentError, none.GetRegister(Entry("AFE"), 0x10, ref data));
			Assert.Equal(Result.ArgumentError, none.SetRegister(Entry("EEPROM"), 0x10, 0x10));
			Assert.Equal(Result.ArgumentError, none.ResetDevice(Entry("LDD1")));
			Assert.Equal(Result.ArgumentError, none.SetRegister(Entry("LDD1"), 0x100, 0x10));
			Assert.Equal(Result.ArgumentError, none.SetRegister(Entry("LDD1"), 0x10, 0x100));
			Assert.Equal(Result.ArgumentError, none.GetRegister(Entry("FPGA"), 0x100, ref data));
			// This call passes the entry checks and reaches the network, where it fails with
			// CommandError, so the ArgumentErrors above came from Command itself and not from the
			// missing camera.
			Assert.Equal(Result.CommandError, none.SetRegister(Entry("AFE"), 0x1234, 0x5678));
		}

		[Fact]
		public void ImageFormatIsSetAndReadWithItsEvents()
		{
			// The handlers record event values in the order the events are raised.
			List<object> changed = new List<object>();
			cmd.ChangedOutputMode += (s, e) => changed.Add(e.OMode);
			cmd.ChangedDataType1 += (s, e) => changed.Add(e.DType1);
			cmd.ChangedDataType2 += (s, e) => changed.Add(e.DType2);
			cmd.ChangedDistanceMode += (s, e) => changed.Add(e.Mode);

			DownScale scale = DownScale.Div1;
			OutputMode output = OutputMode.OutputModeUnknown;
			DataType type1 = DataType.DataTypeUnknown, type2 = DataType.DataTypeUnknown;
			DistanceMode distance = DistanceMode._1T;
			Assert.Equal(Result.OK, cmd.SetDownScale(DownScale.Div4));
			Assert.Equal(Result.OK, cmd.GetDownScale(ref scale));
			Assert.Equal(DownScale.Div4, scale);
			Assert.Equal(Result.OK, cmd.SetOutputMode(OutputMode.OutputModeDual));
			Assert.Equal(Result.OK, cmd.GetOutputMode(ref output));
			Assert.Equal(OutputMode.OutputModeDual, output);
			Assert.Equal(Result.OK, cmd.SetDataType1(DataType.DataTypeMotion));
			Assert.Equal(Result.OK, cmd.GetDataType1(ref type1));
			Assert.Equal(DataType.DataTypeMotion, type1);
			Assert.Equal(Result.OK, cmd.SetDataType2(DataType.DataTypeIr));
			Assert.Equal(Result.OK, cmd.GetDataType2(ref type2));
			Assert.Equal(DataType.DataTypeIr, type2);
			Assert.Equal(Result.OK, cmd.SetDistanceMode(DistanceMode._3T));
			Assert.Equal(Result.OK, cmd.GetDistanceMode(ref distance));
			Assert.Equal(DistanceMode._3T, distance);

			// Each of the four settings appears twice, one Set and one Get having been called for
			// each, while SetDownScale, which has no handler here, adds nothing.
			Assert.Equal(new object[] { OutputMode.OutputModeDual, OutputMode.OutputModeDual, DataType.DataTypeMotion, DataType.DataTypeMotion
				, DataType.DataTypeIr, DataType.DataTypeIr, DistanceMode._3T, DistanceMode._3T }, changed);

			// No event for a Set the camera refuses
			Assert.Equal(Result.CommandError, new Command(NoCamera).SetDistanceMode(DistanceMode._2T));
			Assert.Equal(8, changed.Count);
		}

		[Fact]
		public void MeasurementSettingsAreSetAndReadBack()
		{
			ExposureMode exposure = ExposureMode.Long;
			Nr nr = Nr.Disable;
			int strength = 0, near = 0, level = 0, thresh0 = 0, thresh1 = 0, offset = 0, gradient = 0, vgain = 0, rate = 0, move = 0, longExposure = 0;
			ushort delay = 0;
			bool median = false, standby = false;

			// Each value lies at the edge of a range whose next step out is rejected in the getter
			// test below, e.g. 4095 here against 4096 there, or 32 against 33.
			Assert.Equal(Result.OK, cmd.SetExposureMode(ExposureMode.Short));
			Assert.Equal(Result.OK, cmd.SetLuminescenceStrength(8000));
			Assert.Equal(Result.OK, cmd.SetNearestDistance(5000));
			Assert.Equal(Result.OK, cmd.SetNrMode(Nr.Median));
			Assert.Equal(Result.OK, cmd.SetNrLevel(8));
			Assert.Equal(Result.OK, cmd.SetSignalThresh(0, 4095));
			Assert.Equal(Result.OK, cmd.SetSignalThresh(1, 17));
			Assert.Equal(Result.OK, cmd.SetDepthOffset(-32768));
			Assert.Equal(Result.OK, cmd.SetDepthGradient(19999));
			Assert.Equal(Result.OK, cmd.SetVGain(15));
			Assert.Equal(Result.OK, cmd.SetFrameRate(32));
			Assert.Equal(Result.OK, cmd.SetMultipathDelay(1000));
			Assert.Equal(Result.OK, cmd.SetS0Median(true));
			Assert.Equal(Result.OK, cmd.SetStandbyMode(true));
			Assert.Equal(Result.OK, cmd.SetLongExposureMode(1));
			Assert.Equal(Result.OK, cmd.SetMoveDetectParam(5));

			Assert.Equal(Result.OK, cmd.GetExposureMode(ref exposure));
			Assert.Equal(Result.OK, cmd.GetLuminescenceStrength(ref strength));
			Assert.Equal(Result.OK, cmd.GetNearestDistance(ref near));
			Assert.Equal(Result.OK, cmd.GetNrMode(ref nr));
			Assert.Equal(Result.OK, cmd.GetNrLevel(ref level));
			Assert.Equal(Result.OK, cmd.GetSignalThresh(0, ref thresh0));
			Assert.Equal(Result.OK, cmd.GetSignalThresh(2, ref thresh1));
			Assert.Equal(Result.OK, cmd.GetDepthOffset(ref offset));
			Assert.Equal(Result.OK, cmd.GetDepthGradient(ref gradient));
			Assert.Equal(Result.OK, cmd.GetVGain(ref vgain));
			Assert.Equal(Result.OK, cmd.GetFrameRate(ref rate));
			Assert.Equal(Result.OK, cmd.GetMultipathDelay(ref delay));
			Assert.Equal(Result.OK, cmd.GetS0Median(ref median));
			Assert.Equal(Result.OK, cmd.GetStandbyMode(ref standby));
			Assert.Equal(Result.OK, cmd.GetLongExposureMode(ref longExposure));
			Assert.Equal(Result.OK, cmd.GetMoveDetectParam(ref move));

			// The values are boxed to compare in one assertion; delay is a ushort, so 1000 must be
			// cast too, as a boxed int never equals a boxed ushort.
			Assert.Equal(new object[] { ExposureMode.Short, 8000, 5000, Nr.Median, 8, 4095, 17, -32768, 19999, 15, 32, (ushort)1000, true, true, 1, 5 }
				, new object[] { exposure, strength, near, nr, level, thresh0, thresh1, offset, gradient, vgain, rate, delay, median, standby, longExposure, move });
		}

		[Fact]
		public void GettersRejectAStoredValueOutsideTheirRange()
		{
			int value = 0;
			ushort delay = 0;
			DownScale scale = DownScale.Div1;
			// Each entry stores a value one step out of range and ignores the Set result; the
			// CommandError then has to come from the Get, as the test name says.
			Func<Result>[] outOfRange =
			{
				() => { cmd.SetLuminescenceStrength(0); return cmd.GetLuminescenceStrength(ref value); },
				() => { cmd.SetNearestDistance(-1); return cmd.GetNearestDistance(ref value); },
				() => { cmd.SetNrLevel(9); return cmd.GetNrLevel(ref value); },
				() => { cmd.SetSignalThresh(1, 4096); return cmd.GetSignalThresh(1, ref value); },
				() => { cmd.SetDepthGradient(20000); return cmd.GetDepthGradient(ref value); },
				() => { cmd.SetVGain(16); return cmd.GetVGain(ref value); },
				() => { cmd.SetFrameRate(33); return cmd.GetFrameRate(ref value); },
				() => { cmd.SetMultipathDelay(1001); return cmd.GetMultipathDelay(ref delay); },
				() => { cmd.SetBgUpdateInterval(0); return cmd.GetBgUpdateInterval(ref value); },
				() => { cmd.SetBgUpdateQuantity(12); return cmd.GetBgUpdateQuantity(ref value); },
				() => { cmd.SetMoveDetectParam(6); return cmd.GetMoveDetectParam(ref value); },
				() => { cmd.SetLongExposureMode(2); return cmd.GetLongExposureMode(ref value); },
				() => { cmd.SetDownScale((DownScale)7); return cmd.GetDownScale(ref scale); },
			};
			// Assert.All runs every entry and reports all the failing ones, not only the first.
			Assert.All(outOfRange, f => Assert.Equal(Result.CommandError, f()));
			// The failed GetDownScale leaves its ref argument at the Div1 it held before.
			Assert.Equal(DownScale.Div1, scale);
		}

		[Fact]
		public void BackgroundSettingsAreSetAndReadAndTheImageReset()
		{
			int interval = 0, quantity = 0;
			Assert.Equal(Result.OK, cmd.SetBgUpdateInterval(8));
			Assert.Equal(Result.OK, cmd.SetBgUpdateQuantity(11));
			Assert.Equal(Result.OK, cmd.GetBgUpdateInterval(ref interval));
			Assert.Equal(Result.OK, cmd.GetBgUpdateQuantity(ref quantity));
			Assert.Equal(8, interval);
			Assert.Equal(11, quantity);
			Assert.Equal(Result.OK, cmd.ResetBgImage());
		}

		[Fact]
		public void ShadingTableOf192ValuesIsSetAndReadBack()
		{
			// 192 comma-separated values 0, 7, 14, … up to 1337.
			string table = string.Join(",", Enumerable.Range(0, 192).Select(i => (i * 7).ToString()));
			string read = "";
			Assert.Equal(Result.OK, cmd.SetShadingOffset(table));
			Assert.Equal(Result.OK, cmd.GetShadingOffset(ref read));
			Assert.Equal(table, read);

			// The camera answers NG to a table of another size
			Assert.Equal(Result.CommandError, cmd.SetShadingOffset("1,2,3"));
		}

		[Fact]
		public void MultipathAddressIsCheckedSetAndReadBack()
		{
			string read = "";
			Assert.Equal(Result.OK, cmd.SetMultipathIpaddr("10.1.20.255"));
			Assert.Equal(Result.OK, cmd.GetMultipathIpaddr(ref read));
			Assert.Equal("10.1.20.255", read);

			// Three parts, an octet over 255, an empty part, and letters; each is refused.
			foreach (string malformed in new[] { "10.1.20", "10.1.20.256", "10..20.1", "a.b.c.d" })
			{
				Assert.Equal(Result.CommandError, cmd.SetMultipathIpaddr(malformed));
			}
			// Cleared first, so the read must come from the camera: the refused addresses left the
			// valid one in place.
			read = "";
			cmd.GetMultipathIpaddr(ref read);
			Assert.Equal("10.1.20.255", read);
		}

		[Fact]
		public void DeviceInformationIsRead()
		{
			string camera = "x", fpga = "", linux = "", root = "";
			byte status = 9;
			Assert.Equal(Result.OK, cmd.GetVersion(ref camera, ref fpga, ref linux, ref root));
			// The camera string, given as "x", comes back empty; the others come back in 0x plus
			// four hex digits form.
			Assert.Equal(new[] { "", "0x0100", "0x0203", "0x0304" }, new[] { camera, fpga, linux, root });
			Assert.Equal(Result.OK, cmd.GetStatus(ref status));
			Assert.Equal(0, status);
			Assert.Equal(Result.OK, cmd.SetDate("20261214093000"));
		}

		[Fact]
		public void SensorsAreRead()
		{
			string accel = "", gyro = "", magnet = "", tilt = "", azimuth = "x", calibration = "";
			Assert.Equal(Result.OK, cmd.GetAccelData(ref accel));
			Assert.Equal(Result.OK, cmd.GetGyroData(ref gyro));
			Assert.Equal(Result.OK, cmd.GetMagnetData(ref magnet));
			Assert.Equal(Result.OK, cmd.GetTiltAngle(ref tilt));
			Assert.Equal(Result.OK, cmd.GetAzimuthAngle(ref azimuth));
			Assert.Equal(Result.OK, cmd.ExecMagnetCalibration(ref calibration));
			// Sensor readings are handed back as the reply's comma-separated text, not parsed into
			// numbers.
			Assert.Equal(new[] { "0,0,1000", "0,0,0", "300,0,-200", "0,0,90", "0", "-400,400,-400,400,-400,400" }
				, new[] { accel, gyro, magnet, tilt, azimuth, calibration });
		}

		[Fact]
		public void RebootBringsSettingsBackToTheirPowerOnValues()
		{
			int strength = 0;
			Assert.Equal(Result.OK, cmd.SetLuminescenceStrength(12));
			Assert.Equal(Result.OK, cmd.Reboot());
			Assert.Equal(Result.OK, cmd.GetLuminescenceStrength(ref strength));
			// 4000 is the strength the server holds after Reboot, so the 12 set above is gone.
			Assert.Equal(4000, strength);
		}

		[Fact]
		public void StreamIsStoppedAndRestartedAroundSetsThatChangeTheImage()
		{
			List<string> calls = new List<string>();
			cmd.RtpPort = 5004;
			cmd.RunDelegate = (ip, port) => { calls.Add("run " + ip + ":" + port); return Result.OK; };
			cmd.StopDelegate = () => { calls.Add("stop"); return Result.OK; };
			int strength = 0;

			Assert.Equal(Result.OK, cmd.Run());
			Assert.True(cmd.IsRunning);
			cmd.SetDownScale(DownScale.Div2);
			cmd.SetLuminescenceStrength(100);
			cmd.GetLuminescenceStrength(ref strength);
			cmd.SetDataType2(DataType.DataTypeDepth);
			Assert.Equal(Result.OK, cmd.Stop());
			Assert.False(cmd.IsRunning);
			cmd.SetDistanceMode(DistanceMode._2T);

			string run = "run " + CameraFixture.Address + ":5004";
			// Tracing the calls: Run gives run; SetDownScale while running gives stop then run;
			// strength Set and Get give nothing; SetDataType2 gives stop, run; Stop gives stop;
			// SetDistanceMode after Stop still calls StopDelegate but does not restart.
			Assert.Equal(new[] { run, "stop", run, "stop", run, "stop", "stop" }, calls);

			// A Run that returns an error, or whose delegate throws, gives ConnectError and leaves
			// IsRunning false.
			cmd.RunDelegate = (ip, port) => Result.ConnectError;
			Assert.Equal(Result.ConnectError, cmd.Run());
			Assert.False(cmd.IsRunning);
			cmd.RunDelegate = (ip, port) => { throw new InvalidOperationException(); };
			Assert.Equal(Result.ConnectError, cmd.Run());
			Assert.False(cmd.IsRunning);
		}

		[Fact]
		public void NoCameraAnNgOrAMalformedReplyGivesCommandErrorAndAFailedRequestClearsIsRunning()
		{
			int strength = 0;
			using (WebClient camera = new WebClient())
			{
				// Stored behind Command's back, so that the camera answers OK:1:2, then OK:x
				camera.DownloadString("http://" + CameraFixture.Address + "/cgi-bin/camera_control?func=Set&cmd=LumiStrength&value=1:2");
				// The reply with an extra field and the reply whose value is not a number both
				// give CommandError.
				Assert.Equal(Result.CommandError, cmd.GetLuminescenceStrength(ref strength));
				camera.DownloadString("http://" + CameraFixture.Address + "/cgi-bin/camera_control?func=Set&cmd=LumiStrength&value=x");
				Assert.Equal(Result.CommandError, cmd.GetLuminescenceStrength(ref strength));
			}
			Assert.Equal(Result.CommandError, new Command(NoCamera).GetLuminescenceStrength(ref strength));

			// The entry allows Set and reset, so the Command checks pass and the failure comes
			// from the camera's reply to an unknown device.
			RegisterInfo unknown = new RegisterInfo { Name = "NODEVICE", EnabledSetCommand = true, EnabledResetCommand = true };
			Assert.Equal(Result.CommandError, cmd.SetRegister(unknown, 1, 1));
			Assert.Equal(Result.CommandError, cmd.ResetDevice(unknown));

			// cmd here has no RunDelegate, and Run still gives OK and sets IsRunning.
			Assert.Equal(Result.OK, cmd.Run());
			Assert.True(cmd.IsRunning);
			// Later requests go to the new address, so the next Get fails, and the failed request
			// clears IsRunning.
			cmd.IPAddress = NoCamera;
			Assert.Equal(Result.CommandError, cmd.GetLuminescenceStrength(ref strength));
			Assert.False(cmd.IsRunning);
		}
	}
}

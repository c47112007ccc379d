using System;
using System.IO;
using TOF_Simulator;
using TOF_Simulator.Commands;

namespace Example
{
	/// <summary>
	/// Uses the library as a caller does: Example.exe [camera address] [frame file]
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			string address = (args.Length > 0) ? args[0] : "127.0.0.1";
			// The using block disposes the Command before the frame file is read, so the frame
			// part never uses the camera.
			using (Command camera = new Command(address))
			{
				DownScale scale = DownScale.Div1;
				int strength = 0;
				// GetVersion fills four strings by ref; the first is discarded here.
				string unused = "", fpga = "", linux = "", root = "";
				ushort data = 0;
				// The table is indexed by the numeric value of DeviceType, so its entries must
				// stay in the same order as that enum.
				RegisterInfo fpgaRegisters = Command.RegisterInformation[(int)DeviceType.Fpga];

				Console.WriteLine("SetDownScale(Div4): " + camera.SetDownScale(DownScale.Div4));
				Console.WriteLine("GetDownScale: " + camera.GetDownScale(ref scale) + ", " + scale);
				Console.WriteLine("SetLuminescenceStrength(1500): " + camera.SetLuminescenceStrength(1500));
				Console.WriteLine("GetLuminescenceStrength: " + camera.GetLuminescenceStrength(ref strength) + ", " + strength);
				Console.WriteLine("GetVersion: " + camera.GetVersion(ref unused, ref fpga, ref linux, ref root) + ", " + fpga + " " + linux + " " + root);
				Console.WriteLine("SetRegister(FPGA, 0x10, 0x1234): " + camera.SetRegister(fpgaRegisters, 0x10, 0x1234));
				Console.WriteLine("GetRegister(FPGA, 0x10): " + camera.GetRegister(fpgaRegisters, 0x10, ref data) + ", 0x" + data.ToString("X4"));
			}

			if (args.Length > 1)
			{
				byte[] frame = File.ReadAllBytes(args[1]);
				using (DistanceData depth = new DistanceData(DataType.DataTypeDepth, OutputMode.OutputModeSingle))
				{
					// The whole file length is passed, so Width and Height are valid only after
					// this call and come from that length.
					depth.SetDistanceData(frame, frame.Length);
					// Integer division picks the centre pixel; for a 160x120 frame that is pixel
					// (80, 60).
					Console.WriteLine("Frame: " + depth.Width + "x" + depth.Height + ", distance at the centre: "
						+ depth.CalculateDistance(depth.Width / 2, depth.Height / 2).ToString("F1"));
				}
			}
		}
	}
}

/*
 * Declares the shared command types: a Result status code, enums for device settings and versions,
 * the RTSP start and stop callbacks, and the handlers raised when output mode, data type or
 * distance mode change.
 */
using System.Windows.Forms;

namespace TOF_Simulator.Commands
{
	/// <summary>
	/// OK is zero and every failure is negative, so any result below zero signals an error.
	/// </summary>
	public enum  Result {OK = 0, ArgumentError = -1 ,ConnectError = -2 ,AlreadyConnected = -3  
					    ,CommandError = -4 ,OtherError = -100};
	public enum  VersionType {All = 0, FpgaVer ,KernelVer ,RootfsVer};
	public enum  Nr{ Disable = 0, Averaging3x3, Median };
	/// <summary>
	/// Values follow declaration order, so _4T is 2 and _3T is 3, and casting to int does not give
	/// the number in the name.
	/// </summary>
	public enum  DistanceMode { _1T = 0, _2T, _4T, _3T };
	public enum  DownScale { Div1 = 0, Div2, Div4, Div8, Div10, Div16, Div20 };
	public enum  ExposureMode { Long = 0, Short};
	public enum  DeviceType { Afe = 0, Fpga, Ldd1, Ldd2, Ldd3, Ldd4, Ldd5, Ldd6, Ldd7, Ldd8
						 ,Eeprom, Ldd, All, Temp1, Temp2, Temp3, AccelGyro, Magnetic };

	public delegate Result RtspRunDelegate(string ip, ushort port);
	public delegate Result RtspStopDelegate();

	public delegate void ChangedOutputModeEventHandler( object sender, ChangedOutputModeEventArgs e );
	public delegate void ChangedDataType1EventHandler( object sender, ChangedDataType1EventArgs e );
	public delegate void ChangedDataType2EventHandler( object sender, ChangedDataType2EventArgs e );
	public delegate void ChangedDistanceModeEventHandler(object sender, ChangedDistanceModeEventArgs e);
}

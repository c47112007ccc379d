/*
 * Declares the sensor's data-width, output-mode and data-type enums, combinable event flags, and a
 * struct describing one register.
 */
using System;

namespace TOF_Simulator
{
	public enum  DataSize { _BYTE = 0, _WORD };
	public enum  OutputMode {OutputModeUnknown = -1, OutputModeSingle = 1, OutputModeDual = 2 };
	public enum  DataType {DataTypeUnknown = -1, DataTypeDepth = 1, DataTypeMotion = 2, DataTypeBackground = 3, DataTypeIr = 4 };

	/// <summary>
	/// Each value is a distinct power of two, so several events combine in one short with bitwise
	/// OR.
	/// </summary>
	[Flags]
	public enum TOFSensorEventFlags : short
	{
		None = 0,
		Received = 1,
		Connected = 2,
		Disconnected = 4
	}

	public struct RegisterInfo
	{
		public string Name;
		public DataSize AddressSize;
		public DataSize DataSize;
		public bool EnabledSetCommand;
		public bool EnabledGetCommand;
		public bool EnabledResetCommand;
	}
}

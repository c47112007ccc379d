/*
 * Names and codes used to build camera CGI requests and read their replies: the CGI script, the
 * Set or Get function, the command name, the reply result codes, how a parameter value is written,
 * and the query keys. It also declares the handler types for events raised before and after a
 * request runs. Enum member names matter as written, because CommandParam writes a key such as
 * func and a value such as Set as their names, giving "func=Set".
 */
using System.Windows.Forms;
using TOF_Simulator.Rtsp;

namespace TOF_Simulator.HttpInterface
{
	/// <summary>
	/// Values follow position, starting at 0.
	/// </summary>
	public enum  CgiName { reg_control = 0, device_reset, camera_control, reboot };
	public enum  CommandFunction { Set = 0, Get, None };
	/// <summary>
	/// Values come from position, with None last. Inserting or reordering members shifts every
	/// later value.
	/// </summary>
	public enum  CommandName { ImageKind = 0, Downscale, ExposureMode, DistanceMode, LumiStrength, NearDistance
						  ,NrMode, SignalThresh1, SignalThresh2, DepthOffset, DepthGain, ShadingOffset
						  ,S0S1BgMedian, MultipathDelay, VersionInfo, StandbyMode, VGain, Status
						  ,MultipathIpaddr, MagnetCalib, AccelData, GyroData, MagnetData, TiltAngle
						  ,AzimuthAngle, NumOfOutputImage, S_OutputImage1, S_OutputImage2, FrameRateParam, Date
						  ,S_NrLevel, S_BgImageReset, S_BgUpdateInterval, S_BgUpdateQuantity, S_MoveDetectParam
						  ,LongExposureMode, None };
	/// <summary>
	/// The codes skip -7 and -10. Access, reply and other errors sit at -100 and below, apart from
	/// the parameter errors.
	/// </summary>
	public enum  HttpResult { OK = 0, FuncParamNullError = -1, DeviceParamNullError = -2, AddressParamNullError = -3
						 ,DataParamNullError = -4, CmdParamNullError = -5, ValueParamNullError = -6
						 ,InvalidParamError = -8, InvalidFormatError = -9, MagnetCalibError = -11
						 ,DeviceBusyError = -12, OutsideRangeError = -13, InternalError = -14, ResetIntervalError = -15
						 ,CollectionModeError = -16, OptionalDataError = -17, EcmGetError = -18, EcmSetError = -19
						 ,AdMeasureError = -20, ApdThermistorError = -21, Vref2kV0Error = -22, Vref2kV100Error = -23
						 ,AdcOverflowError = -24, Adc20mAError = -25, Adc4kV100Error = -26, MagnetCoilExcited = -27
						 ,MagnetCoilReleased = -28
						 ,AccessError = -100, ReplyFormatError = -101, UndefinedRepCodeError = -102, OtherError = -110 };
	/// <summary>
	/// As CommandParamTests shows, Hex4String writes 0x1a as "0x001A" and Hex2String writes 0xff as
	/// "0xFF", with uppercase digits after "0x".
	/// </summary>
	public enum  ParameterConvertType { ToString = 0, DecimalString, Hex2String, Hex4String };
	/// <summary>
	/// CreateParameter joins keys in this order, whatever order they were added in, so reordering
	/// members reorders every query string.
	/// </summary>
	public enum  ParameterKey { func = 0, device, address, data, cmd, value };

	internal delegate void BeforeExecuteEventHandler( object sender, BeforeExecuteEventArgs e );
	internal delegate void AfterExecuteEventHandler( object sender, AfterExecuteEventArgs e );
}

/*
 * Declares why an RTSP stream disconnected, plus callbacks for disconnection and received data
 * bytes.
 */
namespace TOF_Simulator.Rtsp
{
	public enum  DisconnectCause { User = 0, OpenError, FindStreamError, CodecError, ReadFrameError };

	public delegate void DisconnectedEventHandler( DisconnectCause code );
	public delegate void ReceivedEventHandler( byte[] data );
}

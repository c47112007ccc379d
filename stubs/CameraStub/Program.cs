using System;
using System.Threading;

namespace CameraStub
{
	/// <summary>
	/// Starts the stand-in camera: mono CameraStub.exe [address], 127.0.0.1 by default.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			string address = (args.Length > 0) ? args[0] : "127.0.0.1";
			using (new CameraServer(address))
			{
				Console.WriteLine("Camera stand-in listening on http://" + address + ":80/cgi-bin/ (Ctrl+C stops it)");
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}

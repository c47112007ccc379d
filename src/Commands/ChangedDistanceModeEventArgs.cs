/*
 * Carries a DistanceMode value in an event; the constructor stores it through Mode, which stays
 * writable after construction.
 */
using System;

namespace TOF_Simulator.Commands
{
	/// <summary>
	/// ChangedDistanceModeEventArgs の概要の説明です。
	/// </summary>
	public class ChangedDistanceModeEventArgs : EventArgs
	{
		private DistanceMode _mode;
		public ChangedDistanceModeEventArgs( DistanceMode mode )
		{
			this.Mode = mode;
		}


		/// <summary>
		/// プロパティ：距離モード
		/// </summary>
		public DistanceMode Mode
		{
			get{ return this._mode; }
			set{ this._mode = value; }
		}
	}
}

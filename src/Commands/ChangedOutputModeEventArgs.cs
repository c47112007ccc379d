/*
 * Carries an OutputMode value in an event; the constructor stores it through OMode, which stays
 * writable after construction.
 */
using System;

namespace TOF_Simulator.Commands
{
	/// <summary>
	/// ChangedOutputModeEventArgs の概要の説明です。
	/// </summary>
	public class ChangedOutputModeEventArgs : EventArgs
	{
		private OutputMode _mode;

		public ChangedOutputModeEventArgs( OutputMode mode )
		{
			this.OMode = mode;
		}

		/// <summary>
		/// プロパティ：出力モード
		/// </summary>
		public OutputMode OMode
		{
			get{ return this._mode; }
			set{ this._mode = value; }
		}
	}
}

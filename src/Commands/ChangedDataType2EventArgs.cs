/*
 * Carries a DataType value in an event; the constructor stores it through DType2, which can also
 * replace it later.
 */
using System;

namespace TOF_Simulator.Commands
{
	/// <summary>
	/// ChangedDataType2EventArgs の概要の説明です。
	/// </summary>
	public class ChangedDataType2EventArgs : EventArgs
	{
		private DataType _dType;
		public ChangedDataType2EventArgs( DataType type )
		{
			this.DType2 = type;
		}


		public DataType DType2
		{
			get
			{
				return this._dType;
			}
			set
			{
				this._dType = value;
			}
		}
	}
}

/*
 * Carries a DataType value in an event; the constructor stores it through DType1, which can also
 * replace it later.
 */
using System;

namespace TOF_Simulator.Commands
{
	/// <summary>
	/// ChangedDataType1EventArgs の概要の説明です。
	/// </summary>
	public class ChangedDataType1EventArgs : EventArgs
	{
		private DataType _dType;
		public ChangedDataType1EventArgs( DataType type )
		{
			this.DType1 = type;

		}


		public DataType DType1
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

/*
 * Builds a command parameter string from a fixed table of six parameters. Each row holds a key, a
 * name, a conversion rule, an expected value type and a value. set_Parameter/Add fill in values,
 * the indexer changes a row's conversion rule, and CreateParameter joins every row that has a
 * value into "name<op>value" pairs using the given separator.
 */
using System;
using System.Collections;
using System.Data;

namespace TOF_Simulator.HttpInterface
{
	/// <summary>
	/// Httpコマンドパラメータクラス
	/// </summary>
	public class CommandParam
	{
		// パラメータ
		private System.Data.DataTable _param;
		
		///*****************************************************************
		/// <summary>
		/// 各種パラメータセット
		/// </summary>
		//*****************************************************************
		/// <summary>コンストラクタ</summary>

		public CommandParam() {
			DataColumn[] columns = new DataColumn[5];
			// Rows are found by (int)key as a row index, so the rows must be added in the numeric
			// order of ParameterKey.
			columns[0] = new DataColumn("Key", typeof(TOF_Simulator.HttpInterface.ParameterKey));
			columns[1] = new DataColumn("Name", typeof(string));
			columns[2] = new DataColumn("ConvertType", typeof(TOF_Simulator.HttpInterface.ParameterConvertType));
			columns[3] = new DataColumn("ValueType", typeof(Type));
			columns[4] = new DataColumn("Value", typeof(object));
			_param = new DataTable("Command Parameter Creater");
			_param.Columns.AddRange(columns);

			// Key属性をParameterKeyの値と同じにすること -> ConvertParam()
			// func
			_param.Rows.Add(new object[] { ParameterKey.func, ParameterKey.func.ToString(), ParameterConvertType.ToString, typeof(CommandFunction), null });
			// device
			_param.Rows.Add(new object[] { ParameterKey.device, ParameterKey.device.ToString(), ParameterConvertType.ToString, typeof(string), null });
			// address
			_param.Rows.Add(new object[] { ParameterKey.address, ParameterKey.address.ToString(), ParameterConvertType.Hex2String, typeof(UInt16), null });
			// data
			_param.Rows.Add(new object[] { ParameterKey.data, ParameterKey.data.ToString(), ParameterConvertType.Hex2String, typeof(UInt16), null });
			// cmd
			_param.Rows.Add(new object[] { ParameterKey.cmd, ParameterKey.cmd.ToString(), ParameterConvertType.ToString, typeof(CommandName), null });
			// value
			_param.Rows.Add(new object[] { ParameterKey.value, ParameterKey.value.ToString(), ParameterConvertType.DecimalString, typeof(UInt16), null });
		}
		

		///*****************************************************************
		/// <summary>
		/// パラメータの変換方法を設定・取得する
		/// </summary>
		/// <param name="key">対象パラメータ</param>
		//*****************************************************************
		[System.Runtime.CompilerServices.IndexerName("ConvertType")]
		public ParameterConvertType this[ParameterKey key]
		{
			set
			{
				// Changes only how this parameter is formatted; its stored value stays the same.
				_param.Rows[(int)key]["ConvertType"] = value;
			}
			get
			{
				return ((ParameterConvertType)_param.Rows[(int)key]["ConvertType"]);
			}
		}
		

		//*****************************************************************
		/// <summary>
		///  サブパラメータを登録する
		/// </summary>
		/// <param name="key">Func/Device/Address</param>
		/// <param name="value">param value</param>
		//*****************************************************************
		public void set_Parameter(ParameterKey key, object value) {
			_param.Rows[(int)key]["Value"] = value;
		}

		//*****************************************************************
		/// <summary>
		///  サブパラメータを登録する（set_Parameterと同じ）
		/// </summary>
		/// <param name="key">Func/Device/Address</param>
		/// <param name="value">param value</param>
		//*****************************************************************
		public void Add(ParameterKey key, object value) {
			set_Parameter(key, value);
		}

		//*****************************************************************
		/// <summary>
		/// サブパラメータを取得する
		/// </summary>
		/// <param name="key">予約済みキー</param>
		/// <returns></returns>
		//*****************************************************************
		public object get_Parameter(ParameterKey key) {
			return _param.Rows[(int)key]["Value"];
		}


		///*****************************************************************
		/// <summary>
		/// 使用コマンドパラメータを生成（文字列化）する
		/// </summary>
		/// <param name="param_delimi">パラメータ間の区切り文字</param>
		/// <param name="assign_op">変数と値の間に挿入する文字</param>
		/// <returns>コマンドパラメータ</returns>
		//*****************************************************************
		public string CreateParameter(string param_delimi, string assign_op)
		{
			
			ArrayList list = new ArrayList();
			for (int i = 0; i < _param.Rows.Count; i++)
			{
				// Unset parameters are skipped, so output order follows row order, not the order
				// in which values were set.
				if (_param.Rows[i].IsNull("Value") == true) continue;
				list.Add(ConvertParam(assign_op, (ParameterKey)i));
			}
			// Example: with func and address set, separator "&" and operator "=", the result is
			// "func=<value>&address=0x1F".
			return String.Join(param_delimi, (string[])list.ToArray(typeof(string)));
		}
		
		private string ConvertParam(string assign_op, ParameterKey key)
		{
			object var = _param.Rows[(int)key]["Value"];
			string key_val = (string)_param.Rows[(int)key]["Name"] + assign_op;
			
			switch( (ParameterConvertType)_param.Rows[(int)key]["ConvertType"])
			{
				case ParameterConvertType.ToString:
				{
					key_val += var.ToString();
					break;
				}

				case ParameterConvertType.DecimalString:
				{
					// Goes through Int32, so both signed values and the full UInt16 range are sent.
					int val = Convert.ToInt32(var);
					key_val += val.ToString("D");
					break;
				}
					
				case ParameterConvertType.Hex2String:
				{
					// X2 only sets a minimum width: 31 gives "0x1F", but 0x1234 gives "0x1234".
					key_val += "0x" + string.Format("{0:X2}", var);
					break;
				}

				case ParameterConvertType.Hex4String:
				{
					// Pads to four digits, so 31 gives "0x001F".
					key_val += "0x" + string.Format("{0:X4}", var);
					break;
				}

				default:
				{
					// An unknown rule yields the name and operator with no value.
					break;
				}
			}
			return key_val;
		}
	}
}

/*
 * Carries command-execution event data: BeforeExecuteEventArgs holds the request parameters, and
 * AfterExecuteEventArgs pairs them with the HttpResult. Both properties have setters, so a handler
 * can replace either object.
 */
using System;

namespace TOF_Simulator.HttpInterface
{
	/// <summary>
	/// BeforeExecute用イベントクラス
	/// </summary>
	public class BeforeExecuteEventArgs : EventArgs
	{
		private CommandParam _requestParam;

		public BeforeExecuteEventArgs(CommandParam param)
		{
			Param = param;
		}

		public CommandParam Param
		{
			get
			{
				return _requestParam;
			}
			set
			{
				_requestParam = value;
			}
		}
	}

	/// <summary>
	/// AfterExecute用イベントクラス
	/// </summary>
	public class AfterExecuteEventArgs : EventArgs
	{
		private CommandParam _requestParam;
		private HttpResult _result;

		public AfterExecuteEventArgs(CommandParam param, HttpResult res)
		{
			Param = param;
			Result = res;
		}

		public CommandParam Param
		{
			get
			{
				return _requestParam;
			}
			set
			{
				_requestParam = value;
			}
		}

		public HttpResult Result
		{
			get
			{
				return _result;
			}
			set
			{
				_result = value;
			}
		}
	}

}

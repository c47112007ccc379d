/*
 * Sends a command to a device as an HTTP GET on a cgi-bin path and turns the text reply into an
 * HttpResult. Execute builds the URL from Scheme, Host, Port and the CgiName. Except for reboot,
 * it also appends the query string that CommandParam builds with ParamDelimiter and
 * ParamAssignOperator. It raises BeforeExecute, sends the request with a timeout chosen per
 * command, reads the body as UTF-8 and parses it as OK, OK:values or NG:code. Exceptions raised
 * while sending or parsing become result codes instead of escaping, and AfterExecute reports each
 * of those outcomes.
 */
using System;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Diagnostics;

namespace TOF_Simulator.HttpInterface
{
	/// <summary>
	/// HttpIf の概要の説明です。
	/// </summary>
	internal class HttpIf : IDisposable
	{
		/// <summary>
		/// Request timeout in milliseconds, used for every command except MagnetCalib, which always
		/// gets 70000 ms.
		/// </summary>
		private int _timeout;
		// スキーム区切り文字
		private const string scheme_delimiter = ":";

		// ネットワークリソース参照オペレータ
		private const string network_ref_operator = "//";

		// ポート番号区切り記号
		private const string port_delimiter = ":";
		
		// パス区切り記号
		private const string path_delimiter = "/";

		// コマンドパス
		private const string cmd_path = "cgi-bin/";

		// コマンド区切り記号
		private const string cmd_delimiter = "?";

		// ホスト名(IP)
		private string _host;

		// ポート番号
		private int _port;

		// アクセススキーム
		private string _scheme;

		// コマンドパラメータ区切り文字
		private string _paramDelimiter;

		// コマンドパラメータ代入演算子
		private string _paramAssignOperator;

		/// <summary>
		/// ホスト指定コンストラクタ
		/// 指定したホストとデフォルトのport値でオブジェクトを生成します
		/// </summary>
		public HttpIf( string host )
		{
			// Initialize runs first so that every default is set, and then the given host replaces
			// only the default host.
			Initialize();
			_host = host;
		}

		/// <summary>
		/// デフォルトコンストラクタ
		/// デフォルト(自装置扱い)のip、port値でオブジェクトを生成します
		/// </summary>
		public HttpIf()
		{
			Initialize();
		}

		/// <summary>
		/// リソースの解放
		/// </summary>
		private void ReleaseResources()
		{
		}

		private void Initialize()
		{
			_host			  = "127.0.0.1";
			// デフォルトのポート番号：80
			_port			  = 80;
			// デフォルトのタイムアウト：60s
			_timeout		  = 1000*60; 
			_scheme			  = "http";
			// These two strings are handed to CommandParam.CreateParameter, so changing them
			// changes how the query string is joined.
			_paramDelimiter   = "&";
			_paramAssignOperator = "=";
		}

		#region public プロパティ

		/// <summary>
		/// ホスト名(IP)設定用プロパティ
		/// 読み書き可能です
		/// </summary>
		public string Host
		{
			get
			{
				return _host;
			}
			set
			{
				_host = value;
			}
		}

		/// <summary>
		/// ポート番号設定用プロパティ
		/// 読み書き可能です
		/// </summary>
		public int Port
		{
			get
			{
				return _port;
			}
			set
			{
				_port = value;
			}
		}

		/// <summary>
		/// アクセススキーム設定用プロパティ
		/// 読み書き可能です
		/// </summary>
		public string Scheme
		{
			get
			{
				return _scheme;
			}
			set
			{
				_scheme = value;
			}
		}

		/// <summary>
		/// コマンドパラメータ区切り文字(連結演算子)設定用プロパティ
		/// 読み書き可能です
		/// </summary>
		public string ParamDelimiter
		{
			get
			{
				return _paramDelimiter;
			}
			set
			{
				_paramDelimiter = value;
			}
		}

		/// <summary>
		/// コマンドパラメータ代入演算子設定プロパティ
		/// 読み書き可能です
		/// </summary>
		public string ParamAssignOperator
		{
			get
			{
				return _paramAssignOperator;
			}
			set
			{
				_paramAssignOperator = value;
			}
		}  

		/// <summary>
		/// 通信タイムアウト設定プロパティ
		/// [値の範囲] ゼロおよび正
		/// 単位はms
		/// 読み書き可能です
		/// </summary>
		public int Timeout
		{
			get
			{
				return _timeout;
			}
			set
			{
				// Negative values are rejected here; zero is accepted and later passed unchanged
				// to HttpWebRequest.Timeout.
				if( value < 0 )
				{
					throw new ArgumentOutOfRangeException();
				}

				_timeout = value;
			}
		}
		#endregion
		#region public メソッド
		/// <summary>
		/// コマンドを実行する
		/// </summary>
		/// <param name="cmd">コマンドID。cgi名</param>
		/// <param name="param">コマンドに指定する引数</param>
		/// <param name="replyParam">コマンド実行結果として返却されたパラメータ。</param>
		/// <returns>通信結果ステータス</returns>
		public HttpResult Execute( CgiName cmd 
								   , CommandParam param
			, out string[] replyParam )
		{
			// An out parameter must be assigned on every path, including the exception paths; only
			// an OK reply with a colon replaces this null.
			replyParam = null;
			// コマンド送信前イベントを通知
			OnBeforeExecuteEvent( param );
			// 結果は「その他のエラー」を初期値にする
			HttpResult ret = HttpResult.OtherError;

			try
			{
				// コマンド文字列を生成
				String url;
				if( cmd == CgiName.reboot )
				{
					// 再起動コマンドはパラメータなし
					url = this.Scheme + scheme_delimiter + network_ref_operator
						+ this.Host + port_delimiter + Port.ToString() + path_delimiter + cmd_path + cmd.ToString();
				}
				else
				{
					url = this.Scheme + scheme_delimiter + network_ref_operator
						+ this.Host + port_delimiter + Port.ToString() + path_delimiter + cmd_path + cmd.ToString() + cmd_delimiter;
					// param is still read below to choose the timeout, so reboot needs a non-null
					// param as well; a failure there is caught as OtherError.
					url = url + param.CreateParameter( ParamDelimiter, ParamAssignOperator );
				}
				// Debug.WriteLine is compiled in only when DEBUG is defined, so release builds log
				// nothing here.
				Debug.WriteLine( url );														//V6.30

				#region コマンド送信、応答取得
				
				// Request生成
				HttpWebRequest req = HttpWebRequest.Create( url ) as HttpWebRequest;

				// HTTPMethod	＝ GET
				req.Method = "GET";

				// 計測の場合は70秒タイムアウト			//V1.40
				if( param.get_Parameter( ParameterKey.cmd ).Equals( CommandName.MagnetCalib ) )
				{
					// Fixed 70 s for MagnetCalib, regardless of the Timeout property.
					req.Timeout = 70000;
				}
				else
				{
					req.Timeout = this._timeout;
				}
				
				// コマンド送信と応答受信のためにResponseを生成する
				// Request.getResponseメソッドの呼び出しの際に遅延が発生する可能性がある
				HttpWebResponse res = req.GetResponse() as HttpWebResponse;
				
				Stream resStm = res.GetResponseStream();

				// The body is always decoded as UTF-8, whatever charset the response headers
				// declare.
				Encoding enc = Encoding.UTF8;

				StreamReader reader = new StreamReader( resStm, enc );

				string replyStr;
				// The finally block closes the reader, stream and response even if ReadToEnd
				// throws; that exception then reaches the catch blocks below.
				try
				{
					replyStr = reader.ReadToEnd();
				}
				finally
				{
					reader.Close();

					resStm.Close();

					res.Close();
				}

				// Abort runs only after a successful read; on an exception control jumps straight
				// to the catch blocks.
				req.Abort();
				Debug.WriteLine( replyStr );									//V6.30
				#endregion

				// 応答の解析				
				#region 応答解析

				do
				{
					#region OK|NGの前段確認
					
					// OK|NG区切り文字を探す
					int delPos = replyStr.IndexOf( ":" );

					// コマンド固有情報返却情報を区切るデリミタの確認
					char[] delimiter = new char[1];
					delimiter[0] = ':';

					// The split is on every colon: "OK:1,2" gives {"OK","1,2"}, "OK" gives {"OK"},
					// and "OK:a:b" gives three parts, which the next check rejects. Each branch
					// sets ret and then breaks out of the do/while(false).
					String[] parts = replyStr.Split( delimiter );
					
					// 第1応答文字列の分割ができない場合は不正応答
					if( parts == null )
					{
						ret = HttpResult.ReplyFormatError;
						break;
					}

					// 第1応答がOK|NGに分解できない場合は不正応答
					if( parts.Length != 1 && parts.Length != 2 )
					{
						ret = HttpResult.ReplyFormatError;
						break;
					}
					
					#endregion

					// 応答行の文字数で処理を分岐
					#region OK応答（第1応答がOK）

					if( parts[ 0 ].Equals( "OK" ) )	// 第1応答がOK
					{
						#region パラメータ応答なしのパターン	もしくは	コマンド区切り文字なしのパターン
						
						// パラメータ応答なし（コマンド応答文字列数が1、且つコマンド区切り文字なし）							
						if( parts.Length == 1  && delPos < 0 )
						{
							// パラメータ取得応答以外は正常OK応答						
							if( param.get_Parameter( ParameterKey.func ).Equals( CommandFunction.Set ) || cmd == CgiName.device_reset)
							{
								// A bare "OK" counts as success only for Set functions or
								// device_reset. Any other bare OK skips the two-part block and
								// ends as ReplyFormatError.
								ret		= HttpResult.OK;
								break;
							}
						}

						#endregion

						#region パラメータ応答ありのパターン

						// パラメータ取得以外の場合は
						if( parts.Length == 2)
						{
							// コマンド応答文字列数が2
							// コマンド固有情報返却情報の分離
							char[] dlm = new char[1];	
							// Values are not trimmed: "OK: 1, 2" yields " 1" and " 2".
							dlm[0] = ','; 

							// 返却パラメータ取得
							replyParam = parts[ 1 ].Split( dlm );
							// "OK:1,2,3" gives replyParam {"1","2","3"}, and "OK:" gives one empty
							// string. Every other outcome leaves the caller's array null.
							ret = HttpResult.OK;
							break;
						}
						// パラメータ応答なかったので異常応答
						ret = HttpResult.ReplyFormatError;
						
						#endregion
					}

					#endregion
					// 応答行の文字数で処理を分岐
					#region NG応答（第1応答がNG）

					else if( parts[ 0 ].Equals( "NG" ) ) 	// 第1応答がNG
					{
						// パラメータ応答異常（コマンド応答文字列数が2以外）
						if( parts.Length != 2 )
						{
							// "NG" with no colon lands here; "NG:" passes this check but fails the
							// parse below.
							ret = HttpResult.ReplyFormatError;
							break;
						}

						// 応答コードが数値に変換できない場合は不正応答
						int repCode;
						// Int32.TryParse allows surrounding white space and a sign, so "NG: 5"
						// parses to 5; "NG:abc" and "NG:" give ReplyFormatError.
						bool rep = Int32.TryParse( parts[ 1 ], out repCode );
						if( !rep )
						{
								ret = HttpResult.ReplyFormatError;
								break;
						}

						// 応答コードがHttpResult列挙型に定義されている値か
						bool isDef = Enum.IsDefined( typeof( HttpResult ), repCode );
						// A defined value must also be in the seventeen-code list below to be
						// returned. For example, a device sending the numeric value of
						// HttpResult.OK after NG still gets UndefinedRepCodeError.
						if( isDef )
						{
							// 定義されているエラーコードの場合はそのステータスを返却する
							if( ( repCode == (int)HttpResult.DeviceBusyError ) ||
								( repCode == (int)HttpResult.OutsideRangeError ) ||
								( repCode == (int)HttpResult.InternalError ) ||
								( repCode == (int)HttpResult.ResetIntervalError ) ||
								( repCode == (int)HttpResult.CollectionModeError ) ||
								( repCode == (int)HttpResult.OptionalDataError ) ||
								( repCode == (int)HttpResult.EcmGetError ) ||
								( repCode == (int)HttpResult.EcmSetError ) ||
								( repCode == (int)HttpResult.AdMeasureError ) ||
								( repCode == (int)HttpResult.ApdThermistorError ) ||
								( repCode == (int)HttpResult.Vref2kV0Error) ||
								( repCode == (int)HttpResult.Vref2kV100Error) ||
								( repCode == (int)HttpResult.AdcOverflowError) ||
								( repCode == (int)HttpResult.Adc20mAError) ||
								( repCode == (int)HttpResult.Adc4kV100Error) ||
								( repCode == (int)HttpResult.MagnetCoilExcited) ||
								( repCode == (int)HttpResult.MagnetCoilReleased)
							   )
							{
								// 応答パラメータに対してステータスを設定する
								ret		= (HttpResult)repCode;	
								break;
							}
							else
							{
								// それ以外は定義されていないので異常
								ret		= HttpResult.UndefinedRepCodeError;	
								break;
							}
						}
						else
						{
							// 定義されていないので異常
							ret		= HttpResult.UndefinedRepCodeError;	
							break;
						}
					}

					#endregion
					// 応答行の文字数で処理を分岐
					#region 不正応答

						// OK,NG以外の文字列で始まる文字列は異正常コードとして返却する
					else
					{
						// Matching is case-sensitive, so "ok", "Ng" and an empty body all end
						// here.
						ret = HttpResult.ReplyFormatError;
						break;
					}

					#endregion
				} while(false);

				#endregion
			}
			// 前段の通信処理にて通信エラー疑いの例外は、通信エラーとして返却する
			#region 通信エラー例外発生時、その他例外発生時

			catch( WebException ) 
			{
				// GetResponse throws WebException for connection failures, timeouts and
				// non-success HTTP statuses; all of these map to AccessError.
				ret = HttpResult.AccessError;
			}
			catch( Exception )
			{
				// Catches everything else, for example a NullReferenceException when a Scheme
				// other than http or https makes the "as HttpWebRequest" cast yield null.
				ret = HttpResult.OtherError;
			}
			finally
			{
				// コマンド送信完了イベントを通知
				AfterExecuteEventArgs arg = new AfterExecuteEventArgs( param, ret );
				// Runs after every outcome inside the try, carrying the final ret. BeforeExecute
				// is raised before the try, so an exception from its handlers leaves Execute
				// without this event.
				if( AfterExecute != null )
				{
					AfterExecute( this, arg );
				}
			}
			#endregion

			// コマンド固有パラメータ以外の返却情報を返却する
			return ret;
		}

		/// <summary>
		/// リソースを解放する
		/// </summary>
		public void Dispose()
		{
			// Calls Dispose(true) and then suppresses finalization for this object.
			Dispose( true );
			GC.SuppressFinalize( this );
		}
		#endregion
		#region protected メソッド

		/// <summary>
		/// リソースを解放する
		/// </summary>
		/// <param name="disposing">明示的な解放の場合はtrue</param>
		protected virtual void Dispose( bool disposing )
		{
			// ReleaseResources runs only on an explicit Dispose() call, not when disposing is
			// false.
			if( disposing )
			{
				ReleaseResources();
			}
		}
		#endregion
		#region public イベント

		/// <summary>
		/// コマンド送信前イベントハンドラ登録、解除用イベント
		/// </summary>
		public event BeforeExecuteEventHandler BeforeExecute;

		/// <summary>
		/// コマンド送信後イベントハンドラ登録、解除用イベント
		/// </summary>
		public event AfterExecuteEventHandler AfterExecute;

		/// <summary>
		/// コマンド送信前イベントの通知
		/// </summary>
		/// <param name="param">送信するコマンドの送信関連情報</param>
		protected void OnBeforeExecuteEvent( CommandParam param )
		{
			// Handlers receive the same CommandParam instance that Execute then uses to build the
			// URL.
			BeforeExecuteEventArgs arg = new BeforeExecuteEventArgs( param );

			if ( BeforeExecute != null )
			{
				BeforeExecute( this, arg );
			}
		}

		/// <summary>
		/// コマンド送信後イベントの通知
		/// </summary>
		/// <param name="param">送信したコマンドの送信関連情報</param>
		/// <param name="res">送信したコマンドの通信結果</param>
		protected void OnAfterExecuteEvent( CommandParam param, HttpResult res )
		{
			// Raises AfterExecute with the given result; Execute's finally block builds and raises
			// the same arguments inline.
			AfterExecuteEventArgs arg = new AfterExecuteEventArgs( param, res );

			if ( AfterExecute != null )
			{
				AfterExecute( this, arg );
			}
		}
		#endregion
	}
}

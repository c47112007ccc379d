/*
 * Holds one frame of TOF image data as a byte grid and converts it for display, export and
 * measurement. SetDistanceData works out the downscale from a received buffer's length,
 * reallocates the grid when the size changes, and copies in the image rows that follow a prefix of
 * `scale` rows. GetImage, GetRawData, GetCsvData and the statistics methods then read that grid
 * back. SetDistanceData, GetRawData, GetCsvData and GetDistanceHeader bracket their work with
 * NkApi.Claim() and clearing NkApi.SData. The static Coef and the static 3×65536 colour table
 * built by CreateColorTable are shared by every instance.
 */
using System;

namespace TOF_Simulator 
{
	///*****************************************************************
	/// <summary>
	/// TOF 距離画像データを取り扱うクラス
	/// </summary>
	//*****************************************************************
	public class DistanceData : IDisposable
	{
		///*****************************************************************
		/// <summary>ダウンスケール倍率指定</summary>
		//*****************************************************************
		public enum DownScaleMode
		{
			/// <summary>
			/// Each value except Unkown divides the 640×480 maximum and also gives how many prefix
			/// rows come before the image in a received frame; for example, DownScaleMode4 gives a
			/// 160×120 image after 4 prefix rows.
			/// </summary>
			DownScaleModeUnkown = -1,
			DownScaleMode1 = 1,		// ダウンスケールしない
			DownScaleMode2 = 2,
			DownScaleMode4 = 4,
			DownScaleMode8	= 8,
			DownScaleMode10 = 10,
			DownScaleMode16 = 16,
			DownScaleMode20 = 20
		};

		// 固定
		public const int WidthMax = 640;
		public const int HeightMax = 480;
		
		/// <summary>
		/// Static, so changing it rescales the distance conversions of every instance at once.
		/// </summary>
		static public int Coef = 2;
		
		
		/// <summary>
		/// データ取得時のヘッダ情報クラス
		/// </summary>
		public class DISTANCE_HEADER
		{
			/// <summary>
			/// Filled field by field by GetDistanceHeader from fixed big-endian byte offsets in a
			/// received buffer.
			/// </summary>
			public OutputMode outputMode;
			public Int32 compression;
			public Int32 distanceMode;
			public Int32 dataSize;
			public readonly FRAME_TIMESTAMP ts = new FRAME_TIMESTAMP(); 
			public readonly IMAGE_HEADER Image1 = new IMAGE_HEADER();
			public readonly IMAGE_HEADER Image2 = new IMAGE_HEADER();
		};

		// ヘッダ情報で使用される構造体
		public class FRAME_TIMESTAMP 
		{
			public UInt16 year;
			public UInt16 month;
			public UInt16 dayofweek;
			public UInt16 day;
			public UInt16 hour;
			public UInt16 minute;
			public UInt16 second;
			public UInt16 msecond;
		};
		
		public class IMAGE_HEADER {
			public Int32 width;
			public Int32 height;
			public Int32 pixel;
			public DataType dataType;
			public Int32 dataSize;
		};
		
		/// <summary>
		/// Copies mode, downscale, grid, output mode and header bytes from the source. Thresholds
		/// and colour-channel count are not copied; they come from Initialize, so the copy always
		/// starts at Upper 254 and Lower 0.
		/// </summary>
		public DistanceData(DistanceData data)
		{
			Initialize(data._mode);
			this._mode = data._mode;
			this.DownScale = data._downscale;
			_distanceData = new Byte[data._distanceData.GetLength(0), data._distanceData.GetLength(1)];
			// Array.Copy treats both two-dimensional arrays as flat runs of the same length, so
			// the whole grid is copied in one call.
			Array.Copy(data._distanceData, 0, _distanceData, 0, _distanceData.Length);
			_output = data._output;
			_distancehead = new Byte[data._distancehead.GetLength(0)];
			Array.Copy(data._distancehead, 0, _distancehead, 0, _distancehead.Length);
		}

		///*****************************************************************
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="mode">DataType</param>
		/// <param name="output">OutputMode</param>
		//*****************************************************************
		public DistanceData(DataType mode, OutputMode output)
		{ 
			Initialize(mode, output);
		}
		

		///*****************************************************************
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="mode">DataType</param>
		//*****************************************************************
		public DistanceData(DataType mode)
		{
			Initialize(mode);
		}
		
		///*****************************************************************
		/// <summary>
		/// コンストラクタ
		/// </summary>
		//*****************************************************************
		public DistanceData()
		{
		}
		
		/// <summary>ヘッダ情報が入っているインスタンスを取得</summary>
		public readonly DISTANCE_HEADER _distanceHeader = new DISTANCE_HEADER();
		
		/// <summary>GetImage()/GetRawData()/banckupで使用するメモリ兼GUIの画像表示に使用する</summary>
		public Byte[,] _distanceData;

		/// <summary>GetRawData()専用のヘッダ部分、header=640byte</summary>
		public Byte[] _distancehead;

		/// <summary>DataType,DownScaleMode,Resolution, ColorMap, OutputModeの内容を含むコンテナ</summary>
		private DataType _mode;
		/// <summary>
		/// Setting this through the DownScale property also recomputes _width and _height; writing
		/// the field directly would leave them stale.
		/// </summary>
		private DownScaleMode _downscale;
		private Int32 _width;
		private Int32 _height;
		private Byte	_upperThreshold;
		private Byte	_lowerThreshold;
		private Int32 _colorChannel;
		private OutputMode _output;
		
		/// <summary>
		/// Row = colour channel (0..2) and column = raw value; one table shared by all instances
		/// and returned as-is by Map.
		/// </summary>
		static private Byte[,] _colorTable = new Byte[3, 65536];

		///***************************************************************
		/// <summary>
		/// AppData(各種パラメータ)の取得
		/// </summary>
		///***************************************************************
		public DataType Mode { get { return _mode; } }
		
		// NkADConfigのスケールパラメータと、DistanceData.DownScaleModeの整合性は
		// とらないように
		private DownScaleMode DownScale
		{ 
			get { return _downscale; }
			set 
			{ 
				_downscale = value;

				// Unkown is stored but leaves _width and _height as they were, because dividing by
				// -1 would give negative sizes.
				if(value != DownScaleMode.DownScaleModeUnkown)
				{
					// Example: DownScaleMode10 gives 640/10 = 64 wide and 480/10 = 48 high.
					_width = WidthMax / (int)value;
					_height = HeightMax / (int)value;
				}
			}
		}
		public Int32 Width { get { return _width; } }
		public Int32 Height { get { return _height; } }
		public Byte UpperThreshold {	
			get { return _upperThreshold; } 
			set 
			{ 
				// The two setters enforce Lower ≤ Upper against the current other value, so
				// raising both past the current upper needs Upper set first, and lowering both
				// needs Lower set first.
				if (_lowerThreshold > value) 
				{
					throw new ArgumentOutOfRangeException("UpperThresholdはLowerThreshold以上の値を指定して下さい");
				}
				_upperThreshold = value; }	}
		public Byte LowerThreshold {	
			get { return _lowerThreshold; } 
			set 
			{ 
				if (_upperThreshold < value) 
				{
					throw new ArgumentOutOfRangeException("LowerThresholdはUpperThreshold以下の値を指定して下さい");
				}
				_lowerThreshold = value; 
			}	
		}

		///*****************************************************************
		/// <summary>
		/// GetDistanceData()で受け取ったデータのうち、距離データだけを返す
		/// </summary>
		/// <param name="x">相対座標x</param>
		/// <param name="y">相対座標y</param>
		/// <returns>距離データ</returns>
		//*****************************************************************
		[System.Runtime.CompilerServices.IndexerName("Data")]
		public ushort this[int x, int y]
		{
			// The public order is (x, y) but the grid is stored row-major as [row, column], so the
			// arguments swap; the byte widens to ushort.
			get { return _distanceData[y, x]; }
		}

		///*****************************************************************
		/// <summary>
		/// 距離データ配列
		/// </summary>
		///*****************************************************************
		public Byte[,] DataArray { get { return _distanceData; } }
		
		///*****************************************************************
		/// <summary>
		/// カラーマップを返す
		/// </summary>
		///*****************************************************************
		public Byte[,] Map { get { return _colorTable; } }
		
		///*****************************************************************
		/// <summary>
		/// 距離データ出力モードを返す
		/// </summary>
		///*****************************************************************
		public OutputMode Output { get { return _output; } }
				
		///*****************************************************************
		/// <summary>
		/// ヘッダーを返す
		/// </summary>
		///*****************************************************************
		public Byte[] HeadArray { get { return _distancehead; } }
		
		///*****************************************************************
		/// <summary>
		/// 距離データをセットし、DistanceDataを更新する
		/// </summary>
		/// <param name="data">TOFモジュールから入力された距離データ</param>
		/// <param name="length">dataのBytes</param>
		//*****************************************************************
		public void SetDistanceData(Byte[] data, Int32 length)
		{
			// 排他制御開始
			// NkApi.Claim waits in 1 ms steps until no other caller holds SData, then checks and
			// sets it in one step. Every method that touches the buffers follows this pattern and
			// must clear SData before it returns.
			NkApi.Claim();

			// データ受信
			if ( (length != 0) && (data.Length >= length) )
			{	
				// Reallocation happens only when the byte count changes; same-sized frames
				// overwrite the existing grid in place.
				if(length != _distanceData.Length)
				{
					DownScaleMode recv_scale = GetDownScaleMode(length);
				
					if( recv_scale == DistanceData.DownScaleMode.DownScaleModeUnkown)
					{
						NkApi.SData = false;
						// Like every explicit throw in this method, this clears SData first so the
						// claim is not left held.
						throw new System.ArgumentException("入力データサイズが既定ではありません");
					}

					//配列再生成
					DownScale = recv_scale;
					// The grid keeps the prefix rows in its size: for scale 4 it is (4 + 120) ×
					// 160 = 19840 bytes, the same count GetDownScaleMode matches.
					_distanceData = new Byte[(int)_downscale + _height, _width];
				}

				Int32 rowlen = _width;
				Int32 roww = _height;
				Int32 rowd = (Int32)_downscale;
				Int32 rows = 0;

				if(_output == OutputMode.OutputModeSingle)
				{
					// The 640 bytes copied here are exactly the prefix rows for every mode,
					// because scale × (640 / scale) = 640; for example, 4 rows × 160 = 640.
					for(Int32 i=0; i<WidthMax; i++)
					{
						_distancehead[i] = data[i];
					}
				}
					
				// Byte 4 is the output-mode field, the same byte GetDistanceHeader reads. A value
				// of OutputModeDual (2) in dual mode means two images are stacked, and only the
				// second one is copied.
				if(((OutputMode)data[4] == OutputMode.OutputModeDual) && (_output == OutputMode.OutputModeDual))
				{
					// In dual mode the loop starts after the first image: for scale 4, rows = 120
					// and roww = 240, so source rows 124..243 are copied.
					rows = roww;
					roww = _height * 2;
				}

				// If the buffer is shorter than prefix plus image rows, nothing is copied, but the
				// frame flag below is still set.
				if((rowd+roww)*rowlen <= data.Length)
				{
					switch (_mode)
					{
						case DataType.DataTypeDepth:
						case DataType.DataTypeMotion:
						case DataType.DataTypeBackground:
						case DataType.DataTypeIr:
							break;
						default:
							NkApi.SData = false;
							throw new System.InvalidOperationException("DataTypeがUnknown時以外は未考慮");
					}
					
					// dsty removes both the prefix and any skipped first image. Example for single
					// mode at scale 4: source rows 4..123 land in grid rows 0..119, each read from
					// offset srcy × 160.
					for (Int32 srcy = rows + rowd; srcy < rowd + roww; srcy++)
					{
						Int32 srcoffset = srcy * rowlen;
						Int32 dsty = srcy - rows - rowd;
						
						for (Int32 srcx = 0; srcx < rowlen; srcx++)
						{
							_distanceData[dsty, srcx] = data[srcoffset + srcx];
						}
					}
				}

				// Runs after the copy, while the claim is still held.
				NkApi.SetFrameFlag(1);

				// 排他制御終了
				NkApi.SData = false;
			}
			else
			{
				NkApi.SData = false;
				throw new System.ArgumentException("距離データ数は1以上かつdata長以下を指定して下さい");
			}
		}

		///*****************************************************************
		/// <summary>
		/// PictureBoxの入力データを左上座標からセットしていく
		/// </summary>
		///*****************************************************************
		public Byte[] GetImage()
		{
			Int32 imgWidth = _width;
			Int32 imgHeight = _height;
			// Three bytes per pixel for Depth, Motion and Background, and one otherwise, as set by
			// Initialize.
			Byte[] imageData = new Byte[_colorChannel * imgHeight * imgWidth];
			
			switch (_mode)
			{
				default:			
				{
					for (Int32 y = 0; y < imgHeight; y++)
					{
						for (Int32 x = 0; x < imgWidth; x++)
						{
							// Single-channel modes copy the raw byte straight into a row-major
							// image without colour mapping.
							imageData[y * imgWidth + x] = _distanceData[y, x];
						}
					}

					break;
				}
				
				case DataType.DataTypeDepth:
				case DataType.DataTypeMotion:
				case DataType.DataTypeBackground:
				{
					
					for (Int32 srcy = 0; srcy < imgHeight; srcy++)
					{
						for (Int32 srcx = 0; srcx < imgWidth; srcx++)
						{
							for (Int32 col = 0; col < _colorChannel; col++)
							{
								// Because grid values are bytes, only columns 0..255 of the colour
								// table are ever looked up here. Example: pixel (2, 1) in a
								// 160-wide image writes indices 3 × 162 + col, that is 486..488.
								imageData[_colorChannel * (srcy * imgWidth + srcx) + col] = _colorTable[col, _distanceData[srcy, srcx]];
							}
						}
					}
					break;
				}
			}
			return imageData;
		}

		///*****************************************************************
		/// <summary>
		/// RAWデータを取得する
		/// </summary>
		///*****************************************************************
		public Byte[] GetRawData()
		{
			// 排他制御開始
			NkApi.Claim();

			// RAWデータ取得
			Int32 		rowlength = _width;
			Byte[] rawData = null;
			Int32		rowheight = _height;
			
			switch (_mode)
			{		
				case DataType.DataTypeDepth:
				case DataType.DataTypeMotion:
				case DataType.DataTypeBackground:
				case DataType.DataTypeIr:
				{
					// Only the image rows are read; the prefix rows that also sit in the grid are
					// left out.
					rawData = new Byte[rowheight * rowlength];

					for (Int32 y = 0; y < rowheight; y++)
					{
						for (Int32 x = 0; x < rowlength; x++)
						{
							rawData[y * rowlength + x]  = _distanceData[y, x];
						}
					}
					break;
				}
				
				default:
				break;
			}

			Byte[] head;
		
			// SIFMのみはヘッダ部分付加
			if(_output == OutputMode.OutputModeSingle)
			{
				head = new Byte[WidthMax];

				for(Int32 i=0; i < WidthMax; i++)
				{
					head[i] = _distancehead[i];
				}
				// In single-output mode, the result is the 640 header bytes saved by
				// SetDistanceData, followed by width × height image bytes.
				Byte[] RetData = new Byte[head.Length + rawData.Length];
				head.CopyTo(RetData, 0);
				rawData.CopyTo(RetData, head.Length);

				// 排他制御終了
				NkApi.SData = false;

				return RetData;
			}
			else
			{
				Byte[] RetData = new Byte[rawData.Length];
				rawData.CopyTo(RetData, 0);

				// 排他制御終了
				NkApi.SData = false;

				return RetData;
			}
		}

		///*****************************************************************
		/// <summary>
		/// CSVデータを取得する
		/// </summary>
		///*****************************************************************
		public System.IO.StreamWriter GetCsvData(System.IO.StreamWriter sw)
		{
			int		iColumns = _width;
			int		iRows	 = _height;
			byte	iDataByte;

			// 排他制御開始
			NkApi.Claim();
			
			switch (_mode)
			{		
				case DataType.DataTypeDepth:
				case DataType.DataTypeMotion:
				case DataType.DataTypeBackground:
				case DataType.DataTypeIr:
				{
					// Writes one text line per image row, with a comma after every value,
					// including the last one.
					for (int iR = 0; iR < iRows; iR++)
					{
						for (int iC = 0; iC < iColumns; iC++)
						{
							iDataByte = _distanceData[iR, iC];
							sw.Write(iDataByte.ToString() + ",");
						}
						sw.WriteLine();
					}
					break;
				}
				
				default:
				break;
			}
			// 排他制御終了

			NkApi.SData = false;

			return sw;

		}


		///*****************************************************************
		/// <summary>
		/// 16bit距離データを取得する．IR画像出力にも使用
		/// </summary>
		///*****************************************************************
		public UInt16[] GetIr16BitShiftData()
		{
			Int32 			rowlength = _width;
			Int32				rowheight = _height;
			UInt16[]	shiftData = new UInt16[rowheight * rowlength];

			for(Int32 y=0; y < rowheight; y++)
			{
				for(Int32 x=0; x < rowlength; x++)
				{
					// Puts the 8-bit value in the high byte; for example, 0x7F becomes 0x7F00. The
					// mask changes nothing after a shift of one byte.
					shiftData[y * rowlength + x] = (UInt16)(((UInt32)(_distanceData[y, x]) << 8) & 0xFF00);
				}
			}

			return shiftData;
		}

		///*****************************************************************
		/// <summary>
		/// 距離データを距離値に変換する
		/// </summary>
		/// <param name="depth">データ</param>
		/// <returns>距離値</returns>
		//*****************************************************************
		public double CalculateDistance(double depth)
		{
			// Values above UpperThreshold are treated as invalid and give NaN instead of a
			// distance.
			if (depth > UpperThreshold)
			{
				return double.NaN;
			}

			// Linear scale with no offset: with Coef 2, a depth of 127 gives 2 × 127 ×
			// 3330.69420838 / 254 = 3330.69420838.
			return Coef * (depth * 3330.69420838) / 254.0;
		}
		
		///*****************************************************************
		/// <summary>
		/// 距離データを距離値に変換する
		/// </summary>
		/// <param name="depth">データ</param>
		/// <returns>距離値</returns>
		//*****************************************************************
		public double CalculateDistance(UInt16 depth)
		{
			if (depth > UpperThreshold)
			{
				return double.NaN;
			}

			return Coef * ((uint)depth * 3330.69420838) / 254.0;
		}
		
		///*****************************************************************
		/// <summary>
		/// 画像座標を指定して距離データ距離値に変換する
		/// </summary>
		/// <param name="x">x座標</param>
		/// <param name="y">y座標</param>
		/// <returns>距離値</returns>
		//*****************************************************************
		public double CalculateDistance(int x, int y)
		{
			// Reads the grid row-major, so y picks the row, as in the indexer.
			return CalculateDistance((UInt16)_distanceData[y, x]);
		}

		///*****************************************************************
		/// <summary>
		/// 指定された距離値から距離データを返す
		/// </summary>
		/// <param name="dist">距離値</param>
		/// <returns>距離データ</returns>
		//*****************************************************************
		public UInt16 DistanceToDepthData(double dist)
		{
			// Inverse of CalculateDistance: with Coef 2, 3330.69420838 gives back 127. Negative
			// results return 0, and fractions are cut off by the cast.
			double depth = dist * 254.0 / (Coef * 3330.69420838);

			if (depth < 0.0)
			{
				return 0;
			}
			// Clamps at the top of the UInt16 range so the cast below cannot wrap.
			if ((int)depth > 65535)
			{
				return 65535;
			}
			return  (UInt16)((UInt32)depth & 0xFFFF);
		}

		///*****************************************************************
		/// <summary>
		/// 距離データを距離値に変換する
		/// </summary>
		/// <param name="depth">データ</param>
		/// <returns>距離値</returns>
		//*****************************************************************
		public double CalculateDistanceOffset(UInt16 depth)
		{
			// Only 65535 is rejected; unlike CalculateDistance, UpperThreshold plays no part here.
			if (depth > 65534U)
			{
				return double.NaN;
			}

			// Same form as CalculateDistance with 65534 as divisor; with Coef 2, depth 32767 gives
			// 3330.69420838.
			return Coef * ((uint)depth * 3330.69420838) / 65534.0;
		}

		///*****************************************************************
		/// <summary>
		/// 指定された距離値から距離データを返す
		/// </summary>
		/// <param name="dist">距離値</param>
		/// <returns>距離データ</returns>
		//*****************************************************************
		public UInt16 DistanceToDepthDataOffset(double dist)
		{
			// Inverse of CalculateDistanceOffset, clamped to 0..65535 in the same way as
			// DistanceToDepthData.
			double depth = dist * 65534.0 / (Coef * 3330.69420838);

			if (depth < 0.0)
			{
				return 0;
			}
			if ((int)depth > 65535)
			{
				return 65535;
			}
			return  (UInt16)((UInt32)depth & 0xFFFF);
		}

		///*****************************************************************
		/// <summary>
		/// 距離データから平均値と標準偏差を計算する
		/// </summary>
		/// <param name="x">左上x</param>
		/// <param name="y">左上y</param>
		/// <param name="width">幅</param>
		/// <param name="height">高さ</param>
		/// <param name="m">平均値渡し用変数</param>
		/// <param name="sd">標準偏差渡し用</param>
		/// <returns>有効データ数</returns>
		//*****************************************************************
		public int CalculateAveSD(int x, int y, int width, int height, ref double m, ref double sd)
		{
			// Mean and deviation are computed in raw units over values inside [LowerThreshold,
			// UpperThreshold]. If none qualify, the method returns 0, m is NaN and sd keeps the
			// caller's value.
			int validDataCount = CalculateAverage(x, y, width, height, out m);
			
			if (validDataCount == 0)
			{
				return 0;
			}
			
			validDataCount = CalculateStandardDeviation(x, y, width, height, m, out sd);

			// Only Depth mode converts to distances. Because the conversion is linear with no
			// offset, scaling sd the same way as the mean stays valid; for example, raw values 10
			// and 20 give a mean of 15 and an sd of 5 before conversion.
			if (validDataCount != 0 && _mode == DataType.DataTypeDepth)
			{
				m = CalculateDistance(m);
				sd = CalculateDistance(sd);
			}
			return validDataCount;
		}
		
		///*****************************************************************
		/// <summary>
		/// 生成するカラーマップの開始点と幅を指定してカラーマップを生成する
		/// </summary>
		/// <param name="scaleMin">生成するスケールの開始値</param>
		/// <param name="scaleRange">生成するスケールの幅</param>
		//*****************************************************************
		public void CreateColorTable(ushort scaleMin, ushort scaleRange)
		{
			double h;
			// Keeps the coloured band inside the table: scaleMin 65000 with range 1000 becomes
			// range 535.
			if (scaleMin + scaleRange > 0xFFFF)
			{
				scaleRange = (UInt16)(0xFFFF - scaleMin);
			}

			// h is a quarter of the band, so d runs from 0 up to just under 1020, split into four
			// 255-step segments.
			h = scaleRange * .25;

			// マップ開始から着色までの空間を白で塗りつぶし
			for (int i = 0; i < scaleMin; i++)
			{
				// Values below the band are white on all three channels.
				_colorTable[0, i] = 255;
				_colorTable[1, i] = 255;
				_colorTable[2, i] = 255;
			}
			// マップ生成
			for (int i = scaleMin; i < scaleRange + scaleMin; i++)
			{
				// Example with scaleMin 0 and range 1000: h = 250, and i = 500 gives d = 510,
				// which lands in the third segment with channel values (0, 255, 0).
				int d = (int)((i - scaleMin) * 255 / h);
				// RGB = (255, 0, 0) ～ (255, 255, 0)
				if (d < 255)
				{
					byte g = (byte)(d);
					_colorTable[0, i] = 0;
					_colorTable[1, i] = g;
					_colorTable[2, i] = 255;
					continue;
				}
				// RGB = (255, 255, 0) ～ (0, 255, 0)
				if (d < 510)
				{
					byte r = (byte)(d - 255);
					_colorTable[0, i] = 0;
					_colorTable[1, i] = 255;
					_colorTable[2, i] = (byte)(255 - r);
					continue;
				}
				// RGB = (0, 255, 0) ～ (0, 255, 255)
				if (d < 765)
				{
					byte 	b = (byte)(d - 510);
					_colorTable[0, i] = b;
					_colorTable[1, i] = 255;
					_colorTable[2, i] = 0;
					continue;
				}
				// RGB = (0, 255, 255) ～ (0, 0, 255)
				if (d < 1020)
				{
					byte g = (byte)(d - 765);
					_colorTable[0, i] = 255;
					_colorTable[1, i] = (byte)(255 - g);
					_colorTable[2, i] = 0;
					continue;
				}

				// d >= 1020
				_colorTable[0, i] = 0;
				_colorTable[1, i] = 0;
				_colorTable[2, i] = 0;
			}

			// scaleMin + scaleRange を越える値を黒で塗りつぶし
			for (int i = scaleRange + scaleMin; i < _colorTable.GetLength(1); i++)
			{
				// Values at or above scaleMin + scaleRange are black.
				_colorTable[0, i] = 0;
				_colorTable[1, i] = 0;
				_colorTable[2, i] = 0;
			}
		}

		///*****************************************************************
		/// <summary>
		/// TOFからの距離データからヘッダー情報を取得、格納する
		/// </summary>
		/// <param name="data">距離データ</param>
		/// <param name="header">ヘッダ情報</param>
		//*****************************************************************
		public void GetDistanceHeader(Byte[] data, DISTANCE_HEADER header)
		{
			// 排他制御開始
			NkApi.Claim();

			// Every offset read below lies under 640, so this length check covers all of them.
			if (data.Length < WidthMax)
			{
				NkApi.SData = false;
				throw new System.ArgumentException("距離データは1以上を指定して下さい");
			}

			header.outputMode = (OutputMode)data[4];
			header.compression = data[5];
			header.distanceMode = data[6];
			// Multi-byte fields are big-endian; for example, bytes 00 00 01 E0 give 480.
			header.dataSize = data[12] << 24 | data[13] << 16 | data[14] << 8| data[15];
			// Timestamp parts are 16-bit big-endian pairs starting at offset 32.
			header.ts.year = (ushort)(data[32] << 8 | data[33]);
			header.ts.month = (ushort)(data[34] << 8 | data[35]);
			header.ts.dayofweek = (ushort)(data[36] << 8 | data[37]);
			header.ts.day = (ushort)(data[38] << 8 | data[39]);
			header.ts.hour = (ushort)(data[40] << 8 | data[41]);
			header.ts.minute = (ushort)(data[42] << 8 | data[43]);
			header.ts.second = (ushort)(data[44] << 8 | data[45]);
			header.ts.msecond = (ushort)(data[46] << 8 | data[47]);
			// Image1 fields start at offset 128 and Image2 fields at offset 192, with the same
			// layout.
			header.Image1.width = data[128] << 24 | data[129] << 16 | data[130] << 8 | data[131];
			header.Image1.height = data[132] << 24 | data[133] << 16 | data[134] << 8 | data[135];
			header.Image1.pixel = data[136];
			header.Image1.dataType = (DataType)data[137];
			header.Image1.dataSize = data[140] << 24 | data[141] << 16 | data[142] << 8 | data[143];
			header.Image2.width= data[192] << 24 | data[193] << 16 | data[194] << 8 | data[195];
			header.Image2.height = data[196] << 24 | data[197] << 16 | data[198] << 8 | data[199];
			header.Image2.pixel = data[200];
			header.Image2.dataType = (DataType)data[201];
			header.Image2.dataSize = data[204] << 24 | data[205] << 16 | data[206] << 8 | data[207];

			// 排他制御終了
			NkApi.SData = false;
		}

		///*****************************************************************
		/// <summary>
		/// 各種パラメータを初期化 コンストラクタでの呼び出し用
		/// </summary>
		/// <param name="mode"></param>
		/// <param name="output"></param>
		//*****************************************************************
		private void Initialize(DataType mode, OutputMode output)
		{
			if (mode == DataType.DataTypeUnknown)
			{
				throw new ArgumentOutOfRangeException("コンストラクタの引数として指定しないでください");
			}

			_mode = mode;
			// Every instance starts at full size, 640×480 with a grid of [481, 640];
			// SetDistanceData resizes it later from the frame length.
			DownScale = DownScaleMode.DownScaleMode1; 
			_distanceData = new Byte[_height + (int)_downscale, _width];

			switch (_mode)
			{
				case DataType.DataTypeDepth:
				case DataType.DataTypeMotion:
				case DataType.DataTypeBackground:
				{
					// Upper is set before Lower; with both starting at 0, each setter's check
					// passes.
					UpperThreshold = 254;
					LowerThreshold = 0;					
					_colorChannel = 3;
					break;
				}

				default:
				{
					UpperThreshold = 254;
					LowerThreshold = 0;
					_colorChannel = 1;
					break;
				}
			}
			
			_output = output;
			// Only this overload allocates the 640-byte header buffer that SetDistanceData and
			// GetRawData use in single-output mode.
			_distancehead = new Byte[WidthMax];
		}

		///*****************************************************************
		/// <summary>
		/// 各種パラメータを初期化 コンストラクタでの呼び出し用
		/// </summary>
		/// <param name="mode"></param>
		//*****************************************************************
		private void Initialize(DataType mode)
		{
			if (mode == DataType.DataTypeUnknown)
			{
				throw new ArgumentOutOfRangeException("コンストラクタの引数として指定しないでください");
			}

			_mode = mode;
			DownScale = DownScaleMode.DownScaleMode1; 
			_distanceData = new Byte[_height + (int)_downscale, _width];

			// Depth, Motion and Background get three colour channels here, as in GetImage.
			if (_mode == DataType.DataTypeDepth || _mode == DataType.DataTypeMotion || _mode == DataType.DataTypeBackground)
			{
				UpperThreshold = 254;
				LowerThreshold = 0;
				_colorChannel = 3;
			}
			else
			{
				UpperThreshold = 254;
				LowerThreshold = 0;
				_colorChannel = 1;
			}
		}



		///*****************************************************************
		/// <summary>
		/// 指定領域の距離平均値を算出する。戻り値は距離データ数
		/// </summary>
		/// <param name="x">左上x</param>
		/// <param name="y">左上y</param>
		/// <param name="width">幅</param>
		/// <param name="height">高さ</param>
		/// <param name="m">平均値受け渡し</param>
		/// <returns>距離データ数</returns>
		//*****************************************************************
		private int CalculateAverage(int x, int y, int width, int height, out double m)
		{
			// The region must lie fully inside the image; the prefix rows are not addressable
			// through this check.
			if ((x < 0) || (y < 0) || (x + width > _width) || (y + height > _height))
			{
				throw new ArgumentOutOfRangeException("指定領域が画像サイズを超えています");			
			}

			int validDataCount = 0;
			double total = 0;
			for (int dy = 0; dy < height; dy++)
			{
				for (int dx = 0; dx < width; dx++)
				{
					// Only values inside [LowerThreshold, UpperThreshold] are counted; the rest
					// are skipped rather than clamped.
					UInt16 depth = _distanceData[dy + y, dx + x];

					if (depth <= UpperThreshold && depth >= LowerThreshold) //<-通常
					{
						total += depth;
						validDataCount++;
					}
				}
			}
			// NaN signals an empty region to the caller; CalculateAveSD stops on the zero count
			// before the deviation step.
			m = (validDataCount != 0) ? total / validDataCount : double.NaN;

			return validDataCount;
		}

		///*****************************************************************
		/// <summary>
		/// 指定領域の標準偏差を算出する。戻り値は距離データ数
		/// </summary>
		/// <param name="x">左上ｘ</param>
		/// <param name="y">左上y</param>
		/// <param name="width">幅</param>
		/// <param name="height">高さ</param>
		/// <param name="m">平均値渡し用変数</param>
		/// <param name="sd">標準偏差渡し用</param>
		/// <returns>距離データ数</returns>
		//*****************************************************************
		private int CalculateStandardDeviation(int x, int y, int width, int height, double m, out double sd)
		{
			if ((x < 0) || (y < 0) || (x + width > _width) || (y + height > _height))
			{
				throw new ArgumentOutOfRangeException("指定領域が画像サイズを超えています");
			}
			// Needs the mean from CalculateAverage; a NaN mean from an empty region throws here.
			if ((double.IsInfinity(m)) || (double.IsNaN(m)))
			{
				throw new ArgumentOutOfRangeException("平均値が有効な値ではありません");
			}
			
			int validDataCount = 0;
			double total = 0;
			for (int dx = 0; dx < width; dx++)
			{
				for (int dy = 0; dy < height; dy++)
				{
					UInt16 depth = _distanceData[dy + y, dx + x];

					if (depth <= UpperThreshold && depth >= LowerThreshold) //<-通常
					{
						double diff = depth - m;

						total += diff*diff;
						validDataCount++;
					}
				}
			}
			// Divides by n rather than n − 1, which gives the population standard deviation.
			sd = (validDataCount != 0) ? Math.Sqrt(total / validDataCount) : double.NaN;

			return validDataCount;
		}

		///*****************************************************************
		/// <summary>
		/// 距離画像データから認識された解像度情報を取得しDownscale情報を返す。
		/// </summary>
		/// <param name="data_num">距離画像データ数</param>
		/// <returns>DownScaleMode</returns>
		//*****************************************************************
		private DownScaleMode GetDownScaleMode(Int32 data_num)
		{
			// データ数 = (ダウンスケール倍率 + 高さ) * 幅
			switch (data_num)
			{
				// Each case is (scale prefix rows + image rows) × width. Full size is 481 × 640 =
				// 307840 bytes.
				case (1 + 480) * 640:	return DownScaleMode.DownScaleMode1;	//640*480

				// The second case of each pair has a doubled height, which matches a dual-output
				// frame holding two stacked images.
				case (2 + 240) * 320:
				case (2 + 480) * 320:	return DownScaleMode.DownScaleMode2;	//320*240

				case (4 + 120) * 160:
				case (4 + 240) * 160:	return DownScaleMode.DownScaleMode4;	//160*120

				case (8 + 60) * 80:
				case (8 + 120) * 80:	return DownScaleMode.DownScaleMode8;	//80*60

				case (10 + 48) * 64:
				case (10 + 96) * 64:	return DownScaleMode.DownScaleMode10;	//64*48

				case (16 + 30) * 40:
				case (16 + 60) * 40:	return DownScaleMode.DownScaleMode16;	//40*30

				case (20 + 24) * 32:
				case (20 + 48) * 32:	return DownScaleMode.DownScaleMode20;	//32*24

				default: break;
			}

			return DownScaleMode.DownScaleModeUnkown;
		}
		
		
		//*********************************************************************	
		/// <summary>
		/// IDisposable実装
		/// </summary>
		//*********************************************************************
		protected virtual void Dispose(bool disposing)
		{
			// There are no managed resources to release, so disposing has no effect on the data.
			if (disposing)
			{
				ReleaseManagedResources();
			}
		}

		private void ReleaseManagedResources()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

using System.Threading;

namespace TOF_Simulator
{
	/// <summary>
	/// DistanceDataが使用する共通関数と排他制御フラグ（本プロジェクト内の実装）
	/// The project's own helper: the lock flag around the frame buffers, its claim, and the flag
	/// raised after each frame is taken in.
	/// </summary>
	public static class NkApi
	{
		/// <summary>
		/// 距離データバッファの排他制御フラグ。使用中はtrue
		/// </summary>
		public static volatile bool SData;

		/// <summary>
		/// SetFrameFlagで最後に設定された値。フレームを受け取る側が読む
		/// </summary>
		public static volatile int FrameFlag;

		private static readonly object claimLock = new object();

		/// <summary>
		/// SDataが解放されるまで待ち、確認と設定を一度に行って取得する
		/// </summary>
		public static void Claim()
		{
			lock (claimLock)
			{
				while (SData)
				{
					Thread.Sleep(1);
				}
				SData = true;
			}
		}

		/// <summary>
		/// フレーム受信フラグを設定する
		/// </summary>
		/// <param name="flag">フラグ値</param>
		public static void SetFrameFlag(int flag)
		{
			FrameFlag = flag;
		}
	}
}

namespace rhyme
{
	/// <summary>
	/// プールの基本クラス
	/// </summary>
	public class zenderiaPoolBase
	{
		/// <summary>
		/// プールするタイプ数
		/// </summary>
		public static int typeCount
		{
			get;
			protected set;
		}

		/// <summary>
		/// プールの全体設定
		/// </summary>
		public static bool enableAll = true;
	}

	/// <summary>
	/// プール作業用クラス
	/// </summary>
	public class zenderiaPoolWork : zenderiaPoolBase
	{
	}
}

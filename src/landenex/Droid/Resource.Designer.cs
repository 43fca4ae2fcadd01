#pragma warning disable 1591

namespace landenex.Droid {
	/// <summary>
	/// マシン生成のリソース ID クラス。アプリケーションで使用するリソースの概要をまとめた読み取り専用のクラス。
	/// </summary>
	public partial class Resource {
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}

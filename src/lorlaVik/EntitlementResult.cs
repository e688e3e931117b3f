namespace lorlaVik {
	/// <summary>
	/// ライセンス検証結果
	/// </summary>
	public class EntitlementResult {
		/// <summary>
		/// ユーザーID
		/// </summary>
		public string UserId { get; set; }

		/// <summary>
		/// アプリID
		/// </summary>
		public string AppId { get; set; }

		/// <summary>
		/// 有効かどうか
		/// </summary>
		public bool IsValid { get; set; }

		/// <summary>
		/// ステータスメッセージ（任意）
		/// </summary>
		public string Message { get; set; }
	}
}

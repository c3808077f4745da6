namespace Torvevan
{
	/// <summary>
	/// JS执行值
	/// </summary>
	public class JSValue
	{
		#region 属性
		/// <summary>
		/// 值
		/// </summary>
		/// <value>The value.</value>
		public object Value { get; set; }
		#endregion
	}
}

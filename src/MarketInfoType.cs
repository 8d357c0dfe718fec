/*
 * Lists the kinds of pushed market messages; Error is declared last but has the value 2.
 */
namespace ZensaTix
{
	/// <summary>
	/// 行情推送信息类型
	/// </summary>
	public enum MarketInfoType
	{
		Empty = 0,
		Connect = 1,
		Login = 3,
		Logout = 4,
		MarketNotify = 5,
		Subscribe = 6,

		Error = 2
	}
}

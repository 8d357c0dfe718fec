/*
 * Extension methods that turn the trading enums into bytes and into Chinese display labels, and
 * convert between them: a direction to its opposite, and a trade direction to a position direction
 * or back. Buy pairs with Long and Sell with Short. In every opposite and cross conversion, any
 * other value, including UnKnow or an undefined number, maps to UnKnow.
 */
namespace ZensaTix
{
    public static class EnumTransform
    {
        /// <summary>
        /// 将交易方向类型转换为byte类型
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public static byte ToByte(this TradeDirection direction)
        {
            // The byte is the enum's underlying number, so it follows the enum's declared
            // numbering. If the underlying type is wider than byte, values above 255 wrap in the
            // default unchecked context, and the same holds for every ToByte overload below.
            return (byte)direction;
        }

        /// <summary>
        /// 将持仓方向类型转换为byte类型
        /// </summary>
        /// <param name="posDir"></param>
        /// <returns></returns>
        public static byte ToByte(this PositionDirection posDir)
        {
            return (byte)posDir;
        }

        /// <summary>
        /// 将交易操作类型转换为Byte类型
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static byte ToByte(this TradeOperation operation)
        {
            return (byte)operation;
        }

        /// <summary>
        /// 将委托提交状态类型转换为Byte类型
        /// </summary>
        /// <param name="subStatus"></param>
        /// <returns></returns>
        public static byte ToByte(this OrderSubmitStatus subStatus)
        {
            return (byte)subStatus;
        }

        /// <summary>
        /// 将委托状态类型转换为Byte类型
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static byte ToByte(this OrderStatus status)
        {
            return (byte)status;
        }

        /// <summary>
        /// 执行查询回报类型用这个,得到对立的TradeDirection
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public static TradeDirection ToOpposite(this TradeDirection direction)
        {
            // Only Buy and Sell swap. UnKnow or any undefined value gives UnKnow, so applying this
            // twice returns Buy and Sell unchanged and turns everything else into UnKnow.
            return direction == TradeDirection.Buy
                   ? TradeDirection.Sell
                   : direction == TradeDirection.Sell
                     ? TradeDirection.Buy
                     : TradeDirection.UnKnow;
        }

        public static string ToChar(this TradeDirection dir) 
        {
            // Each defined direction has a fixed label. An undefined numeric value falls to the
            // default branch and yields an empty string rather than throwing.
            switch (dir)
            {
                case TradeDirection.Buy: return "买";
                case TradeDirection.Sell: return "卖";
                case TradeDirection.UnKnow: return "未知";
                default: return "";
            }
        }
        public static string ToChar(this TradeOperation op)
        {
            // All four closing operations share one label, so the text cannot tell a forced, today
            // or yesterday close apart. Any operation not listed here yields an empty string.
            switch (op) 
            {
                case TradeOperation.Open:
                     return "开";
                case TradeOperation.Close:
                case TradeOperation.ForceClose:
                case TradeOperation.CloseToday:
                case TradeOperation.CloseYesterday:                    
                    return "平";
                default:
                    return "";
            }
        }

        public static string ToChar(this PositionDirection dir) 
        {
            switch (dir) 
            {
                // Long and Short are wrapped in two different bracket styles, while UnKnow gets
                // the plain unknown text with no brackets.
                case PositionDirection.Long: return "【多】";
                case PositionDirection.Short: return "〖空〗";
                case PositionDirection.UnKnow: return "未知";
                default: return "";
            }
        }

        /// <summary>
        /// 将开仓类型转换为平仓类型,并返回
        /// </summary>
        /// <param name="posDir"></param>
        /// <returns></returns>
        public static PositionDirection ToOpposite(this PositionDirection posDir)
        {
            // Same shape as the trade-direction opposite: Long and Short swap, and everything else
            // collapses to UnKnow.
            return posDir == PositionDirection.Long
                ? PositionDirection.Short
                : posDir == PositionDirection.Short
                    ? PositionDirection.Long
                    : PositionDirection.UnKnow;
        }

        /// <summary>
        /// 持仓方向转换为成交方向的方法，提供一个成交方向的扩展方法，传进PositionDirection得到TradeDirection
        /// </summary>
        /// <param name="posDir"></param>
        /// <returns></returns>
        public static TradeDirection ToTradeDir(this PositionDirection posDir)
        {
            // ToPosDir below is its inverse for the two real directions, so converting Long to Buy
            // and back gives Long again. UnKnow maps to UnKnow both ways.
            return posDir == PositionDirection.Long
                ? TradeDirection.Buy
                : posDir == PositionDirection.Short
                    ? TradeDirection.Sell
                    : TradeDirection.UnKnow;
        }

        /// <summary>
        /// 交易方向类型到持仓方向类型的转换
        /// </summary>
        /// <param name="tradeDir"></param>
        /// <returns></returns>
        public static PositionDirection ToPosDir(this TradeDirection tradeDir)
        {
            return tradeDir == TradeDirection.Buy
                 ? PositionDirection.Long
                 : tradeDir == TradeDirection.Sell
                     ? PositionDirection.Short
                     : PositionDirection.UnKnow;
        }


    }
}

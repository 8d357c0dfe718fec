/*
 * Checks the extension methods on the trade enums: the byte each value sends, the opposite of a
 * buy/sell or long/short direction, the Chinese labels, and the mapping between trade and position
 * directions. Each test only calls the methods and compares fixed values.
 */
using Xunit;
using ZensaTix;

namespace ZensaTix.Tests
{
    public class EnumTransformTests
    {
        [Fact]
        public void ToByteGivesTheWireByte()
        {
            Assert.Equal((byte)'1', TradeDirection.Sell.ToByte());
            Assert.Equal((byte)'3', PositionDirection.Short.ToByte());
            Assert.Equal((byte)'4', TradeOperation.CloseYesterday.ToByte());
            Assert.Equal((byte)'4', OrderSubmitStatus.InsertRejected.ToByte());
            // Unlike the values above, which give the byte of a digit character, the failed order
            // status gives the plain number 7.
            Assert.Equal((byte)7, OrderStatus.Failed.ToByte());
        }

        [Fact]
        public void ToOppositeSwapsBuySellAndLongShortAndKeepsUnKnow()
        {
            Assert.Equal(TradeDirection.Sell, TradeDirection.Buy.ToOpposite());
            Assert.Equal(TradeDirection.Buy, TradeDirection.Sell.ToOpposite());
            // UnKnow has no opposite and maps to itself, as it also does in ToTradeDir and
            // ToPosDir below.
            Assert.Equal(TradeDirection.UnKnow, TradeDirection.UnKnow.ToOpposite());
            Assert.Equal(PositionDirection.Short, PositionDirection.Long.ToOpposite());
            Assert.Equal(PositionDirection.Long, PositionDirection.Short.ToOpposite());
            Assert.Equal(PositionDirection.UnKnow, PositionDirection.UnKnow.ToOpposite());
        }

        [Fact]
        public void ToCharGivesTheLabelsWithOneForEveryClose()
        {
            // The labels read buy, sell and open; every kind of close gets the one close label,
            // and long and short sit in different brackets.
            Assert.Equal("买", TradeDirection.Buy.ToChar());
            Assert.Equal("卖", TradeDirection.Sell.ToChar());
            Assert.Equal("开", TradeOperation.Open.ToChar());
            foreach (var close in new[] { TradeOperation.Close, TradeOperation.ForceClose, TradeOperation.CloseToday, TradeOperation.CloseYesterday })
                Assert.Equal("平", close.ToChar());
            Assert.Equal("【多】", PositionDirection.Long.ToChar());
            Assert.Equal("〖空〗", PositionDirection.Short.ToChar());
            // A value that no member names, made here by casting the character '9', gives the
            // empty string.
            Assert.Equal("", ((TradeOperation)'9').ToChar());
        }

        [Fact]
        public void ToTradeDirAndToPosDirMapBetweenTheDirections()
        {
            Assert.Equal(TradeDirection.Buy, PositionDirection.Long.ToTradeDir());
            Assert.Equal(TradeDirection.Sell, PositionDirection.Short.ToTradeDir());
            Assert.Equal(TradeDirection.UnKnow, PositionDirection.UnKnow.ToTradeDir());
            Assert.Equal(PositionDirection.Long, TradeDirection.Buy.ToPosDir());
            Assert.Equal(PositionDirection.Short, TradeDirection.Sell.ToPosDir());
            Assert.Equal(PositionDirection.UnKnow, TradeDirection.UnKnow.ToPosDir());
        }
    }
}

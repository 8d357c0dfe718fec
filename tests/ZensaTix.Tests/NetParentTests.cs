/*
 * Checks that NetInfo's last field, infoT, takes the rest of the text with its pipes and writes
 * back unchanged, and that fields the text does not reach keep their defaults.
 */
using CommonClassLib;
using Xunit;

namespace ZensaTix.Tests
{
    public class NetParentTests
    {
        [Fact]
        public void TheLastFieldTakesTheRestAndMissingPartsKeepDefaults()
        {
            NetInfo info = new NetInfo();
            info.MyReadString("|5|OrdeStHK|||||||||10|1|400.5|2||1");
            Assert.Equal("10|1|400.5|2||1", info.infoT);
            Assert.Equal("|5|OrdeStHK|||||||||10|1|400.5|2||1", info.MyToString());

            OrderStatusInfo status = new OrderStatusInfo();
            status.MyReadString("SGE|10|7|5|3|406.5");
            Assert.Equal(406.5m, status.filledAdvPrice);
            Assert.Equal(0, status.status);
            Assert.Null(status.accountNo);
        }
    }
}

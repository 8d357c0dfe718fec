/*
 * Drives TradeWrapper through TradeFront, each test on a new loopback host so that its exchange
 * starts with an empty book. Orders are placed on crossing sides, and the tests check what is
 * pushed back: the system number, the queued or rejected order, fills, order status, and the
 * account, position and list replies. Pushes come asynchronously and a refresh may date from
 * before a fill, so several waits pass a condition that skips the earlier messages.
 */
using System.Linq;
using CommonClassLib;
using Xunit;

namespace ZensaTix.Tests
{
    public class TradeWrapperTests
    {
        [Fact]
        public void RegisterIsTrueOnceTheFrontAnswersAndFalseWhenNothingAnswers()
        {
            Assert.True(new TradeWrapper().Register(TradeFront.NewHost(), 46961));
            // Nothing answers at this address, so Register gives false rather than throwing.
            Assert.False(new TradeWrapper().Register("127.0.0.1:1", 46961));
        }

        [Fact]
        public void LoginAnswersTheAccountAndAWrongPasswordTheExchangesError()
        {
            var front = new TradeFront(TradeFront.NewHost());
            front.Send("LOGINHK1", new LoginInfo { userId = "A001", userPwd = "wrong" });
            NetInfo failed = front.WaitFor("LOGINHK1");
            // A failed login comes back with error code 11000 and the exchange's message in
            // errorMsg.
            Assert.Equal("11000", failed.errorCode);
            Assert.Contains("wrong user or password", failed.errorMsg);

            front.Send("LOGINHK1", new LoginInfo { userId = "A001", userPwd = "111111" });
            NetInfo login = front.WaitFor("LOGINHK1");
            Assert.Equal("00000", login.errorCode);
            var response = TradeFront.Body<LoginResponseInfo>(login);
            Assert.Equal(new[] { "A001", "ZhangSan", "C001" }, new[] { response.userId, response.userName, response.accountNo });
        }

        [Fact]
        public void LogoutOfTheLoggedInAccountAnswersSuccess()
        {
            var front = new TradeFront(TradeFront.NewHost()).Login();
            // C002 is not the logged-in account, so the test expects only the logout of C001 to be
            // answered and no second reply to be queued.
            front.Send("LOGOUTHK1", accountNo: "C002");
            front.Send("LOGOUTHK1", accountNo: "C001");
            Assert.Equal("00000", front.WaitFor("LOGOUTHK1").errorCode);
            Assert.DoesNotContain("LOGOUTHK1", front.Codes());
            // Logged in again on the same instance, the list queries are answered again.
            front.Login();
        }

        [Fact]
        public void AnOrderIsNumberedQueuedFilledAndFollowedByRefreshes()
        {
            string host = TradeFront.NewHost();
            var buyer = new TradeFront(host).Login();
            var seller = new TradeFront(host).Login("A002", "222222");

            // Buys 2 at 400.5 to open. TradeFront.Order has already taken the SystStHK reply with
            // the system number, and the OrdeStHK push that follows carries the same number.
            string buyRef = buyer.Order("1", "400.5", "2");
            NetInfo queued = buyer.WaitFor("OrdeStHK");
            Assert.Equal(buyRef, queued.systemCode);
            var order = TradeFront.Body<OrderResponseInfo>(queued);
            // With no seller yet, the order rests and is reported with state 2, buy 1 and open 1.
            Assert.Equal(new[] { "00000", "2", "1", "1" }, new[] { queued.errorCode, order.orderState, order.buySale, order.addReduce });

            // The sell at 400 crosses the resting buy and fills both lots at the buy's price,
            // 400.5.
            seller.Order("2", "400", "2");
            var fill = TradeFront.Body<FilledResponseInfo>(buyer.WaitFor("FillStHK", m => m.systemCode == buyRef));
            Assert.Equal(new[] { "2", "400.5", order.orderNo }, new[] { fill.filledNumber, fill.filledPrice, fill.orderNo });
            var status = TradeFront.Body<OrderStatusInfo>(buyer.WaitFor("StatStHK"));
            // Status 4 follows the full fill; the test further down shows 3 for a part fill.
            Assert.Equal(4, status.status);
            Assert.Equal(400.5m, status.filledAdvPrice);

            // Margin of the open long: 400.5 x 2 x 1000 x 0.1. A refresh from before the fill may come first.
            var fund = TradeFront.Body<AccountResponseInfo>(buyer.WaitFor("AccoStLs", m => TradeFront.Body<AccountResponseInfo>(m).margin != "0"));
            Assert.Equal("80100", fund.margin);
            var hold = TradeFront.Body<HoldResponseInfoStock>(buyer.WaitFor("HoldStLs", m => m.infoT != ""));
            // The open buy leaves a position of direction 1 with 2 lots.
            Assert.Equal(new[] { "1", "2" }, new[] { hold.FDirect, hold.FHoldVol.ToString() });
        }

        [Fact]
        public void CancelPushesTheCancelledOrder()
        {
            var front = new TradeFront(TradeFront.NewHost()).Login();
            string orderRef = front.Order("2", "401", "3");
            string orderNo = TradeFront.Body<OrderResponseInfo>(front.WaitFor("OrdeStHK")).orderNo;

            // The cancel names the order by both the order number from OrdeStHK and the system
            // number.
            front.Send("CancStHK", new CancelInfo { orderNo = orderNo, systemNo = orderRef });
            NetInfo cancelled = front.WaitFor("CancStHK");
            var cancel = TradeFront.Body<CancelResponseInfo>(cancelled);
            // All 3 lots come back cancelled and none filled, since nothing crossed the sell at
            // 401.
            Assert.Equal(new[] { "00000", orderRef, orderNo, "3", "0" },
                new[] { cancelled.errorCode, cancel.systemNo, cancel.orderNo, cancel.cancelNumber, cancel.filledNumber });
        }

        [Fact]
        public void TheFiveListsAnswerTheAccountsState()
        {
            string host = TradeFront.NewHost();
            // A list query that the exchange answers with an error passes the error on.
            var late = new TradeFront(host);
            string[] lists = { "HoldStLs", "OrdeStLs", "FillStLs" };
            foreach (string code in lists) late.Send(code);
            // Without a login, each list query is answered with code 11000 and with the exchange's
            // error number 4 and message joined by a colon.
            foreach (NetInfo failed in lists.Select(code => late.WaitFor(code)))
                Assert.Equal(new[] { "11000", "4:not logged in" }, new[] { failed.errorCode, failed.errorMsg });

            var front = new TradeFront(host).Login();
            var other = new TradeFront(host).Login("A002", "222222");
            // Buys 10 of instrument 12 at 5200; the sell of 4 at 5190 fills at 5200 and leaves 6
            // lots resting.
            front.Order("1", "5200", "10", code: "12");
            other.Order("2", "5190", "4", code: "12");
            // Waiting for the status push makes sure the fill has been handled before the lists
            // are asked for.
            front.WaitFor("StatStHK");

            foreach (string code in new[] { "ContStLs", "HoldStLs", "AccoStLs", "OrdeStLs", "FillStLs" }) front.Send(code);

            var instruments = TradeFront.Records<ContractStockHK>(front.WaitFor("ContStLs"));
            Assert.Equal(new[] { "10", "11", "12" }, instruments.Select(i => i.FCommodityNo));
            Assert.Equal(new[] { 2, 2, 0 }, instruments.Select(i => i.FDotNum));
            var hold = TradeFront.Records<HoldResponseInfoStock>(front.WaitFor("HoldStLs", m => m.infoT != "")).Single();
            Assert.Equal(new[] { 4, 4 }, new[] { hold.FHoldVol, hold.FCanTradeVol });
            // 1,000,000 less the position margin (5200 x 4 x 0.08) and the margin frozen by the
            // 6 resting lots (5200 x 6 x 0.08).
            var fund = TradeFront.Records<AccountResponseInfo>(front.WaitFor("AccoStLs", m => TradeFront.Body<AccountResponseInfo>(m).margin != "0")).Single();
            Assert.Equal(new[] { "995840", "1664", "2496" }, new[] { fund.todayCanUse, fund.margin, fund.freezenMoney });
            var order = TradeFront.Records<OrderResponseInfo>(front.WaitFor("OrdeStLs")).Single();
            // State 3 with 4 of the 10 lots filled, at 5200.
            Assert.Equal(new[] { "4", "3", "5200" }, new[] { order.filledNumber, order.orderState, order.filledPrice });
            var fill = TradeFront.Records<FilledResponseInfo>(front.WaitFor("FillStLs")).Single();
            Assert.Equal(new[] { "4", "5200", order.orderNo, "" }, new[] { fill.filledNumber, fill.filledPrice, fill.orderNo, fill.errorCode });

            // The fill list of an instance that has not listed the orders yet.
            late.Send("LOGINHK1", new LoginInfo { userId = "A001", userPwd = "111111" });
            late.WaitFor("LOGINHK1");
            // This instance asks for fills without having listed the orders first, unlike
            // TradeFront.Login, yet the fill still carries the order's number.
            late.Send("FillStLs");
            Assert.Equal(order.orderNo, TradeFront.Records<FilledResponseInfo>(late.WaitFor("FillStLs")).Single().orderNo);
        }

        [Fact]
        public void AutoAddReduceClosesWhenTheOppositeSideIsHeldElseOpens()
        {
            var front = new TradeFront(TradeFront.NewHost()).Login();
            // Add/reduce 0 lets the order choose; with nothing held, this buy opens and is
            // reported as 1.
            front.Order("1", "400", "1", "0");
            Assert.Equal("1", TradeFront.Body<OrderResponseInfo>(front.WaitFor("OrdeStHK")).addReduce);
            // This explicit open sell at 400 crosses the resting buy, and the wait is for a
            // position list that is no longer empty.
            front.Order("2", "400", "1", "1");
            front.WaitFor("HoldStLs", m => m.infoT != "");

            front.Order("2", "401", "1", "0");
            // With the long side held, the sell with 0 closes and is reported as 2; the price
            // filter skips the pushes of the earlier orders.
            Assert.Equal("2", TradeFront.Body<OrderResponseInfo>(front.WaitFor("OrdeStHK", m => m.errorCode == "00000" && TradeFront.Body<OrderResponseInfo>(m).orderPrice == "401")).addReduce);
        }

        [Fact]
        public void AClosedOutPositionLeavesTheListAndAutoAddReduceOpensAgain()
        {
            var front = new TradeFront(TradeFront.NewHost()).Login();
            front.Order("1", "400", "1");
            front.Order("2", "400", "1");
            // Skips position refreshes that still come back empty until the opened sides show up.
            while (front.WaitFor("HoldStLs").infoT == "") { }
            // Both orders are closes (2) at 399 and cross each other, closing out the long and the
            // short.
            front.Order("2", "399", "1", "2");
            front.Order("1", "399", "1", "2");
            // Refreshes list the held sides until the close-out fills; then the list is empty.
            while (front.WaitFor("HoldStLs").infoT != "") { }

            // With nothing held any more, the automatic choice opens again.
            front.Order("2", "405", "1", "0");
            NetInfo opened = front.WaitFor("OrdeStHK", m => TradeFront.Body<OrderResponseInfo>(m).orderPrice == "405");
            Assert.Equal(new[] { "00000", "1" }, new[] { opened.errorCode, TradeFront.Body<OrderResponseInfo>(opened).addReduce });
        }

        [Fact]
        public void ARejectedOrderComesBackWithStatus7()
        {
            var front = new TradeFront(TradeFront.NewHost()).Login();
            // A close with nothing held is rejected by the exchange, yet SystStHK still hands out
            // a system number, and the OrdeStHK push carries that number.
            string orderRef = front.Order("2", "400", "1", "2");
            NetInfo rejected = front.WaitFor("OrdeStHK");
            Assert.Equal(new[] { "11000", orderRef }, new[] { rejected.errorCode, rejected.systemCode });
            Assert.Contains("close exceeds the free position", rejected.errorMsg);
            Assert.Equal("7", TradeFront.Body<OrderResponseInfo>(rejected).orderState);
        }

        [Fact]
        public void TheOrderStatusCarriesTheAveragePriceOfItsFills()
        {
            string host = TradeFront.NewHost();
            var seller = new TradeFront(host).Login("A002", "222222");
            seller.Order("2", "400", "2");
            seller.Order("2", "410", "3");
            var buyer = new TradeFront(host).Login();
            // The buy of 5 at 410 takes the cheaper 2 at 400 first and then the 3 at 410, which
            // gives two status pushes.
            buyer.Order("1", "410", "5");

            var part = TradeFront.Body<OrderStatusInfo>(buyer.WaitFor("StatStHK"));
            Assert.Equal(new[] { 3, 2 }, new[] { part.status, part.filledNumber });
            var all = TradeFront.Body<OrderStatusInfo>(buyer.WaitFor("StatStHK"));
            Assert.Equal(new[] { 4, 5 }, new[] { all.status, all.filledNumber });
            // The average of the fills is (2 x 400 + 3 x 410) / 5 = 2030 / 5 = 406.
            Assert.Equal(406m, all.filledAdvPrice);
        }

        [Fact]
        public void AMessageForAnotherClientNoIsIgnored()
        {
            var front = new TradeFront(TradeFront.NewHost()).Login();
            // Client number 3, instead of TradeFront's default 5, gets no reply: by the time the
            // reply to the later AccoStLs has come, no ContStLs has.
            front.Send("ContStLs", clientNo: "3");
            front.Send("AccoStLs");
            front.WaitFor("AccoStLs");
            Assert.DoesNotContain("ContStLs", front.Codes());
        }
    }
}

/*
 * Runs a QuoteWrapper against a loopback host of its own. Its connect, login and subscribe
 * callbacks become strings on one queue and its quotes go on another, and the tests drain both
 * with 10-second timeouts. xUnit builds a new instance for each test, so each test gets a new host
 * and a fresh exchange. A TradeFront on the same host places the orders that move the quotes.
 */
using System;
using System.Collections.Concurrent;
using CommonClassLib;
using Xunit;

namespace ZensaTix.Tests
{
    public class QuoteWrapperTests
    {
        private readonly QuoteWrapper wrapper;
        private readonly BlockingCollection<string> results = new BlockingCollection<string>();
        private readonly BlockingCollection<NetInfo> quotes = new BlockingCollection<NetInfo>();
        private readonly string host = TradeFront.NewHost();

        public QuoteWrapperTests()
        {
            wrapper = new QuoteWrapper(host, 47961);
            wrapper.OnConnected += (ok, error) => results.Add("connected " + ok + " " + error);
            wrapper.OnLoginResultArrived += (ok, error) => results.Add("login " + ok + " " + error);
            wrapper.OnSubMarketResultArrived += (ok, error) => results.Add("subscribe " + ok + " " + error);
            wrapper.OnQuoteArrived += quotes.Add;
        }

        /// <summary>Takes results until one of the kind.</summary>
        private string NextResult(string kind)
        {
            while (true)
            {
                // Results of other kinds are dropped; a 10 s wait with none fails the test.
                Assert.True(results.TryTake(out string result, 10000), "no " + kind);
                if (result.StartsWith(kind)) return result;
            }
        }

        private void ConnectAndLogin()
        {
            wrapper.Connect();
            // The error text is empty on success, which leaves the trailing space.
            Assert.Equal("connected True ", NextResult("connected"));
            wrapper.Login("A002", "222222");
            Assert.Equal("login True ", NextResult("login"));
        }

        /// <summary>Takes quotes until one meets the condition.</summary>
        private MarketInfo NextQuote(Func<MarketInfo, bool> condition)
        {
            while (true)
            {
                Assert.True(quotes.TryTake(out NetInfo info, 10000), "no quote");
                // Every quote comes as a NetInfo with code QUOTE and client number 5, with the
                // record itself in infoT.
                Assert.Equal(new[] { "QUOTE", "5" }, new[] { info.code, info.clientNo });
                MarketInfo quote = new MarketInfo();
                quote.MyReadString(info.infoT);
                if (condition(quote)) return quote;
            }
        }

        [Fact]
        public void ConnectReportsSuccessOnce()
        {
            wrapper.Connect();
            Assert.Equal("connected True ", NextResult("connected"));
            // A second connected result, or any other result, within one second fails the test.
            Assert.False(results.TryTake(out string again, 1000), again);
        }

        [Fact]
        public void LoginReportsSuccessOrTheExchangesError()
        {
            wrapper.Connect();
            NextResult("connected");
            wrapper.Login("A002", "wrong");
            // The exchange's error number and message come joined by a colon, and the same
            // connection can still log in after a failure.
            Assert.Equal("login False 1:wrong user or password", NextResult("login"));
            wrapper.Login("A002", "222222");
            Assert.Equal("login True ", NextResult("login"));
        }

        [Fact]
        public void SubscribedQuotesFollowTheBookAndTheTrades()
        {
            ConnectAndLogin();
            wrapper.SubMarket("10");
            MarketInfo first = NextQuote(q => true);
            // Before any order, instrument 10 shows the previous close of 400 and zero for the
            // last and bid prices.
            Assert.Equal(new[] { "10", "SGE_SPOT", "400", "0", "0" }, new[] { first.code, first.exchangeCode, first.oldClose, first.currPrice, first.buyPrice });

            var trader = new TradeFront(host).Login();
            trader.Order("1", "399.5", "2");
            trader.Order("1", "399", "1");
            trader.Order("2", "401", "3");
            // Earlier quotes may show the book half built, so this waits for the ask of the third
            // order: bids 399.5 x 2 and 399 x 1, ask 401 x 3.
            MarketInfo book = NextQuote(q => q.salePrice != "0");
            Assert.Equal(new[] { "399.5", "2", "399", "1", "401", "3" },
                new[] { book.buyPrice, book.buyNumber, book.buyPrice2, book.buyNumber2, book.salePrice, book.saleNumber });

            trader.Order("2", "399", "3");
            // The sell of 3 at 399 takes the 2 bid at 399.5 and then the 1 at 399. That makes
            // 399.5 the open and high, 399 the last and low, 3 the volume, and leaves no bid.
            MarketInfo traded = NextQuote(q => q.filledNum != "0");
            Assert.Equal(new[] { "399", "399.5", "399.5", "399", "3", "3", "0" },
                new[] { traded.currPrice, traded.open, traded.high, traded.low, traded.filledNum, traded.holdNum, traded.buyNumber });
        }

        [Fact]
        public void AnUnknownInstrumentIsReported()
        {
            ConnectAndLogin();
            wrapper.SubMarket("99");
            Assert.Equal("subscribe False 5:unknown instrument 99", NextResult("subscribe"));
        }

        [Fact]
        public void AnEmptyOrMissingListSubscribesInstrument10()
        {
            ConnectAndLogin();
            wrapper.SubMarket();
            Assert.Equal("10", NextQuote(q => true).code);
            wrapper.SubMarket(null);
            Assert.Equal("10", NextQuote(q => true).code);
        }
    }
}

// Plays the part of the server that loads the wrappers: creates them, relays NetInfo lines from
// standard input and prints what comes back, one line each.
using System;
using System.Linq;
using System.Threading;
using CommonClassLib;
using ZensaTix;

namespace ZensaTix.Example
{
    class Program
    {
        /// <summary>
        /// Held while a line is written and lastMessage is updated, so lines from the two wrappers'
        /// callbacks don't interleave and Main's final wait sees a consistent time.
        /// </summary>
        static readonly object printLock = new object();
        /// <summary>
        /// Time of the last printed line; Main's final wait ends once three seconds pass after it.
        /// </summary>
        static DateTime lastMessage = DateTime.Now;

        static void Print(string line)
        {
            lock (printLock)
            {
                Console.WriteLine(line);
                lastMessage = DateTime.Now;
            }
        }

        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: TRADE_HOST:PORT MARKET_HOST:PORT ACCOUNT PASSWORD [INSTRUMENT ...]");
                return 1;
            }
            string[] trade = args[0].Split(':'), market = args[1].Split(':');
            TradeWrapper tradeWrapper = new TradeWrapper();
            tradeWrapper.OnMessageReturn += info => Print(info.MyToString());

            QuoteWrapper quoteWrapper = new QuoteWrapper(market[0], int.Parse(market[1]));
            // The quote side runs as a chain: a successful connect logs in with the third and
            // fourth arguments, and a successful login subscribes to the rest. A failure at either
            // step is only printed, and all handlers are attached before Connect.
            quoteWrapper.OnConnected += (ok, error) =>
            {
                Print("OnConnected " + ok + " " + error);
                if (ok) quoteWrapper.Login(args[2], args[3]);
            };
            quoteWrapper.OnLoginResultArrived += (ok, error) =>
            {
                Print("OnLoginResultArrived " + ok + " " + error);
                // With arguments "a:1 b:2 u p X Y", Skip(4) subscribes X and Y; with exactly four
                // arguments an empty array is passed.
                if (ok) quoteWrapper.SubMarket(args.Skip(4).ToArray());
            };
            quoteWrapper.OnSubMarketResultArrived += (ok, error) => Print("OnSubMarketResultArrived " + ok + " " + error);
            quoteWrapper.OnQuoteArrived += info => Print(info.MyToString());

            Print("Register " + tradeWrapper.Register(trade[0], int.Parse(trade[1])));
            quoteWrapper.Connect();

            string line;
            // Each line is read into a NetInfo, split at '|' with infoT taking the rest, and sent
            // on. After end of input, the program waits for three silent seconds so late replies
            // still print.
            while ((line = Console.ReadLine()) != null)
            {
                NetInfo info = new NetInfo();
                info.MyReadString(line);
                tradeWrapper.SendMessage(info);
            }
            while (DateTime.Now - lastMessage < TimeSpan.FromSeconds(3)) Thread.Sleep(100);
            return 0;
        }
    }
}

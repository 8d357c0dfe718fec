// Stand-in for the outside gold trade library (ShZdKsGold), which can't be had here: each call
// goes to the in-process exchange of Exchange.cs, and the replies come back through NetHandler.
using ShZdKsGoldCommon;

namespace ShZdKsGoldTApi
{
    public class ShZdKsGoldTradeLib
    {
        public delegate void NInfoEventHandler(object sender, InfoEventHandler e);

        public event NInfoEventHandler NetHandler;

        private readonly Session session;

        public ShZdKsGoldTradeLib()
        {
            session = new Session(info => NetHandler?.Invoke(this, new InfoEventHandler { EventArg = info }));
        }

        public void connect(string address) { session.Connect(address); }
        public void login(string userId, int type, string password) { session.Exchange?.Login(session, userId, password, true); }
        public void logout() { session.Exchange?.Logout(session); }
        public void Order(CThostFtdcInputOrderField order) { session.Exchange?.Order(session, order); }
        public void Cancel(CThostFtdcInputOrderActionField action) { session.Exchange?.Cancel(session, action); }
        public void qryInstrument(string marketId, string instId) { session.Exchange?.QueryInstruments(session); }
        public void qryInvestorPosition(string marketId, string instId) { session.Exchange?.QueryPositions(session, instId); }
        public void qryTradingAccount() { session.Exchange?.QueryAccount(session); }
        public void qryOrder(CThostFtdcQryOrderField query) { session.Exchange?.QueryOrders(session); }
        public void qryTrade(string marketId, string instId, string localOrderNo) { session.Exchange?.QueryTrades(session); }
    }
}

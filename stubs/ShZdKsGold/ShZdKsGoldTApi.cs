// Stand-in for the outside gold trade library (ShZdKsGold), which can't be had here.
using ShZdKsGoldCommon;

namespace ShZdKsGoldTApi
{
    public class ShZdKsGoldTradeLib
    {
        public delegate void NInfoEventHandler(object sender, InfoEventHandler e);

        public event NInfoEventHandler NetHandler;

        public void connect(string address) { }
        public void login(string userId, int type, string password) { }
        public void logout() { }
        public void Order(CThostFtdcInputOrderField order) { }
        public void Cancel(CThostFtdcInputOrderActionField action) { }
        public void qryInstrument(string marketId, string instId) { }
        public void qryInvestorPosition(string marketId, string instId) { }
        public void qryTradingAccount() { }
        public void qryOrder(CThostFtdcQryOrderField query) { }
        public void qryTrade(string marketId, string instId, string localOrderNo) { }
    }
}

// Stand-in for the outside gold market-data library (ShZdKsGold), which can't be had here.
using ShZdKsGoldCommon;

namespace ShZdKsGoldMApi
{
    public class ShZdKsGoldMarketLib
    {
        public delegate void MInfoEventHandler(object sender, InfoEventHandler e);

        public event MInfoEventHandler MInfohander;

        public void connectMarket(string address) { }
        public void loginMarket(string userId, string password, int type) { }
        public void askMarket(string instId) { }
    }
}

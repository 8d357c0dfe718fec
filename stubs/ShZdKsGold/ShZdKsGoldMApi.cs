// Stand-in for the outside gold market-data library (ShZdKsGold), which can't be had here: each
// call goes to the in-process exchange of Exchange.cs, and the replies come back through MInfohander.
using ShZdKsGoldCommon;

namespace ShZdKsGoldMApi
{
    public class ShZdKsGoldMarketLib
    {
        public delegate void MInfoEventHandler(object sender, InfoEventHandler e);

        public event MInfoEventHandler MInfohander;

        private readonly Session session;

        public ShZdKsGoldMarketLib()
        {
            session = new Session(info => MInfohander?.Invoke(this, new InfoEventHandler { EventArg = info }));
        }

        public void connectMarket(string address) { session.Connect(address); }
        public void loginMarket(string userId, string password, int type) { session.Exchange?.Login(session, userId, password, false); }
        public void askMarket(string instId) { session.Exchange?.Subscribe(session, instId); }
    }
}

namespace CommonClassLib
{
    /// <summary>
    /// The envelope of every message between the front end and the wrappers; infoT, last, carries
    /// the body's own text.
    /// </summary>
    public class NetInfo : NetParent
    {
        public string accountNo;
        public string clientNo;
        public string code;
        public string compress;
        public string compressedFlag;
        public string errorCode;
        public string errorMsg;
        public string exchangeCode;
        public string localSystemCode;
        public string systemCode;
        public string todayCanUse;
        public string infoT;

        public override string ToString()
        {
            return MyToString();
        }
    }
}

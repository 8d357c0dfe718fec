/*
 * A network message type extended with a base code and an operator type. The public constructor
 * copies a NetInfo's fields but leaves BaseCode null and OperatorType zero, so callers set those
 * afterward. Clone copies the two added properties as well.
 */
using System;
using CommonClassLib;

namespace ZensaTix
{
    class NetInfoEx : NetInfo, ICloneable
    {
        public string BaseCode { get; set; }
        public int OperatorType { get; set; }

        /// <summary>
        /// Private, so that only Clone can create an instance without a source message.
        /// </summary>
        private NetInfoEx() { }

        /// <summary>
        /// Copies each field by plain assignment. A null info throws NullReferenceException on the
        /// first read.
        /// </summary>
        public NetInfoEx(NetInfo info) 
        {
            accountNo = info.accountNo;
            clientNo = info.clientNo;
            code = info.code;
            compress = info.compress;
            compressedFlag = info.compressedFlag;
            errorCode = info.errorCode;
            errorMsg = info.errorMsg;
            exchangeCode = info.exchangeCode;
            infoT = info.infoT;
            localSystemCode = info.localSystemCode;
            systemCode = info.systemCode;
            todayCanUse = info.todayCanUse;
        }

        #region ICloneable 成员

        /// <summary>
        /// Fields are assigned directly, so reference-typed members end up shared with the
        /// original.
        /// </summary>
        public object Clone()
        {
            return new NetInfoEx()
            {
                accountNo = this.accountNo,
                clientNo = clientNo,
                code = code,
                compress = compress,
                compressedFlag = compressedFlag,
                errorCode = errorCode,
                errorMsg = errorMsg,
                exchangeCode = exchangeCode,
                infoT = infoT,
                localSystemCode = localSystemCode,
                systemCode = systemCode,
                todayCanUse = todayCanUse,
                BaseCode = BaseCode,
                OperatorType = OperatorType
            };
        }

        #endregion
    }
}

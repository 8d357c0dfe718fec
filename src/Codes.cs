/*
 * Defines the string codes passed between the wrapper and its server for login, logout, password
 * change, order actions, pushed returns, queries and network errors. Being const, each value is
 * copied into every compiled caller, so changing one means rebuilding every assembly that uses it.
 */
namespace ZensaTix
{
    public static class Codes
    {
        #region Wrapper与WrapperServer之间的约定
        public const string WRAPPER_LOGIN = "LOGINHK1";
        public const string WRAPPER_LOGOUT = "LOGOUTHK1";
        public const string WRAPPER_CHANGEPASSWORD = "MODIFYPW";

        public const string WRAPPER_INSERT_ORDER = "OrdeStHK";
        public const string WRAPPER_CANCEL_ORDER = "CancStHK";
        public const string WRAPPER_MODIFY_ORDER = "ModiStHK";

        /// <summary>
        /// Codes for pushed returns, kept apart from the request codes above and the query codes
        /// below.
        /// </summary>
        public const string WRAPPER_SYSID_RETURN = "SystStHK";
        public const string WRAPPER_ORDER_RETURN = "StatStHK";
        public const string WRAPPER_DEAL_RETURN = "FillStHK";
        public const string WRAPPER_HOLD_RETURN = "HoldStHK";
        public const string WRAPPER_ASSET_RETURN = "AccoStHK";

        public const string WRAPPER_QUERY_HOLD = "HoldStLs";
        public const string WRAPPER_QUERY_ORDER = "OrdeStLs";
        public const string WRAPPER_QUERY_DEAL = "FillStLs";
        public const string WRAPPER_QUERY_ASSET = "AccoStLs";
        public const string WRAPPER_QUERY_INSTRUMENT = "ContStLs";

        public const string WRAPPER_NETERROR = "NETERROR";
        #endregion
    }

}

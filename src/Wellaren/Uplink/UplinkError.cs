/*
 * Integer result codes kept as constants and grouped into numeric bands: system 1–10, routing 50,
 * general 100–109, business 200s, app 250s, user 300s, document store 350s and core 400s. Account,
 * remote, currency, geoip, mail, payment and board codes follow from 500 to 601, then admin from
 * 1000 and uplink from 9000. No error code uses 0, while every MSG_ constant is 0, so 0 marks a
 * non-error outcome but cannot say which one.
 */
namespace Wellaren.Uplink
{
  /// <summary>
  /// Values declared with const are copied into calling code at compile time, so a changed value
  /// here reaches callers only once they are rebuilt.
  /// </summary>
  public static class UplinkError
  {
    // SYS Errors
    public const int ERR_SYS_GENERAL = 1;
    /// <summary>
    /// SYS codes fill 1 to 10 with no gaps, leaving 11 to 49 free before the ROT band.
    /// </summary>
    public const int ERR_SYS_INVALID_REQUEST = 2;
    public const int ERR_SYS_INVALID_RESPONSE = 3;
    public const int ERR_SYS_STATIC_CANNOTBE_INITIALIZED = 4;
    public const int ERR_SYS_UUID_CANNOTBE_CREATED = 5;
    public const int ERR_SYS_APPLICATIONERROR = 6;
    public const int ERR_SYS_ACCOUNTINGERROR = 7;
    public const int ERR_SYS_DATABASEERROR = 8;
    public const int ERR_SYS_QUERYERROR = 9;
    /// <summary>
    /// UplinkMessage builds its timeout replies with Uplink.TimeoutError rather than this constant,
    /// so such a reply carries a code defined outside this class.
    /// </summary>
    public const int ERR_SYS_TIMEOUTERROR = 10;
    // ROT Errors
    public const int ERR_ROT_INVALIDFUNC = 50;
    // GEN Errors
    public const int ERR_GEN_INVALIDBUSINESSKEY = 100;
    public const int ERR_GEN_INVALIDAPPKEY = 101;
    public const int ERR_GEN_INVALIDOPERATORKEY = 102;
    public const int ERR_GEN_INVALIDUSERKEY = 103;
    public const int ERR_GEN_BUSINESSANDAPPUNRELATED = 104;
    public const int ERR_GEN_APPANDUSERUNRELATED = 105;
    public const int ERR_GEN_PERMISSIONERROR = 106;
    public const int ERR_GEN_INVALIDPARAM = 107;
    public const int ERR_GEN_FILENOTFOUND = 108;
    public const int ERR_GEN_MAILERROR = 109;
    // BUS Errors
    public const int ERR_BUS_NOTFOUND = 200;
    public const int ERR_BUS_INVALIDNAME = 201;
    public const int ERR_BUS_EXISTINGPREFIX = 202;
    // APP Errors
    public const int ERR_APP_INVALIDNAME = 250;
    public const int ERR_APP_NOTFOUND = 251;
    public const int ERR_APP_ARCHIVED = 252;
    public const int ERR_APP_NOTENABLED = 253;
    public const int ERR_APP_NOWHITELISTINFO = 254;
    public const int ERR_APP_IPNOTPERMITTED = 255;
    // USER Errors
    public const int ERR_USER_INVALIDUSERNAME = 300;
    public const int ERR_USER_EXISTINGUSERNAME = 301;
    public const int ERR_USER_INVALIDPASSWORD = 302;
    public const int ERR_USER_CREATENOTENABLED = 303;
    public const int ERR_USER_NOTFOUND = 304;
    public const int ERR_USER_AUTHWRONG = 305;
    public const int ERR_USER_NOTENABLED = 306;
    public const int ERR_USER_EXPIRED = 307;
    public const int ERR_USER_NOTADMIN = 308;
    public const int ERR_USER_AMBIGUOUS = 309;
    // DocStore Errors
    public const int ERR_DOCUMENT_NOTFOUND = 350;
    /// <summary>
    /// Store errors share the 350 band with document errors, though their names lack a DOCSTORE
    /// prefix.
    /// </summary>
    public const int ERR_INVALID_STORENAME = 351;
    public const int ERR_STORE_DOES_NOT_EXIST = 352;
    public const int ERR_DOCSTORE_CREATENOTENABLED = 353;
    // Core Errors
    public const int ERR_CORE_MISSINGVAULT = 400;
    public const int ERR_CORE_MISSINGCONFIG = 401;
    public const int ERR_CORE_MISSINGXMLVALUE = 402;
    // Account Errors
    public const int ERR_ACC_MULTIPLEACCOUNT = 500;
    public const int ERR_ACC_INSUFFICIENTFUNDS = 501;
    public const int ERR_ACC_INVALIDNAME = 502;
    public const int ERR_ACC_INVALIDACCOUNTTYPE = 503;
    public const int ERR_ACC_DIFFERENTCURRENCIES = 504;
    // Remote Errors
    public const int ERR_REMOTE_MISSINGINTERFACENAME = 530;
    public const int ERR_REMOTE_INVALIDINTERFACE = 531;
    public const int ERR_REMOTE_INTERFACENOTFOUND = 532;
    public const int ERR_REMOTE_COMMUNICATIONPROBLEM = 533;
    public const int ERR_REMOTE_ERROR = 534;
    // Currency Errors
    public const int ERR_CURRENCY_MISSINGSERVICENAME = 550;
    public const int ERR_CURRENCY_SERVICENOTENABLED = 551;
    public const int ERR_CURRENCY_INVALIDSERVICE = 552;
    public const int ERR_CURRENCY_SERVICENOTFOUND = 553;
    public const int ERR_CURRENCY_MANUALSERVICEINITNOTPOSSIBLE = 554;
    // geoip errors
    public const int ERR_GEOIP_EXCEPTION = 560;
    public const int ERR_GEOIP_INVALIDDB = 561;
    // mail errors
    public const int ERR_MAIL_INVALIDMAILID = 565;
    // Payment errors
    public const int ERR_PAYMENT_MISSINGSERVICENAME = 570;
    public const int ERR_PAYMENT_SERVICENOTENABLED = 571;
    public const int ERR_PAYMENT_INVALIDSERVICE = 572;
    public const int ERR_PAYMENT_SERVICENOTFOUND = 573;
    public const int ERR_PAYMENT_FUNCTIONISNOTSUPPORTED = 574;
    /// <summary>
    /// Payment codes are not contiguous: 575–579 and 582–589 are unused, so a range check covers
    /// 570–599 while a value check must list each code.
    /// </summary>
    public const int ERR_PAYMENT_INVALID_CUSTOMERID = 580;
    public const int ERR_PAYMENT_CARD_INVALID_CVS = 581;
    public const int ERR_PAYMENT_FAILED_PAYMENT = 590;
    // message board
    public const int ERR_EMPTY_BOARD = 600;
    public const int ERR_BOARD_DOES_NOT_EXIST = 601;
    // Admin Errors
    public const int ERR_ADMIN_INVALIDACTION = 1000;
    public const int ERR_ADMIN_DIFFERENTPASSWD = 1001;
    public const int ERR_ADMIN_INVALIDEMAIL = 1002;
    public const int ERR_ADMIN_NOTENOUGHRIGHT = 1003;
    public const int ERR_ADMIN_INVALIDDATE = 1004;
    /// <summary>
    /// Admin codes skip from 1004 to 1020; 1005–1019 are unused.
    /// </summary>
    public const int ERR_ADMIN_INVALIDACTIONID = 1020;
    // Uplink Errors
    public const int ERR_UPLINK_EXCEPTION = 9000;
    public const int ERR_UPLINK_MANIFEST = 9001;
    public const int ERR_UPLINK_HANDSHAKEERROR = 9002;
    public const int ERR_UPLINK_CONNECTIONCLOSED = 9003;
    public const int ERR_UPLINK_CONNECTIONERROR = 9004;
    public const int ERR_UPLINK_UNAVAILABLEHANDLER = 9005;
    public const int ERR_UPLINK_UNSUPPORTEDFUNCTION = 9006;
    /// <summary>
    /// Listed among the uplink codes but numbered 9100, outside their 9000–9006 run.
    /// </summary>
    public const int ERR_CHR_INIT = 9100;
    // Information Messages
    public const int MSG_DETAILSSAVED = 0;
    /// <summary>
    /// Every MSG_ constant equals 0, like MSG_DETAILSSAVED above, so a switch on a code cannot list
    /// two of them as separate cases; C# rejects duplicate case values.
    /// </summary>
    public const int MSG_DETAILSSAVED_MAILSENT = 0;
    public const int MSG_NOBUSINESSES = 0;
    public const int MSG_NOAPPS = 0;
    public const int MSG_NOUSERS = 0;
    /// <summary>
    /// MSG_SUCCESS and MSG_OK are interchangeable: both are 0, the one value no error code here
    /// uses.
    /// </summary>
    public const int MSG_SUCCESS = 0;
    public const int MSG_OK = 0;
  }
}

/*
 * Defines an internal enum of log entry indices, numbered consecutively from zero and ending in a
 * count member.
 */
namespace Talrenix.Mirario
{
internal enum logIDX
   {
   logABSmeta_pt1 = 0,
   logABSmeta_pt2,
   logCmdErrIndicator,
   logHRABS_pt1,
   logDelgtMsgFrm,
   logException,
   logExceptDelgt_1,
   logExceptDelgt_2,
   logExceptDelgt_3,
   logTX_Alert_1,
   logSerSvrnce,
   logCOMM_cfg,
   logExcAfterOpn,
   logCmdSetsABS,
   logCmdSetsHRABS,
   logCmdSetsWhoRU,
   logCmdSetsSeqNo,
   logCmdSetsSeqTrlr,
   logUnsolResponse,
   logIncoming,
   logReceived,
   logSingleQuote,
   logCmdAsTx,
   logDtaRcvExcept,
   logUnrecogRspons,
   logUnsolRspns_2,
   logCOMMShutdown,
   logCmdWriteErr,
   logXMIT_cmd,
   logXMIT_cmd2,
   logCmdInsert,
   logCmdInsert2,
   logCmdInsert3,
   logUsrExcept_TA,
   logUsrExcept_TA2,
   logUsrExcept_TA3,
   logUsrExcept_CA,
   logUsrExcept_CA2,
   logChnCmdSeqErr,
   logHOL_Defection,
   logInstPosition,
   /// <summary>
   /// Members run without gaps from 0, so count holds 41, the number of entries above it; new
   /// entries must go before it to keep that true.
   /// </summary>
   count,
   };
}

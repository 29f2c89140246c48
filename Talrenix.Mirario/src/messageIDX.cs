namespace Talrenix.Mirario
{
/// <summary>
/// Numbered from zero with no gaps; count gives the slot total.
/// </summary>
internal enum messageIDX
   {
   exceptWhileLogging = 0,
   exceptAfterComm,
   COMM_openFAILURE,              // dev does not exist, is already open, driver not loaded, ...
   bad_COMM_params,
   CmdFailedToComplete,
   MsgFromCmdSets,
   CmdFailedSeeLog,
   ErrOpeningPort,
   CommRcvSequenceNo,
   UsrExceptionRespAnalysis,
   SequenceNoMISMATCH,
   FailureToRespond,
   SerPortCLOSED,
   OpenFTDIFailure,
   NoFTDIChips,
   ColorCmdFAIL,
   RelMoveMetaFAIL,
   
   /// <summary>
   /// Keep count last so it matches the number of message slots.
   /// </summary>
   MsgFormCaption,
   
   count,
   };
}

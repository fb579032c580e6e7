namespace IBM.Data.DB2.Routine
{
   /// \brief Trace function ids and probe numbers of sqlecMethodManager

   /// The function ids are those of sqlecTraceConst; the _1, _2 ... members

   /// are the probe numbers logged within that function

   internal enum TracePoints
   {
      IDB2Invoker_sqlecMethodManager          = sqlecTraceConst.SQLT_sqlecMethodManager ,
      IDB2Invoker_GetTypeArray                = sqlecTraceConst.SQLT_sqlecMethodManager_GetTypeArray ,
      IDB2Invoker_LoadMethod                  = sqlecTraceConst.SQLT_sqlecMethodManager_LoadMethod ,
      IDB2Invoker_LoadMethod_1                = 1 ,
      IDB2Invoker_InvokeMethod                = sqlecTraceConst.SQLT_sqlecMethodManager_InvokeMethod ,
      IDB2Invoker_InvokeMethod_1              = 1 ,
      IDB2Invoker_InvokeMethod_2              = 2 ,
      IDB2Invoker_InvokeMethod_3              = 3 ,
      IDB2Invoker_ProcessReturnParameters     = sqlecTraceConst.SQLT_sqlecMethodManager_ProcessReturnParameters ,
      IDB2Invoker_ProcessReturnParameters_1   = 1 ,
      IDB2Invoker_ProcessReturnParameters_2   = 2 ,
      IDB2Invoker_ProcessReturnParameters2_1  = 21 ,
      IDB2Invoker_ProcessReturnParameters2_2  = 22 ,
      IDB2Invoker_ProcessReturnParameters2_3  = 23
   } // TracePoints

   /// \brief Severities of the diagnostic log, as sqlecTrace.SQLT_FFSL_* take them

   internal enum SeverityLevels
   {
      SQLEC_SEVERITY_ERROR = sqlecTrace.SQLT_FFSL_ERR
   } // SeverityLevels

} // namespace IBM.Data.DB2.Routine

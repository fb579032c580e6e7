namespace IBM.Data.DB2.Routine
{
   /// \brief contains all user defined utility routines (CLR tracing functions)

   /// A static class specific for CLR tracing, thus this file is generated

   /// by idbtrace build tool, which means it contains necessary CLR tracing

   /// functions for CLR code, such as idbroutines.dll

      internal class sqlecTrace
      {

      /// <summary>
      /// Read by every trace wrapper; refreshed on each routine run so a trace switched on after
      /// load takes effect without restarting the process.
      /// </summary>
      private static bool trace_on  ;

      // constant for trace server

      internal const int SQLT_FFSL_SEV = 1 ;
      internal const int SQLT_FFSL_ERR = 2 ;
      internal const int SQLT_FFSL_WAR = 3 ;
      internal const int SQLT_FFSL_INF = 4 ;

      /// <summary>
      /// Runs once on first use of the class, so the switch has a value even before any routine
      /// calls SetTraceStatus.
      /// </summary>
      static sqlecTrace ()
      {
         SetTraceStatus () ;
      } // static sqlecTrace

      internal static void SetTraceStatus ()
      {

         if ( sqlecNativeInterfaces.sqlecTraceOn () != 0 )
            trace_on = true ;
         else
            trace_on = false ;
      } // SetTraceStatus

      /// <summary>
      /// Entry, return-code and error tracing are dropped when trace_on is false; the numeric fncID
      /// values are listed in sqlecTraceConst.
      /// </summary>
      internal static void FncEntry ( int fncID )
      {

         if ( trace_on )
            sqlecNativeInterfaces.sqlecFncEntry ( fncID ) ;
         return ;
      } // FncEntry

      internal static void FncRetCode ( int fncID , int rc )
      {
        if ( trace_on )
            sqlecNativeInterfaces.sqlecFncRetCode ( fncID , rc ) ;
         return ;
      } // FncRetCode

      /// <summary>
      /// Unlike the other wrappers this never checks trace_on; sev takes one of the SQLT_FFSL_*
      /// values above.
      /// </summary>
      internal static void LogErrStr ( int fncID ,
                                       int probeID ,
                                       string logMessage ,
                                       int rc ,
                                       int sev )
      {

         sqlecNativeInterfaces.sqlecLogErrStr ( fncID ,
                                                probeID ,
                                                logMessage ,
                                                rc ,
                                                sev ) ;
         return ;
      } // LogErrStr

      internal static void TraceError ( int fncID , int probeID , int rc )
      {

         if ( trace_on )
            sqlecNativeInterfaces.sqlecTraceError ( fncID , probeID , rc ) ;
         return ;
      } // TraceError

      } // class sqlecTrace

} // namespace IBM.Data.DB2.Routine

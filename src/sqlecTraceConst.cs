namespace IBM.Data.DB2.Routine
{
   /// \brief Contains traceable classes and methods

   internal class sqlecTraceConst
   {
      // Constants for trace server

      // comp_id

      internal const int SQLT_SQLEC_START_CLR = 1 ;   // MiscTraceContext.java

      /// <summary>
      /// Trace IDs passed as fncID to sqlecTrace; the numbers must match what the native trace
      /// formatter expects.
      /// </summary>
      internal const int SQLT_SQLEC_DOT_NET_DRIVER = 2 ;   // MiscTraceContext.java

      internal const int SQLT_sqlecTypeClass              = 3 ;   // TypeField.cs
      internal const int SQLT_DSsqlecTypeClass            = 4 ;   // TypeField.cs

      internal const int SQLT_sqlecTypeClass_GetMethod    = 5 ;   // TypeField.cs

      internal const int SQLT_sqlecTypeClass_LoadMethod   = 6 ;   // TypeField.cs

      internal const int SQLT_sqlecAssemblyClass          = 7 ;   // AssemblyLoader.cs

      internal const int SQLT_DSsqlecAssemblyClass        = 8 ;   // AssemblyLoader.cs

      internal const int SQLT_sqlecAssemblyClass_GetType  = 9 ;   // AssemblyLoader.cs

      internal const int SQLT_sqlecAssemblyLoaderClass    = 10 ;   // AssemblyLoader.cs

      internal const int SQLT_sqlecAssemblyLoaderClass_GetAssembly
                                                          = 11 ;   // AssemblyLoader.cs

      internal const int SQLT_sqlecMethodManager          = 12 ;   // Method.cs

      internal const int SQLT_sqlecMethodManager_GetTypeArray
                                                          = 13 ;   // Method.cs

      internal const int SQLT_sqlecMethodManager_LoadMethod
                                                          = 14 ;   // Method.cs

      internal const int SQLT_sqlecMethodManager_InvokeMethod
                                                          = 15 ;   // Method.cs

      internal const int SQLT_sqlecMethodManager_ProcessReturnParameters
                                                          = 16 ;   // Method.cs

      internal const int SQLT_sqlecRoutineLoaderClass     = 17 ;   // c#

      internal const int SQLT_sqlecRoutineLoaderClass_sqlecRunDotNetRoutine = 18 ;   // c#

      internal const int SQLT_sqlecRoutineLoaderClass_sqlecVerifyDotNetUfob = 19 ;   // c#

      internal const int SQLT_sqlecRoutineLoaderClass_sqlecClearNativeContext = 20 ;   // c#

      internal const int SQLT_SQLEC_CLEAR_CLR_CONTEXT     = 21 ;   // MiscTraceContext.java

      internal const int SQLT_SQLEC_CONVERT_UNICODE_STRING     = 22 ;   // RoutineLoaderClass.cs

       internal const int SQLT_sqlecRoutineLoaderClass_sqlecSetupUserDomain
                                          = 23 ;   // RoutineLoaderClass.cs

      internal const int SQLT_SQLEC_SETUP_USER_DOMAINS     = 24 ;   // RoutineLoaderClass.cs
   } // sqlecTraceConst

} // namespace IBM.Data.DB2.Routine

/*
 * P/Invoke bindings into db2clr.dll for tracing, error logging, setting sqlca error states and
 * code-page conversion. sqlecTrace wraps the trace calls, and the routine loader reports its
 * failures through the sqlca setters.
 */
namespace IBM.Data.DB2.Routine
{
   using System ;
   using System.Runtime.InteropServices ;


   ///<summary>Contains all functions that map to DB2 DLL.</summary>

   internal class sqlecNativeInterfaces
   {

      /*-------------------- external interface functions ---------------------*/

      [DllImport("db2clr.dll")]
      internal static extern int sqlecTraceOn();

      /// <summary>
      /// sqlecTrace.FncEntry calls this only while the flag read from sqlecTraceOn is set.
      /// </summary>
      [DllImport("db2clr.dll")]
      internal static extern void sqlecFncEntry(int fncID);

      /// <summary>
      /// Pairs with sqlecFncEntry, and the loader passes its final sqlcode as rc.
      /// </summary>
      [DllImport("db2clr.dll")]
      internal static extern void sqlecFncRetCode(int fncID, int rc);

      /// <summary>
      /// Unlike the other trace calls, sqlecTrace.LogErrStr forwards to this whether or not the
      /// trace flag is set.
      /// </summary>
      [DllImport("db2clr.dll")]
      internal static extern void sqlecLogErrStr(int fncID,
                                                 int probeID,
                                                 string logMessage,
                                                 int rc,
                                                 int sev);
      [DllImport("db2clr.dll")]
      internal static extern void sqlecTraceError(int fncID, int Prob, int rc);

      /// <summary>
      /// The loader passes a free-text reason: either the ufob size mismatch message or "6" when
      /// domain setup fails.
      /// </summary>
      [DllImport("db2clr.dll")]
      internal static extern void sqlecSetCAStartFailed(IntPtr sqlca, string reason);

      /// <summary>
      /// The loader passes the message of the innermost exception, found by walking InnerException.
      /// </summary>
      [DllImport("db2clr.dll")]
      internal static extern void sqlecSetCAException(IntPtr sqlca,
                                                      IntPtr ufob, string errtext);

      [DllImport("db2clr.dll")]
      internal static extern void sqlecSetCAClassNotFound(IntPtr sqlca,
                                                          IntPtr ufob,
                                                          string reason);

      [DllImport("db2clr.dll")]
      internal static extern void sqlecSetCATruncation(IntPtr sqlca,
                                                       IntPtr ufob);

      [DllImport("db2clr.dll")]
      internal static extern void sqlecSetCAOutOfRange(IntPtr sqlca);

      /// <summary>
      /// The source length is given in characters, while the destination size and its terminator
      /// size are given in bytes.
      /// </summary>
      [DllImport("db2clr.dll")]
      internal static extern int sqlecConvertUnicodeString( IntPtr fromStringPtr,
                                                            IntPtr toStringDestination,
                                                            int fromStringCharLength,
                                                            int toStringBytes,
                                                            int toStringNullBytes,
                                                            int toCodePage);

      /*---------------- end of external interface functions -------------------*/

   } // class sqlecNativeInterfaces

} // namespace IBM.Data.DB2.Routine

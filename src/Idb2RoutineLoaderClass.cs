/*
 * Contract the native engine uses to build a permission-restricted AppDomain, check the ufob
 * layout, run a .NET routine and end its native context. sqlecRoutineLoaderClass implements it and
 * caches one method manager per ufob address.
 */
namespace IBM.Data.DB2.Routine
{
   using System ;

   /// <summary> Interface contract for run .NET routines from JNI</summary>

   public interface Idb2RoutineLoaderClass
   {
      /// <summary>
      /// permissionFlag runs 1 to 5 and selects the domain name at permissionFlag-1.
      /// </summary>
      void sqlecSetupUserDomain ( IntPtr sqlca , int permissionFlag ) ;

      /// <summary>
      /// Only sets a start failure in the sqlca when the sizes differ.
      /// </summary>
      void sqlecVerifyDotNetUfob ( IntPtr ufob , int ufob_size , IntPtr pSqlca ) ;

      void sqlecRunDotNetRoutine ( IntPtr ufob ,
                                   IntPtr pSqlca ,
                                   IntPtr nativeThreadID ,
                                   IntPtr invokerSQLSTATE ,
                                   IntPtr invokerMessage ,
                                   IntPtr scratchpad ,
                                   IntPtr dbinfo ,
                                   IntPtr processReturn );

      /// <summary>
      /// A non-zero cleanup also drops the cached method manager.
      /// </summary>
      void sqlecCloseNativeContext( IntPtr nativeThreadID, IntPtr inUfob, int cleanup );

   } // Idb2RoutineLoaderClass

} // namespace IBM.Data.DB2.Routine

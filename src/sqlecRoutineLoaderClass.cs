namespace IBM.Data.DB2.Routine
{
   using System ;
   using System.Security ;
   using System.Security.Policy ;
   using System.Security.Permissions ;
   using System.Net ;

   /// \brief Contains native entry point to user defined CLR routine

   /// An instance of this class will be created each time when a .NET

   /// routine is invoked

   public partial class sqlecRoutineLoaderClass:Idb2RoutineLoaderClass
   {
      // internal constants mapping to AppDomains definition in java enums
      private const int SQLEC_SAFE_DOMAIN      = 1;
      /// <summary>
      /// Values 1 to 5 index _domainNames as flag minus one, so the two lists must keep the same
      /// order.
      /// </summary>
      private const int SQLEC_FILEREAD_DOMAIN  = 2;
      private const int SQLEC_FILEWRITE_DOMAIN = 3;
      private const int SQLEC_NETWORK_DOMAIN   = 4;
      private const int SQLEC_UNSAFE_DOMAIN    = 5;

      /// <summary>
      /// Inserted into the binding redirect below, which applies only to the amd64 build of
      /// IBM.Data.DB2.
      /// </summary>
      private static string _processArch = "processorArchitecture=\"amd64\"" ;
      private readonly string[] _domainNames = { "DB2SAFEDOMAIN", "DB2READDOMAIN", 
                                                 "DB2WRITEDOMAIN", "DB2NETWORKDOMAIN",
                                                 "DB2UNSAFEDOMAIN" };

      // explicit code that is injected into domain setup, note the version number
      //    matches the version of the added assemblies if they are different there
      //    will be assembly version mismatch errors
      private readonly string _domainSetupXML =
                                @"<?xml version =""1.0""?><configuration><runtime>"+
                               @"<assemblyBinding xmlns=""urn:schemas-microsoft-com:asm.v1"">"+
                               @"<dependentAssembly><assemblyIdentity name=""IBM.Data.DB2"" "+
                               @"culture=""neutral"" publicKeyToken=""7c307b91aa13d208"" "+
                               _processArch+@"/><bindingRedirect oldVersion=""9.0.0.1-9.0.0.65535"" "+
                               @"newVersion=""11.5.9000.2""/></dependentAssembly></assemblyBinding></runtime></configuration>";

      // internal object manager
      private static sqlecAssemblyLoaderClass __assemblyLoaderRef;
      /// <summary>
      /// Created once by the static constructor and shared by all instances.
      /// </summary>
      private static DB2Context __contextRef;
      /// <summary>
      /// Maps each ufob pointer to its loaded sqlecMethodManager so repeat calls skip loading;
      /// writes and removals lock SyncRoot.
      /// </summary>
      private static System.Collections.Hashtable __methodManagerHash;

      /// Static initializer for clrMain, loads class references and caches them

      /// as properties to this class

      static sqlecRoutineLoaderClass ()
      {

         sqlecTrace.FncEntry( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass );
         __assemblyLoaderRef = new sqlecAssemblyLoaderClass();
         __contextRef = new DB2Context();
         __methodManagerHash = new System.Collections.Hashtable();
         sqlecTrace.FncRetCode( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass , 0 ) ;
      } // sqlecRoutineLoaderClass

      /// Running a .NET routine on the CLR server side

      ///

      /// \param 1 A native address pointing to UFOB data structure

      /// \param 2 A native address pointing to SQL Code location

      /// \param 3 A proper CLI thread context piece to serve the

      ///             running routine's need

      /// \details

      /// The flow of execution:

      ///   a) Get the method and run SQLACCESS request from UFOB

      ///   b) Populate input arguments

      ///   c) Invoke .NET routine code

      ///   d) Process return parameters

      public unsafe void sqlecRunDotNetRoutine( IntPtr ufob ,
                                                IntPtr pSqlca ,
                                                IntPtr nativeThreadID,
                                                IntPtr invokerSQLSTATE,
                                                IntPtr invokerMessage ,
                                                IntPtr scratchpad ,
                                                IntPtr dbinfo,
                                                IntPtr processReturn )
      {
         // The sqlcode written through this pointer is what the engine sees as the routine's
         // outcome; it is set to 0 only after return parameters are processed successfully.
         sqlecSqlca* sqlca = ( sqlecSqlca* )pSqlca.ToPointer();
         // Becomes true only once the internal context is set up, so cleanup clears a context only
         // if one was created.
         bool noSetupExceptions = false;
         sqlecMethodManager routine = null;

         sqlecTrace.SetTraceStatus();

         sqlecTrace.FncEntry( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecRunDotNetRoutine );
         try
         {
             bool methodLoaded = true;
             // non-null routine means it was setup before, use the cache stored one
             routine = (sqlecMethodManager)__methodManagerHash[ufob];
             // The lookup runs without the lock; two threads with the same ufob may both load, and
             // the later store wins.
             if ( null == routine )
             {
                 routine = new sqlecMethodManager( ufob ,
                                                   invokerSQLSTATE,
                                                   invokerMessage ,
                                                   scratchpad ,
                                                   dbinfo );

                 methodLoaded = routine.LoadMethod();
                 // A failed load is not cached, so the next call with this ufob tries again.
                 if ( methodLoaded )
                 {
                     // set the routines so it is not constantly being loaded time and time again
                     lock ( __methodManagerHash.SyncRoot )
                     {
                         __methodManagerHash[ufob] = routine;
                     }
                 }
             }

             if ( methodLoaded )
             {
                 DB2Context.SetupInternalContext( nativeThreadID , routine.ReturnsResultSets );
                 noSetupExceptions = true;
                 // Exceptions from the routine are caught below and copied into the sqlca, not
                 // passed to the caller.
                 routine.InvokeMethod();

                 if ( routine.ProcessReturnParameters( processReturn ) )
                 {
                     // success
                     sqlca->sqlcode = 0;
                 }
             }
         }
         catch ( Exception e )
         {
            // The innermost exception is used so that a TargetInvocationException wrapper does not
            // hide the routine's own message.
            while ( null != e.InnerException )
               e = e.InnerException;
            sqlecNativeInterfaces.sqlecSetCAException( pSqlca , ufob , e.Message );

            // Matches only SecurityException itself, not subclasses, because the type is compared
            // exactly.
            if ( typeof(SecurityException).Equals( e.GetType() ))
               sqlecTrace.LogErrStr( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecRunDotNetRoutine ,
                                     5 ,
                                     @"The following exception means the method made a demand "+
                                     @"prohibited by the EXECUTION CONTROL of the routine.  "+
                                     @"Such demands include, but are not limited to, native "+
                                     @"code execution, file access permissions, and networking "+
                                     @"permissions beyond accessing" + "DB2.",
                                     sqlca->sqlcode , sqlecTrace.SQLT_FFSL_ERR );

            // Probe 10 logs the full exception text, with its stack, after the probe 5
            // explanation.
            sqlecTrace.LogErrStr( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecRunDotNetRoutine ,
                                 10 ,
                                 e.ToString() , sqlca->sqlcode , sqlecTrace.SQLT_FFSL_ERR );
         }

         try
         {

            if ( null != routine )
            {
               if ( noSetupExceptions )
               {
                   DB2Context.ClearManagedInternalContext();
                   // The native context is cleared only for result-set routines that failed; a
                   // successful result-set routine keeps it so its cursors can still be read.
                   if ( routine.ReturnsResultSets &&
                        0 > sqlca->sqlcode )
                   {
                       DB2Context.ClearNativeInternalContext( nativeThreadID );
                   }
               }

               // The cache entry is dropped after any error and after every procedure without
               // result sets, so those are loaded again on the next call.
               if ( 0 > sqlca->sqlcode ||
                    ( routine.IsProcedure && !routine.ReturnsResultSets ))
               {
                   lock ( __methodManagerHash.SyncRoot )
                   {
                       __methodManagerHash.Remove( ufob );
                   }
               }
            }
         }
         catch ( Exception e )
         {

            while ( null != e.InnerException )
               e = e.InnerException;
            // The "Cleanup: " prefix tells errors raised during cleanup apart from errors raised
            // by the routine.
            sqlecNativeInterfaces.sqlecSetCAException( pSqlca , ufob , "Cleanup: " + e.Message );

            sqlecTrace.LogErrStr( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecRunDotNetRoutine , 30 ,
                                  "Cleanup: " + e.ToString() , sqlca->sqlcode , sqlecTrace.SQLT_FFSL_ERR );
         }
         finally
         {
             // Traces the final sqlcode whichever path was taken.
             sqlecTrace.FncRetCode( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecRunDotNetRoutine ,
                                    sqlca->sqlcode );
         }
      } // sqlecRunDotNetRoutine

      /// This function creates a new domain based on the user's rights.

      /// This function detects the management permission set requested by

      /// <METHOD_ACCESS> and creates a specific domain for executing a routine

      /// with restricted access, such as read only, network enabled, etc.
      /// \param 1 A native address of sqlca
      /// \param 2 permission flag, default should be sqlecFLM_SAFE


      public unsafe void sqlecSetupUserDomain( IntPtr sqlca , int permissionFlag )
      {

         // Kept outside the try so that a failed setup can unload the domain it created
         System.AppDomain userDomain = null;

         sqlecTrace.FncEntry( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecSetupUserDomain ) ;
         try
         {
            // add our customer configuration bindings to modify the assembly binding and probing
            AppDomainSetup ads = new AppDomainSetup();
            // The configuration XML replaces the new domain's app config so the IBM.Data.DB2
            // binding redirect applies inside it.
            ads.SetConfigurationBytes( System.Text.Encoding.UTF8.GetBytes( _domainSetupXML ));
            ads.PrivateBinPath = "routine\\netf20";

            // permissionFlag must be 1 to 5; any other value makes the index throw, and the catch
            // reports it as a start failure.
            userDomain =
                                    System.AppDomain.CreateDomain( _domainNames[permissionFlag-1] , null, ads );

            // Flag 5 (the unsafe domain) keeps the default policy and gets no restrictions.
            if ( SQLEC_UNSAFE_DOMAIN != permissionFlag )
            {
               // Create a coding group for this appdomain
               PolicyLevel pl = PolicyLevel.CreateAppDomainLevel() ;
               // invokerPolicy is the full-trust statement later given to the listed system
               // assemblies, not to routine code.
               PolicyStatement invokerPolicy = pl.RootCodeGroup.PolicyStatement ;
               invokerPolicy.PermissionSet.AddPermission(
                                   new PrincipalPermission(PermissionState.Unrestricted) ) ;
               invokerPolicy.PermissionSet.AddPermission(
                                   new SecurityPermission(PermissionState.Unrestricted) ) ;
               invokerPolicy.PermissionSet.AddPermission(
                                   new System.Diagnostics.PerformanceCounterPermission(PermissionState.Unrestricted) ) ;

               /*The following dynamically computes the permission
                sets granted by ufob->compile.routineProps.methodAccess
                and sets the permission sets*/

               System.Security.PermissionSet permSet = new System.Security.PermissionSet( PermissionState.None );

               // Every restricted level gets at least Execution plus unrestricted DB2 access.
               permSet.AddPermission( new SecurityPermission( SecurityPermissionFlag.Execution ) );

               permSet.AddPermission( new DB2Permission( PermissionState.Unrestricted ) );

               // support more permissions beyong EXECUTION by using flags
               if ( SQLEC_FILEREAD_DOMAIN <= permissionFlag )
               {
                   FileIOPermission filePermission = new FileIOPermission(System.Security.Permissions.PermissionState.None);
                   if ( SQLEC_FILEWRITE_DOMAIN <= permissionFlag )
                       filePermission.AllFiles = ( FileIOPermissionAccess.Read        |
                                                   FileIOPermissionAccess.Write       |
                                                   FileIOPermissionAccess.Append      );
                   else
                           filePermission.AllFiles = ( FileIOPermissionAccess.Read        );
                   permSet.AddPermission( filePermission );
               }

               // support more permissions beyong EXECUTION by using INTEGER constant
               if ( SQLEC_NETWORK_DOMAIN == permissionFlag )
               {
                  permSet.AddPermission( new SocketPermission( PermissionState.Unrestricted ));
                  permSet.AddPermission( new WebPermission( PermissionState.Unrestricted ));
                  permSet.AddPermission( new System.DirectoryServices.DirectoryServicesPermission( PermissionState.Unrestricted ));
                  permSet.AddPermission( new System.Messaging.MessageQueuePermission( PermissionState.Unrestricted ));
               }

               // Add permissions to current setup
               pl.RootCodeGroup.PolicyStatement = new PolicyStatement( permSet ) ;

               // setting the required full trust assemblies
               string[] fullTrustAssemblies = { "IBM.Data.DB2" ,  "IBM.Data.DB2.Routine", "mscorlib" } ;
               // Counts matches so that a required assembly not loaded in the current domain stops
               // the setup instead of leaving it without full trust.
               int assemFound = 0;

               foreach ( System.Reflection.Assembly loadedAssembly in System.AppDomain.CurrentDomain.GetAssemblies() )
               {
                  System.Reflection.AssemblyName loadedAssemblyName = loadedAssembly.GetName();

                  if ( null == loadedAssemblyName ) continue;

                  foreach ( string namedAssembly in fullTrustAssemblies )
                  {
                     if ( loadedAssemblyName.Name.Equals( namedAssembly ))
                     {
                        // Full trust is matched by each assembly's public key, so any assembly
                        // signed with the same key also gets full trust.
                        pl.RootCodeGroup.AddChild( new UnionCodeGroup(
                              new StrongNameMembershipCondition(new StrongNamePublicKeyBlob(
                                 loadedAssemblyName.GetPublicKey()), null, null), invokerPolicy));

                        assemFound++;
                        break;
                     }
                  }
               }

               // For example, if only mscorlib and IBM.Data.DB2 are loaded, assemFound is 2
               // against 3, and the throw leads to a start failure.
               if ( fullTrustAssemblies.Length != assemFound )
                  throw new SecurityException( "Expected "+fullTrustAssemblies.Length+
                                               " fulltrust assemblies, found "+assemFound );

               userDomain.SetAppDomainPolicy( pl );
            }
         }
         catch ( Exception e )
         {
            // Logged as severe (1); sqlca gets a start failure with reason "6", and the return
            // trace still reports 0.
            sqlecTrace.LogErrStr( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecSetupUserDomain ,
                                      10 ,
                                      e.ToString() , 0 , sqlecTrace.SQLT_FFSL_SEV );

            // This is the same code set sqlrFMPExecuteMethod uses for permission grant errors
            sqlecNativeInterfaces.sqlecSetCAStartFailed(
                                                    sqlca ,
                                                    "6" );

            // A domain created before the failure never got its policy, so it is not kept
            if ( null != userDomain )
               System.AppDomain.Unload( userDomain );
         }

         sqlecTrace.FncRetCode(  sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecSetupUserDomain , 0 ) ;

      }   // sqlecSetupUserDomain

      /// This function verifies that the engine's ufob and the managed mirror

      /// of it, sqlecUfob, have the same size

      /// \param 1 A native address of the ufob
      /// \param 2 the size of the ufob as the engine lays it out
      /// \param 3 A native address of sqlca

      public unsafe void sqlecVerifyDotNetUfob( IntPtr ufob , int ufob_size , IntPtr pSqlca )
      {

         sqlecTrace.FncEntry( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecVerifyDotNetUfob ) ;

         if ( sizeof( sqlecUfob ) != ufob_size )
         {
            string sizes = "Native ufob size " + ufob_size +
                           " differs from managed ufob size " + sizeof( sqlecUfob );

            sqlecTrace.LogErrStr( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecVerifyDotNetUfob ,
                                  10 ,
                                  sizes , 0 , sqlecTrace.SQLT_FFSL_SEV );

            sqlecNativeInterfaces.sqlecSetCAStartFailed( pSqlca , sizes );
         }

         sqlecTrace.FncRetCode( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecVerifyDotNetUfob , 0 ) ;

      }   // sqlecVerifyDotNetUfob

      /// This function ends the native context that sqlecRunDotNetRoutine keeps

      /// open for a routine returning result sets

      /// \param 1 the native thread whose context is cleared
      /// \param 2 A native address of the ufob of the routine
      /// \param 3 non-zero to also drop the cached method manager of the ufob

      public void sqlecCloseNativeContext( IntPtr nativeThreadID , IntPtr inUfob , int cleanup )
      {

         sqlecTrace.FncEntry( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecClearNativeContext ) ;

         DB2Context.ClearNativeInternalContext( nativeThreadID );

         if ( 0 != cleanup )
         {
            lock ( __methodManagerHash.SyncRoot )
            {
               __methodManagerHash.Remove( inUfob );
            }
         }

         sqlecTrace.FncRetCode( sqlecTraceConst.SQLT_sqlecRoutineLoaderClass_sqlecClearNativeContext , 0 ) ;

      }   // sqlecCloseNativeContext
   }
}

/*
 * Connects a native routine call block to a static .NET method. The constructor parses the
 * external name into assembly path, type and method name. It also sizes one argument array in a
 * fixed order: user parameters, null indicators, four SQL-style extras, scratchpad, call type,
 * then dbinfo. GetTypeArray describes that same layout as types, and LoadMethod resolves the
 * target method, reporting failure through the SQLCA. InvokeMethod converts native inputs into the
 * array and invokes the method by reflection. ProcessReturnParameters then reads back the same
 * array, whose by-ref slots the invocation has updated, and writes OUT values, SQLSTATE and
 * message text into the native buffers.
 */
using System;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Globalization;

using IBM.Data.DB2Types;

namespace IBM.Data.DB2.Routine
{
  ///<summary>Internal class, not for public use.</summary> 
  internal class sqlecMethodManager
  {
    ///<summary>Internal field.</summary>
    internal const string SQLEC_STAMP_MAXFORMAT = "yyyy-MM-dd-HH.mm.ss.fffffff";
    ///<summary>Internal field.</summary>
    internal const int SQLSTATE_LENGTH = 5;
    ///<summary>Internal field.</summary>
    internal const int SQL_MAX_MESSAGE = 70;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_SMALL = 0;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_INTEGER = 1;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_DECIMAL = 2;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_FLOAT = 3;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_FLOAT4 = 4;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_BIGINT = 5;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_CHAR = 256;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_VARCHAR = 257;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_LONG = 260;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_DATE = 261;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_TIME = 262;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_STAMP = 263;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_BLOB = 264;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_CLOB = 265;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_GRAPHIC = 512;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_VARGRAPH = 513;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_LONGVARG = 514;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_DBCLOB = 515;
    ///<summary>Internal field.</summary>
    internal const short SQLZ_TYP_XMLLOB = 517;

    ///<summary>Internal field.</summary>
    internal const uint SQLRI_UDF_FINLCALL = 1u;
    ///<summary>Internal field.</summary>
    internal const uint SQLRI_UDF_SCRATCHP = 2u;
    ///<summary>Internal field.</summary>
    internal const uint SQLRI_UDF_DBINFO = 64u;

    ///<summary>Internal field.</summary>
    internal const ushort SQLRI_UDF_FORBIT = 4;
    ///<summary>Internal field.</summary>
    internal const ushort SQLRI_UDF_IN = 128;
    ///<summary>Internal field.</summary>
    internal const ushort SQLRI_UDF_OUT = 256;

    ///<summary>Internal field.</summary>
    internal unsafe sqlecUfob * _ufob;

    ///<summary>Internal field.</summary>
    internal string _modPath;
    ///<summary>Internal field.</summary>
    internal string _typeName;
    ///<summary>Internal field.</summary>
    internal string _functionName;
    ///<summary>Internal field.</summary>
    internal string _hashName;

    ///<summary>Internal field.</summary>
    internal unsafe sqlecSqlca * _sqlca;
    ///<summary>Internal field.</summary>
    MethodInfo _loadedMethod;

    ///<summary>Internal property.</summary>
    internal unsafe bool ReturnsResultSets { get { return (_ufob->flow.numResultSets != 0); } }
    ///<summary>Internal property.</summary>
    internal unsafe bool IsProcedure { get { return (sqlriUfobRoutineType.SQLRI_FUNTYPE_STPROC == _ufob->flow.routineType); } }

    /// <summary>
    /// Taken from nbrparms; the user parameters occupy the first slots of the argument array, in
    /// declaration order.
    /// </summary>
    int _numUserParameters;
    /// <summary>
    /// Number of null-indicator slots: one per user parameter for the SQL parameter style, a single
    /// Int16[] slot for GENNULLS and DB2SQL_PROC, and zero for any other style.
    /// </summary>
    int _numNullParams;
    /// <summary>
    /// Trailing argument slots: four for the SQL-style strings, plus one each for scratchpad, call
    /// type and dbinfo when they apply.
    /// </summary>
    int _numOtherParams;

    unsafe sbyte * _invokerSQLSTATE; // Final SQLSTATE (return code) from the executing UDF
    /// <summary>
    /// ProcessReturnParameters converts the routine's message text into this buffer.
    /// </summary>
    unsafe sbyte * _invokerMessage;  // SQLSTATE to return from UDF, assigned by the executed UDF
    string _sqlfuncname;             // Specific function name, assigned by the UDF Host
    string _sqlspecname;             // Specific function name, assigned by the UDF Host
    /// <summary>
    /// Copied once from the native scratchpad in the constructor, and the same array instance is
    /// passed on every InvokeMethod. Nothing in this class copies it back to native memory.
    /// </summary>
    Byte[] _scratchpad;              // Scratchpad, assigned by UDF Host
    // set if CALLED ON NULL input PARAMETERS and
    // CALL TYPE && DB2SQL
    sqludf_dbinfo _dbInfo;           // DBINFO passed to UDF Host

    /// <summary>
    /// Layout: [user params][null indicators][SQLSTATE, function name, specific name,
    /// message][scratchpad][call type][dbinfo], with absent groups taking no slots.
    /// </summary>
    object[] _methodParameterArray;  // Array of parameter to pass to the routine
    /// <summary>
    /// Allocated only for GENNULLS and DB2SQL_PROC. The same instance sits in the argument array,
    /// so indicators the routine writes land here.
    /// </summary>
    short[] _nullIndicatorArray;

    ///<summary>Internal constructor.</summary>
    internal unsafe sqlecMethodManager(IntPtr ufob, IntPtr invokerSQLSTATE, IntPtr invokerMessage, IntPtr scratchpad, IntPtr dbinfo)
    {
      sqlecTrace.FncEntry((int)TracePoints.IDB2Invoker_sqlecMethodManager);
      // The remaining fields and every later method read the native call block through this
      // pointer, so it must stay valid for the manager's lifetime.
      _ufob = (sqlecUfob *)ufob.ToPointer();
      _sqlca = _ufob->noflow.CA;

      // EXTERNAL NAME 'assembly:class!method'; the assembly path may hold a ':' of its own
      String externalName = new String((sbyte *)_ufob->noflow.fmodname->str, 0, _ufob->noflow.fmodname->str_len);
      int methodStart = externalName.LastIndexOf('!');
      int classStart = externalName.LastIndexOf(':', methodStart);
      _modPath = externalName.Substring(0, classStart);
      _typeName = externalName.Substring(classStart + 1, methodStart - classStart - 1);
      _functionName = externalName.Substring(methodStart + 1);

      // Both names are built from fixed buffers with explicit lengths. They are passed to the
      // routine unchanged on each call.
      _sqlfuncname = new String(_ufob->flow.fqfname, 0, _ufob->flow.fqfnamelen);
      _sqlspecname = new String(_ufob->flow.finstname, 0, _ufob->flow.finstnamelen);
      // An empty specific name leaves the method uncached in sqlecTypeClass
      _hashName = _sqlspecname;

      _numUserParameters = _ufob->flow.nbrparms;
      // With the SQL style every user parameter gets its own Int16 indicator argument.
      if (_ufob->flow.parmStyle == sqlriUfobParmStyle.SQLRI_PARMSTYLE_SQL)
      {
        _numNullParams = _numUserParameters;
      }
      else if ((_ufob->flow.parmStyle == sqlriUfobParmStyle.SQLRI_PARMSTYLE_GENNULLS) ||
               (_ufob->flow.parmStyle == sqlriUfobParmStyle.SQLRI_PARMSTYLE_DB2SQL_PROC))
      {
        // These styles pass all indicators as one Int16[] argument, so they take a single slot.
        _numNullParams = 1;
        _nullIndicatorArray = new short[_numUserParameters];
      }

      // The SQLSTATE, routine name, specific name and message strings take four slots.
      if (PassesSqlArguments)
        _numOtherParams += 4;
      if ((_ufob->flow.routineAttributes & SQLRI_UDF_SCRATCHP) != 0)
      {
        // The scratchpad lives in this manager, so it carries over between calls while cached
        sqludf_scratchpad* nativeScratchpad = (sqludf_scratchpad *)scratchpad.ToPointer();
        // The length comes from the native header. The copy is taken only here, at construction.
        _scratchpad = new Byte[nativeScratchpad->length];
        Marshal.Copy((IntPtr)nativeScratchpad->data, _scratchpad, 0, _scratchpad.Length);
        _numOtherParams++;
      }
      if (PassesCallType)
        _numOtherParams++;
      // The dbinfo wrapper is created once here and reused for every call.
      if ((_ufob->flow.routineAttributes & SQLRI_UDF_DBINFO) != 0)
      {
        _dbInfo = new sqlecDbinfo((sqlec_udf_dbinfo *)dbinfo.ToPointer());
        _numOtherParams++;
      }

      _invokerSQLSTATE = (sbyte *)invokerSQLSTATE.ToPointer();
      _invokerMessage = (sbyte *)invokerMessage.ToPointer();

      // Example: SQL style with 2 parameters, a scratchpad and a final call gives 2 + 2 + 4 + 1 +
      // 1 = 10 slots.
      _methodParameterArray = new object[_numUserParameters + _numNullParams + _numOtherParams];
      if (null != _nullIndicatorArray)
      {
        // Stored in the slot right after the user parameters, matching the Int16[] entry in
        // GetTypeArray.
        _methodParameterArray[_numUserParameters] = _nullIndicatorArray;
      }
      sqlecTrace.FncRetCode((int)TracePoints.IDB2Invoker_sqlecMethodManager, 0);
    }

    // SQLSTATE, routine name, specific name and message follow the null indicators
    private unsafe bool PassesSqlArguments
    {
      get
      {
        // Only the SQL and DB2SQL_PROC styles receive the four string arguments. GetTypeArray,
        // InvokeMethod and ProcessReturnParameters all branch on this.
        return (_ufob->flow.parmStyle == sqlriUfobParmStyle.SQLRI_PARMSTYLE_DB2SQL_PROC) ||
               (_ufob->flow.parmStyle == sqlriUfobParmStyle.SQLRI_PARMSTYLE_SQL);
      }
    }

    // The call type is passed to table functions and to routines declared with a final call
    private unsafe bool PassesCallType
    {
      get
      {
        // True when the final-call attribute bit is set or the routine is a table function. Each
        // call then receives one Int32 call-type argument.
        return ((_ufob->flow.routineAttributes & SQLRI_UDF_FINLCALL) != 0) ||
               (_ufob->flow.routineType == sqlriUfobRoutineType.SQLRI_FUNTYPE_TFUNT);
      }
    }

    ///<summary>Internal method.</summary>
    internal unsafe Type[] GetTypeArray()
    {
      // j advances through the signature in the same order InvokeMethod fills the argument array.
      int i, j = 0;
      sqlecTrace.FncEntry((int)TracePoints.IDB2Invoker_GetTypeArray);

      // A main routine takes the number of user parameters and the whole argument array
      if (_ufob->flow.progType == sqlriUfobProgType.SQLRI_PROGTYPE_MAIN)
      {
        // A main-style routine is described by two arguments instead of the per-parameter layout
        // below.
        sqlecTrace.FncRetCode((int)TracePoints.IDB2Invoker_GetTypeArray, 0);
        return new Type[] { typeof(Int32), typeof(Object[]) };
      }

      // Sized from the argument array, so every slot gets exactly one type when the counts agree.
      Type[] typeArray = new Type[_methodParameterArray.Length];
      for (i = 0; i < _numUserParameters; i++)
      {
        // Each user parameter's SQL type code picks a CLR type, made by-ref for OUT parameters.
        typeArray[j++] = MapParamToType(&(_ufob->noflow.psr[i].pflow));
      }
      if (_ufob->flow.parmStyle == sqlriUfobParmStyle.SQLRI_PARMSTYLE_SQL)
      {
        for (i = 0; i < _numUserParameters; i++)
        {
          // OUT parameters get a by-ref Int16 so the routine can hand back a null indicator
          // through Invoke.
          typeArray[j++] = ((_ufob->noflow.psr[i].pflow.psrFlags & SQLRI_UDF_OUT) != 0) ?
                           typeof(Int16).MakeByRefType() : typeof(Int16);
        }
      }
      else if (_numNullParams > 0)
      {
        // Reached for GENNULLS and DB2SQL_PROC, the styles with a single indicator array.
        typeArray[j++] = typeof(Int16[]);
      }
      if (PassesSqlArguments)
      {
        // SQLSTATE and message are by-ref so the routine can replace them. The two names in
        // between are plain inputs.
        typeArray[j++] = typeof(String).MakeByRefType();
        typeArray[j++] = typeof(String);
        typeArray[j++] = typeof(String);
        typeArray[j++] = typeof(String).MakeByRefType();
      }
      if (null != _scratchpad)
      {
        // The scratchpad is passed as a Byte[] by value; the routine sees and can change the
        // contents of the shared array.
        typeArray[j++] = typeof(Byte[]);
      }
      if (PassesCallType)
      {
        typeArray[j++] = typeof(Int32);
      }
      if (null != _dbInfo)
      {
        // The signature uses sqludf_dbinfo, the same declared type as the _dbInfo field.
        typeArray[j++] = typeof(IBM.Data.DB2.sqludf_dbinfo);
      }
      sqlecTrace.FncRetCode((int)TracePoints.IDB2Invoker_GetTypeArray, 0);
      return typeArray;
    }

    ///<summary>Internal method.</summary>
    internal unsafe bool LoadMethod()
    {
      // Stays false unless the whole lookup chain completes without throwing.
      bool loaded = false;
      sqlecTrace.FncEntry((int)TracePoints.IDB2Invoker_LoadMethod);
      try
      {
        // A null from Assembly.GetType for an unknown type name makes the next call throw, and
        // that lands in the catch below.
        _loadedMethod = sqlecAssemblyLoaderClass.GetAssembly(_modPath).GetType(_typeName).GetMethod(this);
        loaded = true;
      }
      catch (Exception e)
      {
        // Unwraps to the innermost exception so the logged text and the SQLCA message name the
        // root cause, such as a load or type error.
        while (null != e.InnerException)
          e = e.InnerException;
        sqlecTrace.LogErrStr((int)TracePoints.IDB2Invoker_LoadMethod,
                             (int)TracePoints.IDB2Invoker_LoadMethod_1,
                             e.ToString(),
                             0,
                             (int)SeverityLevels.SQLEC_SEVERITY_ERROR);
        // The failure is reported through the SQLCA and the caller gets false; no exception leaves
        // this method.
        sqlecNativeInterfaces.sqlecSetCAClassNotFound((IntPtr)_sqlca, (IntPtr)_ufob, e.Message);
      }
      sqlecTrace.FncRetCode((int)TracePoints.IDB2Invoker_LoadMethod, (loaded ? 0 : 1));
      return loaded;
    }

    // "start" of the meaty stuff...
    internal unsafe void InvokeMethod()
    {
      int i = 0, j = 0;
      short nullInd;
      // Decides whether input values are copied in on this call. It is true for procedures, for
      // non-table routines unless the call type is PLUS1, on MINUS2, and on MINUS1 when no final
      // call is declared. Otherwise the IN slots keep what the previous call left in the array.
      bool areCallingOnNullInput = false;
      sqlecTrace.FncEntry((int)TracePoints.IDB2Invoker_InvokeMethod);

      // Will metadata / signature processing have snuck in the NULL's?
      if ((_ufob->flow.routineType == sqlriUfobRoutineType.SQLRI_FUNTYPE_STPROC) ||
          ((_ufob->flow.routineType != sqlriUfobRoutineType.SQLRI_FUNTYPE_TFUNT) &&
           (_ufob->noflow.calltype != sqludf_call_type.SQLUDF_ENUM_CALLTYPE_PLUS1)) ||
          (_ufob->noflow.calltype == sqludf_call_type.SQLUDF_ENUM_CALLTYPE_MINUS2) ||
          (((_ufob->flow.routineAttributes & sqlecMethodManager.SQLRI_UDF_FINLCALL) == 0) &&
           _ufob->noflow.calltype == sqludf_call_type.SQLUDF_ENUM_CALLTYPE_MINUS1))
        areCallingOnNullInput = true;

      // set up input variables to the routine
      for (i = 0; i < _numUserParameters; i++)
      {
        // Each psr entry carries the type code, flags, lengths and the native value and indicator
        // pointers for one parameter.
        sqlecPsr* psr = &(_ufob->noflow.psr[i]);

        try
        {
          if ((psr->pflow.psrFlags & SQLRI_UDF_IN) != 0)  // Is this an IN parameter
          {
            if (areCallingOnNullInput)
            {
              // Reads the native indicator into nullInd. For a null input only XML gets a value
              // written; the indicator is what tells the routine the value is null.
              SetParamArrayValue(psr, _methodParameterArray, i, out nullInd);
              if (_ufob->flow.parmStyle == sqlriUfobParmStyle.SQLRI_PARMSTYLE_SQL)
              {
                // Under the SQL style the indicator is boxed as Int16 into that parameter's own
                // indicator slot.
                _methodParameterArray[_numUserParameters + i] = nullInd;
              }
              else if (_numNullParams > 0)
              {
                // Under the other indicator styles it goes into the shared array that the routine
                // receives.
                _nullIndicatorArray[i] = nullInd;
              }
            }
          }
          else
          { 
            // A parameter without the IN flag starts as null, with indicator -1, until the routine
            // assigns it.
            _methodParameterArray[i] = null;
            if (_ufob->flow.parmStyle == sqlriUfobParmStyle.SQLRI_PARMSTYLE_SQL)
            { 
              _methodParameterArray[_numUserParameters + i] = (Int16)(-1);
            }
            else if (_numNullParams > 0)
            { 
              _nullIndicatorArray[i] = -1;
            }
          }
        }
        catch (Exception e)
        {
          // The message names class, method and parameter index. The logged code is the
          // parameter's SQL type, which helps pin down conversion failures.
          String exMsg = "Class " + _typeName + ", function " + _functionName +
              ", parameter " + i + " caused exception " + e.Message;

          sqlecTrace.LogErrStr((int)TracePoints.IDB2Invoker_InvokeMethod,
                                (int)TracePoints.IDB2Invoker_InvokeMethod_1,
                                exMsg,
                                psr->pflow.psrType,
                                (int)SeverityLevels.SQLEC_SEVERITY_ERROR);
          throw e;
        }
      }

      // Skips to the first trailing slot, after the user parameters and indicator slots.
      j += _numUserParameters + _numNullParams;

      // Set up auxillary arguments 
      try
      {
        // Default SQLSTATE that can be overwritten by user code
        if (PassesSqlArguments)
        {
          // SQLSTATE starts as "00000" and the message as empty. The routine may overwrite both
          // through their by-ref parameters.
          _methodParameterArray[j++] = "00000";
          _methodParameterArray[j++] = _sqlfuncname;
          _methodParameterArray[j++] = _sqlspecname;
          _methodParameterArray[j++] = "";
        }
        if (null != _scratchpad)
        {
          // The same array instance every call, so data the routine writes into it is visible on
          // the next call.
          _methodParameterArray[j++] = _scratchpad;
        }
        if (PassesCallType)
        {
          // Passed as the enum's numeric value, matching the Int32 in GetTypeArray.
          _methodParameterArray[j++] = (int)_ufob->noflow.calltype;
        }
        if (null != _dbInfo)
        {
          _methodParameterArray[j++] = _dbInfo;
        }
      }
      catch (Exception e)
      {
        sqlecTrace.LogErrStr((int)TracePoints.IDB2Invoker_InvokeMethod,
                              (int)TracePoints.IDB2Invoker_InvokeMethod_2,
                              e.ToString(),
                              0,
                              (int)SeverityLevels.SQLEC_SEVERITY_ERROR);
        throw e;
      }

      // We need a reflected method
      try
      {
        object[] myParams;

        // Add a parameter if the routine is a main 
        if (_ufob->flow.progType == sqlriUfobProgType.SQLRI_PROGTYPE_MAIN)
        {
          // A main routine receives the user-parameter count and the whole argument array. It
          // reads and writes the elements directly, which ProcessReturnParameters later reads.
          myParams = new object[] { _numUserParameters, _methodParameterArray };
        }
        else
        {
          // MethodInfo.Invoke writes by-ref results back into this array, which is how
          // ProcessReturnParameters sees OUT values, indicators, SQLSTATE and message.
          myParams = _methodParameterArray;
        }
        // Invoked with a null target, so the method must be static. An exception from the routine
        // arrives wrapped in TargetInvocationException and is logged and rethrown below.
        _loadedMethod.Invoke(null, myParams);
      }
      catch (Exception e)
      {
        _methodParameterArray = null;
        sqlecTrace.LogErrStr((int)TracePoints.IDB2Invoker_InvokeMethod,
                                (int)TracePoints.IDB2Invoker_InvokeMethod_3,
                                e.Message,
                                0,
                                (int)SeverityLevels.SQLEC_SEVERITY_ERROR);
        throw e;
      }
      sqlecTrace.FncRetCode((int)TracePoints.IDB2Invoker_InvokeMethod, 0);
    }

    ///<summary>Internal method.</summary>
    internal unsafe bool ProcessReturnParameters(IntPtr processReturn)
    {
      // Stays false on every early return, so the caller can tell that the SQLCA has been set or
      // the copy-back stopped.
      bool succesful = false;
      int i, j = 0;
      int rc = 0;
      short[] nullIndicatorArray = null;
      sqlecPsr* psr = null;
      String udfMessage = null;
      byte[] udfMessageBytes = null;
      IntPtr uniMessage = IntPtr.Zero;
      String setSQLSTATE = null;
      // The caller's flag is set to 1 only when the SQLSTATE and call-type test below passes.
      int* success = (int *)processReturn;

      sqlecTrace.FncEntry((int)TracePoints.IDB2Invoker_ProcessReturnParameters);

      if (PassesSqlArguments)
      {
        // Reads the SQLSTATE slot after Invoke has written the routine's by-ref value back.
        setSQLSTATE = (String)_methodParameterArray[_numUserParameters + _numNullParams];
      }

      // If user didn't setup SQLSTATE, set default
      if (setSQLSTATE == null)
      {
        setSQLSTATE = "00000";
      }

      // Outputs are copied back only for SQLSTATE "00000" or one starting "01H". The routine must
      // also be a procedure, a routine with call type 0, or a non-table routine on MINUS1.
      // Example: a table function on any nonzero call type skips the copy even with "00000".
      if ((setSQLSTATE.CompareTo("00000") == 0 ||
           setSQLSTATE.StartsWith("01H")) &&
          !(_ufob->flow.routineType != sqlriUfobRoutineType.SQLRI_FUNTYPE_STPROC
            && _ufob->noflow.calltype != 0
            && (_ufob->flow.routineType == sqlriUfobRoutineType.SQLRI_FUNTYPE_TFUNT
                || _ufob->noflow.calltype != sqludf_call_type.SQLUDF_ENUM_CALLTYPE_MINUS1)))
      {
        *success = 1; // go!

        if (_numNullParams > 0 && _ufob->flow.parmStyle != sqlriUfobParmStyle.SQLRI_PARMSTYLE_SQL)
        {
          // The same Int16[] that InvokeMethod placed in this slot, now holding indicators the
          // routine set.
          nullIndicatorArray = (short[])_methodParameterArray[_numUserParameters];
        }
        // get out-params
        for (i = 0; i<_numUserParameters; i++)
        {
          try
          {
            psr = &(_ufob->noflow.psr[i]);
            if ((psr->pflow.psrFlags & SQLRI_UDF_OUT) != 0)         // output parm
            {
              if (_ufob->flow.parmStyle == sqlriUfobParmStyle.SQLRI_PARMSTYLE_SQL)
              {
                // The indicator slot holds a boxed Int16 written back from the by-ref argument;
                // any other boxed type makes this cast throw.
                SetParamReturnValue(psr, _methodParameterArray[i], (Int16)_methodParameterArray[_numUserParameters + i]);
              }
              else
              {
                if (_numNullParams > 0)
                {
                  SetParamReturnValue(psr, _methodParameterArray[i], nullIndicatorArray[i]);
                }
                else
                {
                   // With no indicators the value is written unless the returned object itself
                   // counts as null.
                   SetParamReturnValue(psr, _methodParameterArray[i], 0);
                }
              }

              // SetParamReturnValue reports truncation and range errors through the SQLCA rather
              // than exceptions. The loop stops at the first one and returns false, and any
              // earlier OUT values stay written.
              if (_sqlca->sqlcode != 0)
              {
                String msg = "Class " + _typeName + ", function " + _functionName +
                  ", return paramter " + i + " caused an error.";
                sqlecTrace.LogErrStr((int)TracePoints.IDB2Invoker_ProcessReturnParameters,
                                    (int)TracePoints.IDB2Invoker_ProcessReturnParameters_1,
                                    msg,
                                    _sqlca->sqlcode,
                                    (int)SeverityLevels.SQLEC_SEVERITY_ERROR);
                sqlecTrace.FncRetCode((int)TracePoints.IDB2Invoker_ProcessReturnParameters, 1);
                return succesful;
              }
            }
          }
          catch (Exception e)
          {
            // Covers cast failures such as a routine storing the wrong CLR type in an OUT slot.
            // The error is logged with the parameter's SQL type and rethrown.
            String exMsg = "Class " + _typeName + ", function " + _functionName +
              ", parameter " + i + " caused exception " + e.Message;

            sqlecTrace.LogErrStr((int)TracePoints.IDB2Invoker_ProcessReturnParameters,
                                    (int)TracePoints.IDB2Invoker_ProcessReturnParameters_2,
                                    exMsg,
                                    psr->pflow.psrType,
                                    (int)SeverityLevels.SQLEC_SEVERITY_ERROR);
            throw e;
          }
        }
      }

      // Points j at the SQLSTATE slot, the first of the four SQL-style strings.
      j += _numUserParameters + _numNullParams;

      if (PassesSqlArguments)
      {
        // Set the SQLSTATE of this run
        ASCIIEncoding encoder = new ASCIIEncoding();	//encoding for convert string to array
        // A SQLSTATE longer than 5 characters is reported as truncation. The success flag may
        // already have been set to 1 above.
        if (setSQLSTATE.Length > SQLSTATE_LENGTH)
        {
          sqlecTrace.LogErrStr((int)TracePoints.IDB2Invoker_ProcessReturnParameters,
                                   (int)TracePoints.IDB2Invoker_ProcessReturnParameters2_1,
                                   "Class " + _typeName + ", function " + _functionName + ", SQLSTATE is too long.",
                                   0,
                                   (int)SeverityLevels.SQLEC_SEVERITY_ERROR);
          sqlecNativeInterfaces.sqlecSetCATruncation((IntPtr)_sqlca, (IntPtr)_ufob);
          sqlecTrace.FncRetCode((int)TracePoints.IDB2Invoker_ProcessReturnParameters, 1);
          return succesful;
        }
        // Example: "00000" becomes 6 bytes, five characters plus a terminating zero. A shorter
        // string copies fewer bytes.
        udfMessageBytes = encoder.GetBytes(setSQLSTATE + '\0');
        // Encoders are terminated with a \0, pad this is SQLSTATE is short
        udfMessageBytes[udfMessageBytes.Length - 1] = 0;
        encoder = null; // be obvious for GC

        // At most 6 bytes are copied here, given the length check above.
        Marshal.Copy(udfMessageBytes, 0, (IntPtr)_invokerSQLSTATE, udfMessageBytes.Length);

        // *******************************************************
        // Set the SQLMessage of this run, dependent on last param
        // *******************************************************
        // Pick up the last two indexes, they are short fixed.
        j += 3;  // j was already incremented by lengths of NULL indicator array
        // After the three skipped slots (SQLSTATE, function name, specific name), j points at the
        // message slot the routine may have replaced by reference.
        udfMessage = (String)_methodParameterArray[j++];
        if (null == udfMessage)
        {
          sqlecTrace.LogErrStr((int)TracePoints.IDB2Invoker_ProcessReturnParameters,
                                                  (int)TracePoints.IDB2Invoker_ProcessReturnParameters2_2,
                                                  "Class " + _typeName + ", function " + _functionName + " SQL message is null",
                                                  0,
                                                  (int)SeverityLevels.SQLEC_SEVERITY_ERROR);
          // Unlike the other failures here, a null message ends the call with an exception instead
          // of a SQLCA status.
          throw new Exception("SQL message is null");
        }

        // udfMessage is a UCS2 String, and needs to move to invokerMessage which is UTF-8
        uniMessage = Marshal.StringToHGlobalUni(udfMessage);
        // The UTF-16 copy is converted into the invoker's message buffer for the routine's code
        // page, limited by SQL_MAX_MESSAGE (70). A nonzero return is reported as truncation.
        rc = sqlecNativeInterfaces.sqlecConvertUnicodeString(uniMessage,
          (IntPtr)_invokerMessage,
          udfMessage.Length,
          sqlecMethodManager.SQL_MAX_MESSAGE,
          1,
          _ufob->flow.routineCodepage);
        if (rc != 0)
        {
          sqlecTrace.LogErrStr((int)TracePoints.IDB2Invoker_ProcessReturnParameters,
                               (int)TracePoints.IDB2Invoker_ProcessReturnParameters2_3,
                               "Class " + _typeName + ", function " + _functionName +
                                 " error processing SQL Message, rc = " + rc,
                               0,
                               (int)SeverityLevels.SQLEC_SEVERITY_ERROR);
          sqlecNativeInterfaces.sqlecSetCATruncation((IntPtr)_sqlca, (IntPtr)_ufob);
          // The unmanaged copy is freed before the early return, the same as on the success path
          // below.
          Marshal.FreeHGlobal(uniMessage);
          uniMessage = IntPtr.Zero;
          sqlecTrace.FncRetCode((int)TracePoints.IDB2Invoker_ProcessReturnParameters, 1);
          return succesful;
        }
        Marshal.FreeHGlobal(uniMessage);
        uniMessage = IntPtr.Zero;
      }
      
      // Flag success
      succesful = true;

      if (uniMessage != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(uniMessage);
        uniMessage = IntPtr.Zero;
      }

      sqlecTrace.FncRetCode((int)TracePoints.IDB2Invoker_ProcessReturnParameters,
                              (succesful ? 0 : 1));
      return succesful;
    }

    /// <summary>
    /// Maps a parameter's SQL type code, together with its bit-data and OUT flags, to the CLR type
    /// used in the method signature.
    /// </summary>
    private static unsafe Type MapParamToType(sqlecPsrFlowed* pPsrFlow)
    {
      Type type;

      switch (pPsrFlow->psrType)
      {
        case SQLZ_TYP_SMALL:
          type = typeof(Int16);
          break;
        case SQLZ_TYP_INTEGER:
          type = typeof(Int32);
          break;
        case SQLZ_TYP_BIGINT:
          type = typeof(Int64);
          break;
        case SQLZ_TYP_DECIMAL:
          type = typeof(Decimal);
          break;
        case SQLZ_TYP_FLOAT:
          type = typeof(double);
          break;
        case SQLZ_TYP_FLOAT4:
          type = typeof(float);
          break;
        case SQLZ_TYP_TIME:
          type = typeof(TimeSpan);
          break;
        case SQLZ_TYP_DATE:
        case SQLZ_TYP_STAMP:
          type = typeof(DateTime);
          break;
        case SQLZ_TYP_CHAR:
        case SQLZ_TYP_VARCHAR:
        case SQLZ_TYP_LONG:
          // This could be a bytearray
          if ((pPsrFlow->psrFlags & SQLRI_UDF_FORBIT) != 0)
            type = typeof(Byte[]);
          else
            type = typeof(String);
          break;
        case SQLZ_TYP_CLOB:
        case SQLZ_TYP_DBCLOB:
        case SQLZ_TYP_GRAPHIC:
        case SQLZ_TYP_VARGRAPH:
        case SQLZ_TYP_LONGVARG:
          type = typeof(String);
          break;
        case SQLZ_TYP_BLOB:
          type = typeof(Byte[]);
          break;
        case SQLZ_TYP_XMLLOB:
          type = typeof(IBM.Data.DB2Types.DB2Xml);
          break;
        default:
          // An unknown type code aborts signature building. SetParamArrayValue and
          // SetParamReturnValue throw the same way.
          throw new Exception("Unknown parameter type (" + pPsrFlow->psrType + ") encountered on signature processing");
      }

      // Reassign to reference if this is an OUT value
      if ((pPsrFlow->psrFlags & SQLRI_UDF_OUT) != 0)
      {
        // Appending "&" to the full name makes Type.GetType return the by-ref form. Example: Int32
        // becomes "System.Int32&, " followed by its assembly name, the same result as
        // MakeByRefType.
        type = Type.GetType(type.FullName + "&, " + type.Assembly.FullName);
      }

      return type;
    }

    private static unsafe void SetParamArrayValue(sqlecPsr* pPsr, object[] routineArray, int arrayLocation, out Int16 nullIndic)
    {
      // Any nonzero native indicator means the value is null.
      nullIndic = *pPsr->pnoflow.nptr;
      if (nullIndic != 0) // Null
      {
        // XML has no CLR null to pass, so the DB2Xml.Null instance stands in.
        if ((pPsr->pflow.psrType == SQLZ_TYP_XMLLOB))
        {
          // We know do not have a .NET CLR NULL to pass so convert the DB2 NULL to a DB2.Xml.Null instance
          routineArray[arrayLocation] = IBM.Data.DB2Types.DB2Xml.Null;
        } // end if
        // just return null
        return;
      }

      switch (pPsr->pflow.psrType)
      {
        case SQLZ_TYP_SMALL:
          routineArray[arrayLocation] = *(Int16 *)pPsr->pnoflow.vptr;
          break;
        case SQLZ_TYP_INTEGER:
          routineArray[arrayLocation] = *(Int32 *)pPsr->pnoflow.vptr;
          break;
        case SQLZ_TYP_BIGINT:
          routineArray[arrayLocation] = *(Int64 *)pPsr->pnoflow.vptr;
          break;
        case SQLZ_TYP_FLOAT:
          routineArray[arrayLocation] = *(Double *)pPsr->pnoflow.vptr;
          break;
        case SQLZ_TYP_FLOAT4:
          routineArray[arrayLocation] = *(Single *)pPsr->pnoflow.vptr;
          break;
        case SQLZ_TYP_DECIMAL:
          {
            // Four ints copied in the decimal(int[]) layout (low, mid, high, flags).
            // SetParamReturnValue writes the same layout through decimal.GetBits.
            int[] decimalparts = new int[4];
            int* dp = (int *)pPsr->pnoflow.vptr;
            for (int i = 0; i < 4; i++, dp++)
            {
              decimalparts[i] = *dp;
            }
            routineArray[arrayLocation] = new decimal(decimalparts);
          }
          break;
        case SQLZ_TYP_DATE:
          // handle datatype (doesn't get formatted)
          {
            System.Globalization.DateTimeFormatInfo dtinfo;
            dtinfo = new DateTimeFormatInfo();
            dtinfo.ShortDatePattern = "yyyy-MM-dd";
            // The "d" format uses ShortDatePattern, so the null-terminated text must match
            // yyyy-MM-dd exactly or ParseExact throws.
            routineArray[arrayLocation] = DateTime.ParseExact(new string(pPsr->pnoflow.vptr), "d", dtinfo);
          }
          break;
        case SQLZ_TYP_TIME:
          // handle time type
          {
            // The null-terminated native text is parsed as hours, minutes and seconds.
            routineArray[arrayLocation] = TimeSpan.Parse(new string(pPsr->pnoflow.vptr));
          }
          break;
        case SQLZ_TYP_STAMP:
          {
            DateTimeFormatInfo dtinfo = new DateTimeFormatInfo();
            string stamp;
            stamp = new string(pPsr->pnoflow.vptr);
            // The pattern is trimmed to the stamp's length so shorter fractions parse. Example: a
            // 26-character stamp uses the 27-character pattern minus its last "f". A longer stamp
            // is cut to 27 characters, dropping fraction digits past the seventh.
            if (stamp.Length < SQLEC_STAMP_MAXFORMAT.Length)
              dtinfo.FullDateTimePattern = SQLEC_STAMP_MAXFORMAT.Substring(0, stamp.Length);
            else
            {
              dtinfo.FullDateTimePattern = SQLEC_STAMP_MAXFORMAT;
              if (stamp.Length > SQLEC_STAMP_MAXFORMAT.Length)
                stamp = stamp.Substring(0, SQLEC_STAMP_MAXFORMAT.Length);
            } // if
            routineArray[arrayLocation] = DateTime.ParseExact(stamp, "F", dtinfo);
          }
          break;
        case SQLZ_TYP_BLOB:
          {
            int length;
            // The BLOB buffer starts with a 4-byte length, with the data right after it.
            length = *(int *)pPsr->pnoflow.vptr;
            IntPtr dataAddress = (IntPtr)(pPsr->pnoflow.vptr + 4);
            routineArray[arrayLocation] = new Byte[length];
            Marshal.Copy(dataAddress, (Byte[])routineArray[arrayLocation], 0, length);
          }
          break;
        case SQLZ_TYP_CHAR:
          // Determine if this is binary data and not a string
          if ((pPsr->pflow.psrFlags & SQLRI_UDF_FORBIT) != 0)
          {
            // Fixed-length bit data is always copied at the declared length clen, with no length
            // prefix.
            routineArray[arrayLocation] = new Byte[pPsr->pflow.psrLen.clen];
            Marshal.Copy((IntPtr)(pPsr->pnoflow.vptr), (Byte[])routineArray[arrayLocation], 0, pPsr->pflow.psrLen.clen);
          }
          else
          {
            goto case SQLZ_TYP_CLOB;
          }
          break;
        case SQLZ_TYP_VARCHAR:
        case SQLZ_TYP_LONG:
          if ((pPsr->pflow.psrFlags & SQLRI_UDF_FORBIT) != 0)
          {
            // Varying bit data has a 2-byte length prefix ahead of the bytes.
            Int16 vclength = *(Int16 *)pPsr->pnoflow.vptr;
            routineArray[arrayLocation] = new Byte[vclength];
            IntPtr dataAddress = (IntPtr)(pPsr->pnoflow.vptr + 2);
            Marshal.Copy(dataAddress, (Byte[])routineArray[arrayLocation], 0, vclength);
            break;
          }
          goto case SQLZ_TYP_CLOB;
        case SQLZ_TYP_CLOB:
        case SQLZ_TYP_GRAPHIC:
        case SQLZ_TYP_VARGRAPH:
        case SQLZ_TYP_LONGVARG:
        case SQLZ_TYP_DBCLOB:
          {
            int length;
            // The length is a count of bytes, as SetParamReturnValue writes it, and PtrToStringUni
            // takes a count of characters.
            length = *(int*)pPsr->pnoflow.vptr;
            IntPtr dataAddress = (IntPtr)(pPsr->pnoflow.vptr + 4);
            // Example: a prefix of 10 bytes yields 5 UTF-16 characters.
            routineArray[arrayLocation] = Marshal.PtrToStringUni(dataAddress, length / 2);
          }
          break;
        case SQLZ_TYP_XMLLOB:
          {
            int length;
            length = *(int *)pPsr->pnoflow.vptr;
            IntPtr dataAddress = (IntPtr)(pPsr->pnoflow.vptr + 4);
            Byte[] rawBytes = new byte[length];
            // The XML buffer has the same 4-byte length prefix. The raw bytes are handed to
            // DB2ConnPool.InternalOperation4 to build the argument.
            Marshal.Copy(dataAddress, rawBytes, 0, length);
            routineArray[arrayLocation] = DB2ConnPool.InternalOperation4(rawBytes);
            break;
          } // SQLZ_TYP_XMLLOB
        default:
          throw new Exception("Unknown parameter type (" + pPsr->pflow.psrType + ") encountered on input processing");
      }
    }

    /// <summary>
    /// Converts one returned CLR value into the native value and indicator buffers. Failures are
    /// signalled through the SQLCA or by throwing.
    /// </summary>
    private unsafe void SetParamReturnValue(sqlecPsr* pPsr, object methodParam, Int16 nullIndic)
    {
      // we do not need to check the sqlind field, the param will be null we need to set it back
      *pPsr->pnoflow.nptr = nullIndic;

      // A method can return DBNull without specifying the containing type as nullable, it is
      // permissable to return the type itself instead of a nullable
      if (methodParam == null)
      {
        // A null reference is sent back as SQL NULL even when the caller's indicator was 0.
        nullIndic = -1;
      }
      else
      {
        // DB2 types that implement INullable and report IsNull are also sent back as SQL NULL.
        if (typeof(IBM.Data.DB2Types.INullable).IsInstanceOfType(methodParam))
        {
          if (((IBM.Data.DB2Types.INullable)methodParam).IsNull)
          {
            // just return null
            nullIndic = -1;
          }
        }
      }

      *(pPsr->pnoflow.nptr) = nullIndic;

      // Any nonzero indicator, including -1 set by the routine itself, leaves the native value
      // buffer untouched.
      if (nullIndic != 0)
        return;

      switch (pPsr->pflow.psrType)
      {
        case SQLZ_TYP_SMALL:
          *(Int16 *)pPsr->pnoflow.vptr = (Int16)methodParam;
          break;
        case SQLZ_TYP_INTEGER:
          *(Int32 *)pPsr->pnoflow.vptr = (Int32)methodParam;
          break;
        case SQLZ_TYP_BIGINT:
          *(Int64 *)pPsr->pnoflow.vptr = (Int64)methodParam;
          break;
        case SQLZ_TYP_FLOAT:
          *(Double *)pPsr->pnoflow.vptr = (Double)methodParam;
          break;
        case SQLZ_TYP_FLOAT4:
          *(float *)pPsr->pnoflow.vptr = (float)methodParam;
          break;
        case SQLZ_TYP_TIME:
          {
            TimeSpan val;
            String strVal;
            ASCIIEncoding enc;
            Byte[] bytes;

            val = (TimeSpan)methodParam;
            // Only non-negative durations under one day can become a TIME value; anything else is
            // flagged out of range in the SQLCA.
            if ((val.Ticks < 0) || val.Days > 0)
            {
              sqlecNativeInterfaces.sqlecSetCAOutOfRange((IntPtr)_sqlca);
              return;
            }
            // For durations under a day TimeSpan.ToString gives "hh:mm:ss" followed by optional
            // fraction digits. Example: 1h 2m 3.5s gives "01:02:03.5000000", cut to "01:02:03".
            strVal = val.ToString().Substring(0, 8); // Drop the microsends
            enc = new ASCIIEncoding();
            bytes = enc.GetBytes(strVal + '\0');// add terminator
            bytes[bytes.Length - 1] = 0;
            enc = null; // be obvious for GC
            // Make sure that data will fit in target
            if (pPsr->pflow.psrBytes < bytes.Length - 1)
            {
              throw new Exception("Length violation extracting a time value");
            }

            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, (IntPtr)(pPsr->pnoflow.vptr), bytes.Length);
          }
          break;
        case SQLZ_TYP_DATE:
          {
            String strVal;
            ASCIIEncoding enc;
            Byte[] bytes;

            // Written as the same yyyy-MM-dd text that SetParamArrayValue parses on input.
            strVal = ((DateTime)methodParam).ToString("yyyy-MM-dd");
            // field format[ YYYY MON DD HH MIN SEC _n[9]] // 32[YYYY MON DD] + sign
            enc = new ASCIIEncoding();
            bytes = enc.GetBytes(strVal + '\0');// add terminator
            bytes[bytes.Length - 1] = 0;
            enc = null; // be obvious for GC

            // Make sure that data will fit in target
            if (pPsr->pflow.psrBytes < bytes.Length - 1)
            {
              throw new Exception("Length violation extracting a date value");
            }

            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, (IntPtr)(pPsr->pnoflow.vptr), bytes.Length);
          }
          break;

        case SQLZ_TYP_STAMP:
          {
            String strVal;
            ASCIIEncoding enc;
            Byte[] bytes;
            int count;

            // The 27-character stamp plus its terminator makes 28 bytes.
            strVal = ((DateTime)methodParam).ToString(SQLEC_STAMP_MAXFORMAT);
            // field format[ YYYY MON DD HH MIN SEC _n[9]] // 32[YYYY MON DD] + sign
            enc = new ASCIIEncoding();
            bytes = enc.GetBytes(strVal + '\0');// add terminator
            bytes[bytes.Length - 1] = 0;
            enc = null; // be obvious for GC

            count = bytes.Length;
            // Make sure that data will fit in target
            if (pPsr->pflow.psrBytes < count)
            {
              // When the buffer is smaller, the text is cut and its last copied byte becomes the
              // terminator. Example: psrBytes 27 keeps 26 characters plus the zero.
              count = (int)pPsr->pflow.psrBytes;
              // ensure that the last element is a string terminator
              bytes[count - 1] = 0;
            }

            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, (IntPtr)(pPsr->pnoflow.vptr), count);
            break;
          }
        case SQLZ_TYP_DECIMAL:
          {
            int* int_ptr = (int *)pPsr->pnoflow.vptr;
            // decimal.GetBits returns the four ints that SetParamArrayValue reassembles with the
            // decimal(int[]) constructor.
            int[] bits = decimal.GetBits((decimal)methodParam);

            for (int i = 0; i < 4; i++, int_ptr++)
            {
              *int_ptr = bits[i];
            }
          }
          break;
        case SQLZ_TYP_BLOB:
          {
            Byte[] bytes = (Byte[])methodParam;
            // A BLOB longer than the declared length clen is reported as truncation and nothing is
            // written.
            if (bytes.Length > pPsr->pflow.psrLen.clen)
            {
              sqlecNativeInterfaces.sqlecSetCATruncation((IntPtr)_sqlca, (IntPtr)_ufob);
              return;
            }

            *(Int32 *)pPsr->pnoflow.vptr = bytes.Length;
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, (IntPtr)(pPsr->pnoflow.vptr + 4), bytes.Length);
          }
          break;
        case SQLZ_TYP_CHAR:
          if ((pPsr->pflow.psrFlags & SQLRI_UDF_FORBIT) != 0)
          {
            Byte[] bytes = (Byte[])methodParam;
            // Fixed-length bit data must match clen exactly; a shorter or longer array is also
            // reported as truncation.
            if (bytes.Length != pPsr->pflow.psrLen.clen)
            {
              sqlecNativeInterfaces.sqlecSetCATruncation((IntPtr)_sqlca, (IntPtr)_ufob);
              return;
            }
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, (IntPtr)(pPsr->pnoflow.vptr), bytes.Length);
          }
          else
          {
            goto case SQLZ_TYP_CLOB;
          }
          break;
        case SQLZ_TYP_VARCHAR:
        case SQLZ_TYP_LONG:
          if ((pPsr->pflow.psrFlags & SQLRI_UDF_FORBIT) != 0)
          {
            Byte[] bytes = (Byte[])methodParam;
            if (bytes.Length > pPsr->pflow.psrLen.clen)
            {
              sqlecNativeInterfaces.sqlecSetCATruncation((IntPtr)_sqlca, (IntPtr)_ufob);
              return;
            }
            *(Int16 *)pPsr->pnoflow.vptr = (Int16)(bytes.Length);
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, (IntPtr)(pPsr->pnoflow.vptr + 2), bytes.Length);
            break;
          }
          goto case SQLZ_TYP_CLOB;
        case SQLZ_TYP_CLOB:
        case SQLZ_TYP_GRAPHIC:
        case SQLZ_TYP_VARGRAPH:
        case SQLZ_TYP_LONGVARG:
        case SQLZ_TYP_DBCLOB:
          {
            String str;

            str = (String)methodParam;
            char[] sarr = str.ToCharArray();
            int strlen = str.Length;
            // Failsafe
            if (strlen * 2 + 4 > pPsr->pflow.psrBytes)
            {
              sqlecNativeInterfaces.sqlecSetCATruncation((IntPtr)_sqlca, (IntPtr)_ufob);
              return;
            }
            *(Int32 *)pPsr->pnoflow.vptr = strlen * 2;
            System.Runtime.InteropServices.Marshal.Copy(sarr, 0, (IntPtr)(pPsr->pnoflow.vptr + 4), strlen);
          }
          break;
        case SQLZ_TYP_XMLLOB:
          {
            IBM.Data.DB2Types.DB2Xml db2xmlVal;

            db2xmlVal = (IBM.Data.DB2Types.DB2Xml)methodParam;
            // The serialized XML bytes are checked against clen and written with a 4-byte length
            // prefix.
            Byte[] bytes = db2xmlVal.GetBytes();

            if (bytes.Length > pPsr->pflow.psrLen.clen)
            {
              sqlecNativeInterfaces.sqlecSetCATruncation((IntPtr)_sqlca, (IntPtr)_ufob);
              return;
            }

            *(Int32 *)pPsr->pnoflow.vptr = bytes.Length;           
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, (IntPtr)(pPsr->pnoflow.vptr + 4), bytes.Length);

            break;
          }
        default:
          throw new Exception("Unknown parameter type (" + pPsr->pflow.psrType + ") encountered on output processing");
      }
    }

  }
}

// Stand-in for the engine's fenced routine process, which is not rebuilt here. It lays out one
// native ufob from its command line and drives the routine loader through Idb2RoutineLoaderClass,
// in the engine's order: setup of the user domain, verify, one run per call, close.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using IBM.Data.DB2;
using IBM.Data.DB2.Routine;

namespace RoutineHost
{
  public static class Program
  {
    internal const string Usage =
      "usage: RoutineHost.exe [-procedure|-function|-tablefunction] [-style SQL|GENERAL|GENNULLS|DB2SQL] " +
      "[-control SAFE|FILEREAD|FILEWRITE|NETWORK|UNSAFE] [-scratchpad] [-finalcall] [-dbinfo] [-main] " +
      "[-resultsets N] [-calls N] ASSEMBLY:CLASS!METHOD [MODE:TYPE[=VALUE] ...]";

    /// <summary>
    /// Runs the routine that args describe and prints each call's outcome; returns 0, 1 where a
    /// call, the setup or the verify ended with a negative sqlcode, or 2 for a wrong command line.
    /// </summary>
    public static int Main(string[] args)
    {
      HostUfob ufob;
      try
      {
        ufob = new HostUfob(args);
      }
      catch (FormatException e)
      {
        Console.WriteLine(e.Message);
        Console.WriteLine(Usage);
        return 2;
      }
      using (ufob)
      {
        Idb2RoutineLoaderClass loader = new sqlecRoutineLoaderClass();
        loader.sqlecSetupUserDomain(ufob.Sqlca, ufob.ExecutionControl);
        if (ufob.SqlCode < 0)
        {
          Console.WriteLine("setup: " + ufob.DescribeSqlca());
          return 1;
        }
        loader.sqlecVerifyDotNetUfob(ufob.Ufob, HostUfob.UfobSize, ufob.Sqlca);
        if (ufob.SqlCode < 0)
        {
          Console.WriteLine("verify: " + ufob.DescribeSqlca());
          return 1;
        }

        int rc = 0;
        bool fetchesDone = false;
        // Fetches stop after -calls fetches here even when SQLSTATE 02000 has not come. The engine
        // fetches until the table function gives 02000 or the query needs no more rows.
        foreach (int callType in ufob.CallPlan())
        {
          bool fetch = ufob.IsTableFunction && 0 == callType;
          if (fetch && fetchesDone)
            continue;
          ufob.Call(loader, callType);
          ufob.Print(Console.Out);
          if (ufob.SqlCode < 0)
          {
            rc = 1;
            break;
          }
          fetchesDone |= fetch && "02000" == ufob.RoutineSqlState;
        }
        loader.sqlecCloseNativeContext(ufob.NativeThreadID, ufob.Ufob, 1);
        return rc;
      }
    }
  }

  /// <summary>
  /// One parameter of the routine as the command line gives it: MODE:TYPE[=VALUE].
  /// </summary>
  internal sealed class HostParameter
  {
    internal string Text;
    internal short Type;
    internal uint Flags;
    internal int Length;
    internal uint Bytes;
    internal string Value;

    private static readonly Dictionary<string, short> __types = new Dictionary<string, short>
    {
      { "SMALLINT", sqlecMethodManager.SQLZ_TYP_SMALL }, { "INTEGER", sqlecMethodManager.SQLZ_TYP_INTEGER },
      { "BIGINT", sqlecMethodManager.SQLZ_TYP_BIGINT }, { "REAL", sqlecMethodManager.SQLZ_TYP_FLOAT4 },
      { "DOUBLE", sqlecMethodManager.SQLZ_TYP_FLOAT }, { "DECIMAL", sqlecMethodManager.SQLZ_TYP_DECIMAL },
      { "DATE", sqlecMethodManager.SQLZ_TYP_DATE }, { "TIME", sqlecMethodManager.SQLZ_TYP_TIME },
      { "TIMESTAMP", sqlecMethodManager.SQLZ_TYP_STAMP }, { "CHAR", sqlecMethodManager.SQLZ_TYP_CHAR },
      { "VARCHAR", sqlecMethodManager.SQLZ_TYP_VARCHAR }, { "LONGVARCHAR", sqlecMethodManager.SQLZ_TYP_LONG },
      { "CLOB", sqlecMethodManager.SQLZ_TYP_CLOB }, { "GRAPHIC", sqlecMethodManager.SQLZ_TYP_GRAPHIC },
      { "VARGRAPHIC", sqlecMethodManager.SQLZ_TYP_VARGRAPH }, { "LONGVARGRAPHIC", sqlecMethodManager.SQLZ_TYP_LONGVARG },
      { "DBCLOB", sqlecMethodManager.SQLZ_TYP_DBCLOB }, { "BLOB", sqlecMethodManager.SQLZ_TYP_BLOB },
      { "XML", sqlecMethodManager.SQLZ_TYP_XMLLOB },
    };

    internal HostParameter(string text)
    {
      int colon = text.IndexOf(':');
      int equals = text.IndexOf('=');
      Text = equals < 0 ? text : text.Substring(0, equals);
      string mode = colon < 0 ? "" : text.Substring(0, colon);
      string type = equals < 0 ? text.Substring(colon + 1) : text.Substring(colon + 1, equals - colon - 1);
      Value = equals < 0 ? null : text.Substring(equals + 1);

      if ("IN" == mode) Flags = sqlecMethodManager.SQLRI_UDF_IN;
      else if ("OUT" == mode) Flags = sqlecMethodManager.SQLRI_UDF_OUT;
      else if ("INOUT" == mode) Flags = sqlecMethodManager.SQLRI_UDF_IN | sqlecMethodManager.SQLRI_UDF_OUT;
      else throw new FormatException("parameter " + text + ": MODE is IN, OUT or INOUT");

      if (type.EndsWith("FORBIT"))
      {
        Flags |= sqlecMethodManager.SQLRI_UDF_FORBIT;
        type = type.Substring(0, type.Length - "FORBIT".Length).TrimEnd();
      }
      int paren = type.IndexOf('(');
      if (paren > 0 && type.EndsWith(")"))
      {
        Length = int.Parse(type.Substring(paren + 1, type.Length - paren - 2), CultureInfo.InvariantCulture);
        type = type.Substring(0, paren);
      }
      if (!__types.TryGetValue(type, out Type) || (IsBit && Type > sqlecMethodManager.SQLZ_TYP_LONG))
        throw new FormatException("parameter " + text + ": unknown TYPE");

      switch (Type)
      {
        case sqlecMethodManager.SQLZ_TYP_SMALL: Bytes = 2; break;
        case sqlecMethodManager.SQLZ_TYP_INTEGER:
        case sqlecMethodManager.SQLZ_TYP_FLOAT4: Bytes = 4; break;
        case sqlecMethodManager.SQLZ_TYP_BIGINT:
        case sqlecMethodManager.SQLZ_TYP_FLOAT: Bytes = 8; break;
        case sqlecMethodManager.SQLZ_TYP_DECIMAL: Bytes = 16; break;
        // dates and times are text with a terminating null byte
        case sqlecMethodManager.SQLZ_TYP_DATE: Bytes = 11; break;
        case sqlecMethodManager.SQLZ_TYP_TIME: Bytes = 9; break;
        case sqlecMethodManager.SQLZ_TYP_STAMP: Bytes = 28; break;
        default:
          if (0 == Length)
            throw new FormatException("parameter " + text + ": TYPE needs a length (n)");
          if (sqlecMethodManager.SQLZ_TYP_BLOB == Type || sqlecMethodManager.SQLZ_TYP_XMLLOB == Type)
            Bytes = 4 + (uint)Length;
          else if (IsBit)
            Bytes = (uint)Length + (sqlecMethodManager.SQLZ_TYP_CHAR == Type ? 0u : 2u);
          else
            Bytes = 4 + 2 * (uint)Length;
          break;
      }
      if (0 == Length)
        Length = (int)Bytes;
    }

    internal bool IsBit { get { return 0 != (Flags & sqlecMethodManager.SQLRI_UDF_FORBIT); } }
    internal bool IsIn { get { return 0 != (Flags & sqlecMethodManager.SQLRI_UDF_IN); } }
    internal bool IsOut { get { return 0 != (Flags & sqlecMethodManager.SQLRI_UDF_OUT); } }
    internal bool IsNull { get { return null == Value || "NULL" == Value; } }

    /// <summary>
    /// Writes the value into the buffer as sqlecMethodManager.SetParamArrayValue reads it.
    /// </summary>
    internal unsafe void Write(byte* buffer)
    {
      CultureInfo inv = CultureInfo.InvariantCulture;
      byte[] bytes;
      switch (Type)
      {
        case sqlecMethodManager.SQLZ_TYP_SMALL: *(short*)buffer = short.Parse(Value, inv); return;
        case sqlecMethodManager.SQLZ_TYP_INTEGER: *(int*)buffer = int.Parse(Value, inv); return;
        case sqlecMethodManager.SQLZ_TYP_BIGINT: *(long*)buffer = long.Parse(Value, inv); return;
        case sqlecMethodManager.SQLZ_TYP_FLOAT4: *(float*)buffer = float.Parse(Value, inv); return;
        case sqlecMethodManager.SQLZ_TYP_FLOAT: *(double*)buffer = double.Parse(Value, inv); return;
        case sqlecMethodManager.SQLZ_TYP_DECIMAL:
          Marshal.Copy(decimal.GetBits(decimal.Parse(Value, inv)), 0, (IntPtr)buffer, 4);
          return;
        case sqlecMethodManager.SQLZ_TYP_DATE:
        case sqlecMethodManager.SQLZ_TYP_TIME:
        case sqlecMethodManager.SQLZ_TYP_STAMP:
          bytes = Encoding.ASCII.GetBytes(Value);
          Copy(bytes, buffer, Bytes - 1);
          return;
        case sqlecMethodManager.SQLZ_TYP_BLOB:
        case sqlecMethodManager.SQLZ_TYP_XMLLOB:
          bytes = sqlecMethodManager.SQLZ_TYP_BLOB == Type ? FromHex(Value) : Encoding.UTF8.GetBytes(Value);
          *(int*)buffer = Copy(bytes, buffer + 4, (uint)Length);
          return;
      }
      if (IsBit && sqlecMethodManager.SQLZ_TYP_CHAR == Type)
        Copy(FromHex(Value), buffer, (uint)Length);
      else if (IsBit)
        *(short*)buffer = (short)Copy(FromHex(Value), buffer + 2, (uint)Length);
      else
        // strings go as a count of bytes followed by UTF-16 text
        *(int*)buffer = Copy(Encoding.Unicode.GetBytes(Value), buffer + 4, 2 * (uint)Length);
    }

    /// <summary>
    /// Reads the value back as sqlecMethodManager.SetParamReturnValue writes it.
    /// </summary>
    internal unsafe string Read(byte* buffer)
    {
      CultureInfo inv = CultureInfo.InvariantCulture;
      switch (Type)
      {
        case sqlecMethodManager.SQLZ_TYP_SMALL: return (*(short*)buffer).ToString(inv);
        case sqlecMethodManager.SQLZ_TYP_INTEGER: return (*(int*)buffer).ToString(inv);
        case sqlecMethodManager.SQLZ_TYP_BIGINT: return (*(long*)buffer).ToString(inv);
        case sqlecMethodManager.SQLZ_TYP_FLOAT4: return (*(float*)buffer).ToString("R", inv);
        case sqlecMethodManager.SQLZ_TYP_FLOAT: return (*(double*)buffer).ToString("R", inv);
        case sqlecMethodManager.SQLZ_TYP_DECIMAL:
          int[] bits = new int[4];
          Marshal.Copy((IntPtr)buffer, bits, 0, 4);
          return new decimal(bits).ToString(inv);
        case sqlecMethodManager.SQLZ_TYP_DATE:
        case sqlecMethodManager.SQLZ_TYP_TIME:
        case sqlecMethodManager.SQLZ_TYP_STAMP:
          return new string((sbyte*)buffer, 0, Terminated(buffer, (int)Bytes), Encoding.ASCII);
        case sqlecMethodManager.SQLZ_TYP_BLOB:
          return ToHex(buffer + 4, *(int*)buffer);
        case sqlecMethodManager.SQLZ_TYP_XMLLOB:
          return new string((sbyte*)buffer, 4, *(int*)buffer, Encoding.UTF8);
      }
      if (IsBit && sqlecMethodManager.SQLZ_TYP_CHAR == Type)
        return ToHex(buffer, Length);
      if (IsBit)
        return ToHex(buffer + 2, *(short*)buffer);
      // the loader writes the length of the UTF-16 text in bytes
      return new string((char*)(buffer + 4), 0, *(int*)buffer / 2);
    }

    private static unsafe int Copy(byte[] bytes, byte* target, uint room)
    {
      if (bytes.Length > room)
        throw new FormatException("value of " + bytes.Length + " bytes does not fit in " + room);
      Marshal.Copy(bytes, 0, (IntPtr)target, bytes.Length);
      return bytes.Length;
    }

    internal static unsafe int Terminated(byte* buffer, int room)
    {
      int length = 0;
      while (length < room && 0 != buffer[length])
        length++;
      return length;
    }

    private static byte[] FromHex(string hex)
    {
      byte[] bytes = new byte[hex.Length / 2];
      for (int i = 0; i < bytes.Length; i++)
        bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
      return bytes;
    }

    private static unsafe string ToHex(byte* bytes, int length)
    {
      StringBuilder hex = new StringBuilder();
      for (int i = 0; i < length; i++)
        hex.Append(bytes[i].ToString("X2", CultureInfo.InvariantCulture));
      return hex.ToString();
    }
  }

  /// <summary>
  /// The native memory of one routine: the ufob with its psr entries and their buffers, the
  /// sqlca, the SQLSTATE and message buffers, the scratchpad, the DBINFO and processReturn.
  /// </summary>
  public unsafe sealed class HostUfob : IDisposable
  {
    public static readonly int UfobSize = sizeof(sqlecUfob);

    private static readonly string[] __controls = { "SAFE", "FILEREAD", "FILEWRITE", "NETWORK", "UNSAFE" };

    private readonly List<IntPtr> _allocations = new List<IntPtr>();
    private readonly List<HostParameter> _parameters = new List<HostParameter>();
    private readonly sqlecUfob* _ufob;
    private readonly int _calls = 1;

    public readonly IntPtr Sqlca;
    public readonly IntPtr InvokerSqlState;
    public readonly IntPtr InvokerMessage;
    public readonly IntPtr Scratchpad;
    public readonly IntPtr DbInfo;
    public readonly IntPtr ProcessReturn;
    public readonly IntPtr NativeThreadID = (IntPtr)Thread.CurrentThread.ManagedThreadId;
    public readonly int ExecutionControl = 1;

    public HostUfob(string[] args)
    {
      sqlriUfobRoutineType routineType = sqlriUfobRoutineType.SQLRI_FUNTYPE_STPROC;
      sqlriUfobParmStyle style = sqlriUfobParmStyle.SQLRI_PARMSTYLE_SQL;
      sqlriUfobProgType progType = sqlriUfobProgType.SQLRI_PROGTYPE_SUB;
      ulong attributes = 0;
      int resultSets = 0;
      string externalName = null;
      int a = 0;

      for (; a < args.Length && args[a].StartsWith("-"); a++)
      {
        switch (args[a])
        {
          case "-procedure": routineType = sqlriUfobRoutineType.SQLRI_FUNTYPE_STPROC; break;
          case "-function": routineType = sqlriUfobRoutineType.SQLRI_FUNTYPE_SFUNT; break;
          case "-tablefunction": routineType = sqlriUfobRoutineType.SQLRI_FUNTYPE_TFUNT; break;
          case "-scratchpad": attributes |= sqlecMethodManager.SQLRI_UDF_SCRATCHP; break;
          case "-finalcall": attributes |= sqlecMethodManager.SQLRI_UDF_FINLCALL; break;
          case "-dbinfo": attributes |= sqlecMethodManager.SQLRI_UDF_DBINFO; break;
          case "-main": progType = sqlriUfobProgType.SQLRI_PROGTYPE_MAIN; break;
          case "-style":
            switch (Option(args, ++a))
            {
              case "SQL": style = sqlriUfobParmStyle.SQLRI_PARMSTYLE_SQL; break;
              case "GENERAL": style = sqlriUfobParmStyle.SQLRI_PARMSTYLE_GENERAL; break;
              case "GENNULLS": style = sqlriUfobParmStyle.SQLRI_PARMSTYLE_GENNULLS; break;
              case "DB2SQL": style = sqlriUfobParmStyle.SQLRI_PARMSTYLE_DB2SQL_PROC; break;
              default: throw new FormatException("unknown style " + args[a]);
            }
            break;
          case "-control":
            ExecutionControl = Array.IndexOf(__controls, Option(args, ++a)) + 1;
            if (0 == ExecutionControl)
              throw new FormatException("unknown control " + args[a]);
            break;
          case "-resultsets": resultSets = Number(args, ++a); break;
          case "-calls": _calls = Number(args, ++a); break;
          default: throw new FormatException("unknown option " + args[a]);
        }
      }
      if (a == args.Length || args[a].IndexOf('!') < 0 || args[a].LastIndexOf(':', args[a].IndexOf('!')) < 0)
        throw new FormatException("EXTERNAL NAME ASSEMBLY:CLASS!METHOD is missing");
      externalName = args[a++];
      for (; a < args.Length; a++)
        _parameters.Add(new HostParameter(args[a]));

      _ufob = (sqlecUfob*)Allocate(sizeof(sqlecUfob));
      Sqlca = Allocate(sizeof(sqlecSqlca));
      InvokerSqlState = Allocate(6);
      InvokerMessage = Allocate(sqlecMethodManager.SQL_MAX_MESSAGE + 1);
      Scratchpad = Allocate(sizeof(sqludf_scratchpad));
      ((sqludf_scratchpad*)Scratchpad)->length = sqlecDB2Constants.SQLUDF_SCRATCHPAD_LEN;
      ProcessReturn = Allocate(sizeof(int));

      _ufob->noflow.CA = (sqlecSqlca*)Sqlca;
      byte[] name = Encoding.UTF8.GetBytes(externalName);
      sqlecSstr* fmodname = (sqlecSstr*)Allocate(sizeof(sqlecSstr) + name.Length);
      fmodname->str_len = (ushort)name.Length;
      Marshal.Copy(name, 0, (IntPtr)fmodname->str, name.Length);
      _ufob->noflow.fmodname = fmodname;

      // the routine is named for the user's schema and the method; its specific name is made from
      // its definition, as the engine makes one for a routine created without it
      string method = externalName.Substring(externalName.LastIndexOf('!') + 1);
      string user = Environment.UserName.ToUpperInvariant();
      uint hash = 2166136261;
      foreach (char c in string.Join(" ", args, 0, a - _parameters.Count) + " " + string.Join(" ", _parameters.ConvertAll(p => p.Text).ToArray()))
        hash = (hash ^ c) * 16777619;
      _ufob->flow.fqfnamelen = SetText(_ufob->flow.fqfname, 387, user + "." + method.ToUpperInvariant());
      _ufob->flow.finstnamelen = SetText(_ufob->flow.finstname, 129, "SQL" + hash.ToString("D10", CultureInfo.InvariantCulture));

      _ufob->flow.routineType = routineType;
      _ufob->flow.parmStyle = style;
      _ufob->flow.progType = progType;
      _ufob->flow.routineAttributes = attributes;
      _ufob->flow.numResultSets = (ushort)resultSets;
      _ufob->flow.executionControlLvl = (sbyte)ExecutionControl;
      _ufob->flow.routineCodepage = 1208;
      _ufob->flow.nbrparms = (ushort)_parameters.Count;

      _ufob->noflow.psr = (sqlecPsr*)Allocate(sizeof(sqlecPsr) * _parameters.Count);
      for (int i = 0; i < _parameters.Count; i++)
      {
        HostParameter parameter = _parameters[i];
        sqlecPsr* psr = &_ufob->noflow.psr[i];
        psr->pflow.psrType = parameter.Type;
        psr->pflow.psrFlags = parameter.Flags;
        psr->pflow.psrLen.clen = parameter.Length;
        psr->pflow.psrBytes = parameter.Bytes;
        psr->pnoflow.vptr = (sbyte*)Allocate((int)parameter.Bytes);
        psr->pnoflow.nptr = (short*)Allocate(sizeof(short));
        *psr->pnoflow.nptr = (short)(parameter.IsIn && !parameter.IsNull ? 0 : -1);
        if (parameter.IsIn && !parameter.IsNull)
          parameter.Write((byte*)psr->pnoflow.vptr);
      }

      DbInfo = Allocate(sizeof(sqlec_udf_dbinfo));
      FillDbInfo((sqlec_udf_dbinfo*)DbInfo, user);
    }

    private static string Option(string[] args, int a)
    {
      if (a >= args.Length)
        throw new FormatException("option " + args[a - 1] + " needs a value");
      return args[a];
    }

    private static int Number(string[] args, int a)
    {
      int number;
      if (!int.TryParse(Option(args, a), NumberStyles.None, CultureInfo.InvariantCulture, out number))
        throw new FormatException("option " + args[a - 1] + " takes a number");
      return number;
    }

    private IntPtr Allocate(int bytes)
    {
      IntPtr memory = Marshal.AllocHGlobal(bytes);
      _allocations.Add(memory);
      Zero(memory, bytes);
      return memory;
    }

    private static void Zero(IntPtr memory, int bytes)
    {
      for (int i = 0; i < bytes; i++)
        ((byte*)memory)[i] = 0;
    }

    private static ushort SetText(sbyte* target, int room, string text)
    {
      byte[] bytes = Encoding.UTF8.GetBytes(text);
      int length = Math.Min(bytes.Length, room);
      Marshal.Copy(bytes, 0, (IntPtr)target, length);
      return (ushort)length;
    }

    /// <summary>
    /// DBINFO from this machine and run: the machine as database, the user, the release of the
    /// loader, an application id, the platform, code page 1208, the process, and for a table
    /// function one column flag per output.
    /// </summary>
    private void FillDbInfo(sqlec_udf_dbinfo* dbinfo, string user)
    {
      // This puts the machine name where DB2's DBINFO carries the name of the database the routine
      // runs in.
      dbinfo->dbnamelen = SetText(dbinfo->dbname, sqlecDB2Constants.SQLUDF_MAX_IDENT_LEN, Environment.MachineName.ToUpperInvariant());
      dbinfo->authidlen = SetText(dbinfo->authid, sqlecDB2Constants.SQLUDF_MAX_IDENT_LEN, user);
      dbinfo->codepg.codepage = 1208;
      SetText(dbinfo->ver_rel, sqlecDB2Constants.SQLUDF_SH_IDENT_LEN, string.Format(CultureInfo.InvariantCulture, "SQL{0:D2}{1:D2}{2}",
              sqlecConstants.MAJOR_VERSION, sqlecConstants.MINOR_VERSION, sqlecConstants.FIXPACK_NUM));
      string applId = "*LOCAL." + Environment.MachineName + "." + DateTime.UtcNow.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture);
      dbinfo->appl_id = (sbyte*)Allocate(applId.Length + 1);
      SetText(dbinfo->appl_id, applId.Length, applId);
      switch (Environment.OSVersion.Platform)
      {
        case PlatformID.Unix: dbinfo->platform = DB2_UDF_PLATFORM.SQLUDF_PLATFORM_LINUX; break;
        case PlatformID.Win32NT: dbinfo->platform = DB2_UDF_PLATFORM.SQLUDF_PLATFORM_WINDOWS; break;
        default: dbinfo->platform = DB2_UDF_PLATFORM.SQLUDF_PLATFORM_UNKNOWN; break;
      }
      dbinfo->procid = (uint)Process.GetCurrentProcess().Id;
      if (IsTableFunction)
      {
        int columns = _parameters.FindAll(p => p.IsOut).Count;
        dbinfo->numtfcol = (ushort)columns;
        dbinfo->tfcolumn = (ushort*)Allocate(sizeof(ushort) * columns);
        for (int i = 0; i < columns; i++)
          dbinfo->tfcolumn[i] = 1;
      }
    }

    public IntPtr Ufob { get { return (IntPtr)_ufob; } }
    public int SqlCode { get { return ((sqlecSqlca*)Sqlca)->sqlcode; } }
    public bool IsTableFunction { get { return sqlriUfobRoutineType.SQLRI_FUNTYPE_TFUNT == _ufob->flow.routineType; } }
    public string RoutineSqlState { get { return Marshal.PtrToStringAnsi(InvokerSqlState); } }
    public string RoutineMessage { get { return new string((sbyte*)InvokerMessage, 0, HostParameter.Terminated((byte*)InvokerMessage, sqlecMethodManager.SQL_MAX_MESSAGE), Encoding.UTF8); } }
    public int CallType { get { return (int)_ufob->noflow.calltype; } }

    /// <summary>
    /// The call types the engine passes, in order; a table function's fetches (0) end early at
    /// SQLSTATE 02000.
    /// </summary>
    public List<int> CallPlan()
    {
      bool finalCall = 0 != (_ufob->flow.routineAttributes & sqlecMethodManager.SQLRI_UDF_FINLCALL);
      List<int> plan = new List<int>();
      if (IsTableFunction)
      {
        if (finalCall) plan.Add(-2);
        plan.Add(-1);
        for (int i = 0; i < _calls; i++) plan.Add(0);
        plan.Add(1);
        if (finalCall) plan.Add(2);
      }
      else
      {
        for (int i = 0; i < _calls; i++) plan.Add(0);
        if (finalCall && sqlriUfobRoutineType.SQLRI_FUNTYPE_STPROC != _ufob->flow.routineType)
        {
          if (_calls > 0) plan[0] = -1;
          plan.Add(1);
        }
      }
      return plan;
    }

    /// <summary>
    /// One run of the routine with a clean sqlca, SQLSTATE, message and processReturn.
    /// </summary>
    public void Call(Idb2RoutineLoaderClass loader, int callType)
    {
      Zero(Sqlca, sizeof(sqlecSqlca));
      Zero(InvokerMessage, sqlecMethodManager.SQL_MAX_MESSAGE + 1);
      Zero(InvokerSqlState, 6);
      Zero(ProcessReturn, sizeof(int));
      _ufob->noflow.calltype = (sqludf_call_type)callType;
      loader.sqlecRunDotNetRoutine(Ufob, Sqlca, NativeThreadID, InvokerSqlState, InvokerMessage,
                                   Scratchpad, DbInfo, ProcessReturn);
    }

    public string DescribeSqlca()
    {
      sqlecSqlca* ca = (sqlecSqlca*)Sqlca;
      return "sqlcode " + ca->sqlcode +
             ", sqlstate '" + new string(ca->sqlstate, 0, HostParameter.Terminated((byte*)ca->sqlstate, 5)) +
             "', tokens '" + new string(ca->sqlerrmc, 0, ca->sqlerrml, Encoding.UTF8) + "'";
    }

    /// <summary>
    /// The value of OUT or INOUT parameter i after the last call, or NULL.
    /// </summary>
    public string Output(int i)
    {
      sqlecPsr* psr = &_ufob->noflow.psr[i];
      return 0 != *psr->pnoflow.nptr ? "NULL" : _parameters[i].Read((byte*)psr->pnoflow.vptr);
    }

    public void Print(TextWriter output)
    {
      output.WriteLine("call type " + CallType + ": " + DescribeSqlca());
      sqlriUfobParmStyle style = _ufob->flow.parmStyle;
      if (sqlriUfobParmStyle.SQLRI_PARMSTYLE_SQL == style || sqlriUfobParmStyle.SQLRI_PARMSTYLE_DB2SQL_PROC == style)
        output.WriteLine("  SQLSTATE '" + RoutineSqlState + "', message '" + RoutineMessage + "'");
      output.WriteLine("  processReturn " + *(int*)ProcessReturn);
      for (int i = 0; i < _parameters.Count; i++)
      {
        if (_parameters[i].IsOut)
          output.WriteLine("  " + i + " " + _parameters[i].Text + " -> " + Output(i) +
                          ", indicator " + *_ufob->noflow.psr[i].pnoflow.nptr);
      }
    }

    public void Dispose()
    {
      foreach (IntPtr memory in _allocations)
        Marshal.FreeHGlobal(memory);
      _allocations.Clear();
    }
  }
}

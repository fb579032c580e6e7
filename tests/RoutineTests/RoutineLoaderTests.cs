/*
 * Exercises the routine loader in two ways. Most tests start RoutineHost.exe under mono as a
 * separate process, with the routine described on its command line, then check the exit code and
 * the printed sqlca, SQLSTATE, processReturn and parameter lines. A few tests build a HostUfob in
 * this process and call sqlecRoutineLoaderClass directly, to reach steps that the host's fixed
 * order never takes, such as a bad control level, a short ufob size or a close without cleanup.
 * Parallel runs are switched off because the static constructor sets the process-wide current
 * directory and the in-process tests run routines here.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using IBM.Data.DB2.Routine;
using RoutineHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoutineTests
{
  public class RoutineLoaderTests
  {
    /// <summary>
    /// Runs before any test in this class, so relative names such as Routines.dll resolve from the
    /// build folder for the in-process tests, just as they do for the child hosts, which get that
    /// folder as their WorkingDirectory.
    /// </summary>
    static RoutineLoaderTests()
    {
      // the loader moves once from here into ../function, where the tests' routines lie
      Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
    }

    // runs the start, as the engine runs its fenced process, in the folder it was built in
    private static string Run(int expectedRc, params string[] args)
    {
      // Runs without a trace setting and discards stderr.
      string stderr;
      return Run(expectedRc, null, out stderr, args);
    }

    private static string Run(int expectedRc, string trace, out string stderr, params string[] args)
    {
      // Each argument is wrapped in double quotes, so a value with spaces, such as "CHAR(2)
      // FORBIT" or "thrown by the routine", reaches the host as one argument.
      ProcessStartInfo start = new ProcessStartInfo("mono", "RoutineHost.exe \"" + string.Join("\" \"", args) + "\"");
      start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
      start.UseShellExecute = false;
      start.RedirectStandardOutput = start.RedirectStandardError = true;
      start.EnvironmentVariables["SQLEC_TRACE"] = trace;
      using (Process host = Process.Start(start))
      {
        // Stderr is drained asynchronously while stdout is read to its end. If both were read one
        // after the other, a child that filled the stderr pipe could block while this side still
        // waited on stdout.
        System.Threading.Tasks.Task<string> error = host.StandardError.ReadToEndAsync();
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        stderr = error.Result;
        // The failure message carries both streams, so a wrong exit code shows what the host
        // printed.
        Assert.True(expectedRc == host.ExitCode, output + stderr);
        return output;
      }
    }

    [Theory]
    [InlineData("SAFE")]
    [InlineData("FILEREAD")]
    [InlineData("FILEWRITE")]
    [InlineData("NETWORK")]
    [InlineData("UNSAFE")]
    public void SetupUserDomainLeavesTheSqlcaCleanForEachControl(string control)
    {
      string output = Run(0, "-control", control, "-style", "GENERAL", "-main", "Routines.dll:Routines!Main", "IN:INTEGER=2", "OUT:INTEGER");
      // StartsWith also proves that setup and verify printed nothing before the first call.
      Assert.StartsWith("call type 0: sqlcode 0, sqlstate '', tokens ''", output);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(6)]
    public void SetupUserDomainOutsideTheControlsIsAStartFailure(int control)
    {
      // The ufob holds only an external name, which makes it a procedure with no parameters. The
      // controls 0 and 6 lie just outside the 1..5 that the host maps SAFE..UNSAFE to.
      using (HostUfob ufob = new HostUfob(new[] { "Routines.dll:Routines!Main" }))
      {
        new sqlecRoutineLoaderClass().sqlecSetupUserDomain(ufob.Sqlca, control);
        Assert.Equal("sqlcode -1001, sqlstate '58000', tokens '6'", ufob.DescribeSqlca());
      }
    }

    [Fact]
    public void VerifyChecksTheUfobSize()
    {
      using (HostUfob ufob = new HostUfob(new[] { "Routines.dll:Routines!Main" }))
      {
        Idb2RoutineLoaderClass loader = new sqlecRoutineLoaderClass();
        loader.sqlecVerifyDotNetUfob(ufob.Ufob, HostUfob.UfobSize, ufob.Sqlca);
        Assert.Equal(0, ufob.SqlCode);
        // The loader is told the ufob is 8 bytes smaller than it is, and the tokens must name that
        // wrong size.
        loader.sqlecVerifyDotNetUfob(ufob.Ufob, HostUfob.UfobSize - 8, ufob.Sqlca);
        Assert.StartsWith("sqlcode -1001, sqlstate '58000', tokens 'Native ufob size " + (HostUfob.UfobSize - 8),
                          ufob.DescribeSqlca());
      }
    }

    [Fact]
    public void GeneralProcedureMapsEachType()
    {
      // Outputs are numbered from 0 in argument order, so the INOUT BIGINT is 13 and the first OUT
      // is 14. The expected dates show a carry into the leap day: 2024-02-28 becomes 2024-02-29,
      // and 23.59.59 on the 28th becomes 00.00.00 on the 29th.
      string output = Run(0, "-style", "GENERAL", "Routines.dll:Routines!Mixed",
                          "IN:SMALLINT=1", "IN:INTEGER=2", "IN:BIGINT=3", "IN:DOUBLE=4.5", "IN:REAL=5.5",
                          "IN:DECIMAL=1.25", "IN:VARCHAR(10)=abc", "IN:DATE=2024-02-28", "IN:TIME=10:20:30",
                          "IN:TIMESTAMP=2024-02-28-23.59.59.1234567", "IN:BLOB(8)=010203", "IN:CHAR(2) FORBIT=A1B2",
                          "IN:XML(32)=<a>1</a>", "INOUT:BIGINT=100", "OUT:DECIMAL", "OUT:CLOB(10)", "OUT:DATE",
                          "OUT:TIME", "OUT:TIMESTAMP", "OUT:BLOB(8)", "OUT:VARCHAR(4) FORBIT", "OUT:XML(32)");
      Assert.Contains("13 INOUT:BIGINT -> 115, indicator 0", output);
      Assert.Contains("14 OUT:DECIMAL -> 2.50, indicator 0", output);
      Assert.Contains("15 OUT:CLOB(10) -> ABC, indicator 0", output);
      Assert.Contains("16 OUT:DATE -> 2024-02-29, indicator 0", output);
      Assert.Contains("17 OUT:TIME -> 11:20:30, indicator 0", output);
      Assert.Contains("18 OUT:TIMESTAMP -> 2024-02-29-00.00.00.1234567, indicator 0", output);
      Assert.Contains("19 OUT:BLOB(8) -> 030201, indicator 0", output);
      Assert.Contains("20 OUT:VARCHAR(4) FORBIT -> A1B2, indicator 0", output);
      Assert.Contains("21 OUT:XML(32) -> <a>1</a>, indicator 0", output);

      // HostUfob.Call does not rewrite inputs, so the second call reads the buffer the first call
      // left. "ab" becomes "ab!" and then "ab!!".
      output = Run(0, "-style", "GENERAL", "-calls", "2", "Routines.dll:Routines!Exclaim", "INOUT:VARGRAPHIC(10)=ab");
      Assert.EndsWith("0 INOUT:VARGRAPHIC(10) -> ab!!, indicator 0", output.TrimEnd());
    }

    [Fact]
    public void SqlFunctionGetsNullIndicatorsAndReturnsItsSqlstate()
    {
      // A NULL value makes the host set the indicator to -1, and the routine still returns 7 from
      // the second argument.
      string output = Run(0, "-function", "Routines.dll:Routines!Nvl", "IN:INTEGER=NULL", "IN:INTEGER=7", "OUT:INTEGER");
      Assert.Contains("SQLSTATE '00000', message ''", output);
      Assert.Contains("2 OUT:INTEGER -> 7, indicator 0", output);

      // An error that an SQL-style routine raises leaves the sqlcode at 0. It arrives through the
      // SQLSTATE and message buffers instead, and the message names the routine as USER.NVL, the
      // name HostUfob builds from the user and the upper-cased method.
      output = Run(0, "-function", "Routines.dll:Routines!Nvl", "IN:INTEGER=1", "IN:INTEGER=0", "OUT:INTEGER");
      Assert.Contains("call type 0: sqlcode 0", output);
      Assert.Contains("SQLSTATE '38601', message 'b is zero in " + Environment.UserName.ToUpperInvariant() + ".NVL'", output);
      Assert.Contains("processReturn 0", output);
      Assert.Contains("2 OUT:INTEGER -> NULL, indicator -1", output);
    }

    [Fact]
    public void GenNullsAndDb2SqlPassTheIndicatorArray()
    {
      string output = Run(0, "-style", "GENNULLS", "Routines.dll:Routines!GenNulls", "IN:VARCHAR(5)=NULL", "OUT:VARCHAR(20)");
      Assert.Contains("1 OUT:VARCHAR(20) -> a was null, indicator 0", output);

      output = Run(0, "-style", "DB2SQL", "Routines.dll:Routines!Db2Sql", "IN:VARCHAR(5)=hi", "OUT:VARCHAR(20)");
      Assert.Contains("SQLSTATE '00000', message 'a hi'", output);
      Assert.Contains("1 OUT:VARCHAR(20) -> NULL, indicator -1", output);
    }

    [Fact]
    public void ScalarFunctionKeepsItsScratchpadAndGetsCallTypesAndDbinfo()
    {
      // With -finalcall, CallPlan for a scalar function and -calls 3 gives -1, 0, 0, 1: the first
      // call becomes -1 and a final call 1 is appended. That yields the four blocks, and calls[2]
      // is the third call, where the counter in the scratchpad reaches 3.
      string output = Run(0, "-function", "-scratchpad", "-finalcall", "-dbinfo", "-calls", "3",
                          "Routines.dll:Routines!Counter", "OUT:INTEGER", "OUT:VARCHAR(200)");
      string[] calls = output.Split(new[] { "call type " }, StringSplitOptions.RemoveEmptyEntries);
      Assert.Equal(4, calls.Length);
      Assert.Contains("message 'call -1'", calls[0]);
      Assert.Contains("0 OUT:INTEGER -> 1,", calls[0]);
      Assert.Contains("0 OUT:INTEGER -> 3,", calls[2]);
      Assert.Contains("message 'call 1'", calls[3]);
      // The DBINFO line expects the release SQL11050 built from the loader's version constants and
      // the Linux platform, so this test expects a Unix host. The \d+ matches the process id and
      // the \d{12} the yyMMddHHmmss stamp in the application id.
      string info = Regex.Escape("1 OUT:VARCHAR(200) -> " + string.Join("|", Environment.MachineName.ToUpperInvariant(),
                                 Environment.UserName.ToUpperInvariant(), "SQL11050", "SQLUDF_PLATFORM_LINUX", 1208)) +
                    @"\|\d+\|" + Regex.Escape("*LOCAL." + Environment.MachineName + ".") + @"\d{12}, indicator 0";
      Assert.Matches(info, calls[0]);
    }

    [Fact]
    public void CloseWithCleanupStartsTheScratchpadAfresh()
    {
      using (HostUfob ufob = new HostUfob(new[] { "-function", "-scratchpad", "-finalcall", "-dbinfo",
                                                  "Routines.dll:Routines!Counter", "OUT:INTEGER", "OUT:VARCHAR(200)" }))
      {
        Idb2RoutineLoaderClass loader = new sqlecRoutineLoaderClass();
        // Two calls on one scratchpad give 2. A close with 0 keeps the scratchpad, so the next
        // call gives 3. A close with 1 starts it afresh, so the next call gives 1.
        ufob.Call(loader, 0);
        ufob.Call(loader, 0);
        Assert.Equal("2", ufob.Output(0));
        loader.sqlecCloseNativeContext(ufob.NativeThreadID, ufob.Ufob, 0);
        ufob.Call(loader, 0);
        Assert.Equal("3", ufob.Output(0));
        loader.sqlecCloseNativeContext(ufob.NativeThreadID, ufob.Ufob, 1);
        ufob.Call(loader, 0);
        Assert.Equal("1", ufob.Output(0));
        loader.sqlecCloseNativeContext(ufob.NativeThreadID, ufob.Ufob, 1);
      }
    }

    [Fact]
    public void TableFunctionFetchesUntilNoMoreRows()
    {
      // The plan is -1, ten fetches and 1. Rows with 2 fills two fetches, and the third returns
      // 02000, after which Main skips the remaining fetches. That gives -1, 0, 0, 0, 1, which is
      // five blocks.
      string output = Run(0, "-tablefunction", "-scratchpad", "-resultsets", "1", "-calls", "10",
                          "Routines.dll:Routines!Rows", "IN:INTEGER=2", "OUT:INTEGER");
      Assert.Equal(5, output.Split(new[] { "call type " }, StringSplitOptions.RemoveEmptyEntries).Length);
      Assert.Contains("1 OUT:INTEGER -> 2, indicator 0", output);
      // Carriage returns are removed so the match works with either line ending.
      Assert.Contains("call type 0: sqlcode 0, sqlstate '', tokens ''\n  SQLSTATE '02000'", output.Replace("\r", ""));
      Assert.Contains("call type 1:", output);
    }

    [Fact]
    public void MainProgramGetsTheArgumentArray()
    {
      string output = Run(0, "-style", "GENERAL", "-main", "Routines.dll:Routines!Main", "IN:INTEGER=21", "OUT:INTEGER");
      Assert.Contains("1 OUT:INTEGER -> 42, indicator 0", output);
    }

    [Theory]
    [InlineData("Missing.dll:Routines!Main", "sqlcode -1003, sqlstate '39000', tokens 'Could not find file")]
    [InlineData("Routines.dll:Missing!Main", "sqlcode -1003, sqlstate '39000', tokens 'Could not load type")]
    [InlineData("Routines.dll:Routines!Missing", "sqlcode -1003, sqlstate '39000', tokens 'Matching method Missing not found")]
    [InlineData("Routines.dll:Routines!Throws", "sqlcode -1002, sqlstate '38000', tokens 'thrown by the routine'")]
    [InlineData("Routines.dll:Routines!TooLong", "sqlcode -1004, sqlstate '22001', tokens ''")]
    [InlineData("Routines.dll:Routines!DayLong", "sqlcode -1005, sqlstate '22003', tokens ''")]
    public void FailuresAreReportedThroughTheSqlca(string externalName, string sqlca)
    {
      // The last argument fits each case: Throws gets its message as an IN value, DayLong gets an
      // OUT TIME, and the rest get an OUT VARCHAR(5). The host exits with 1 because it stops at
      // the first negative sqlcode.
      string output = Run(1, "-style", "GENERAL", externalName,
                          externalName.EndsWith("Throws") ? "IN:VARCHAR(30)=thrown by the routine" :
                          externalName.EndsWith("DayLong") ? "OUT:TIME" : "OUT:VARCHAR(5)");
      Assert.StartsWith("call type 0: " + sqlca, output);
    }

    [Fact]
    public void TraceGoesThroughTheNativeLibraryWhenSwitchedOn()
    {
      string stderr;
      // A SQLEC_TRACE of "1" must produce entry and exit lines on stderr and must not change the
      // result, while "0" must produce none.
      string output = Run(0, "1", out stderr, "-style", "GENERAL", "-main", "Routines.dll:Routines!Main", "IN:INTEGER=2", "OUT:INTEGER");
      Assert.Contains("1 OUT:INTEGER -> 4, indicator 0", output);
      Assert.Contains("sqlec trace: fnc 18 entry", stderr);
      Assert.Contains("sqlec trace: fnc 18 exit rc 0", stderr);
      Run(0, "0", out stderr, "-style", "GENERAL", "-main", "Routines.dll:Routines!Main", "IN:INTEGER=2", "OUT:INTEGER");
      Assert.DoesNotContain("sqlec trace:", stderr);
    }
  }
}

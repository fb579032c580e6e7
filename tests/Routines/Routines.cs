// Routines that the tests run through the loader, one for each kind of routine or failure.
using System;
using IBM.Data.DB2;
using IBM.Data.DB2Types;

public static class Routines
{
  // PARAMETER STYLE GENERAL procedure over the mapped types
  public static void Mixed(short a, int b, long c, double d, float e, decimal f, string text,
                           DateTime date, TimeSpan time, DateTime stamp, byte[] blob, byte[] bits, DB2Xml xml,
                           ref long total, out decimal twice, out string upper, out DateTime nextDay,
                           out TimeSpan later, out DateTime stampOut, out byte[] reversed, out byte[] bitsOut,
                           out DB2Xml xmlOut)
  {
    total += a + b + c + (long)d + (long)e;
    twice = f * 2;
    upper = text.ToUpperInvariant();
    nextDay = date.AddDays(1);
    later = time.Add(TimeSpan.FromHours(1));
    stampOut = stamp.AddSeconds(1);
    Array.Reverse(blob);
    reversed = blob;
    bitsOut = bits;
    xmlOut = xml;
  }

  // INOUT string: a second call reads back what the first one wrote
  public static void Exclaim(ref string text)
  {
    text += "!";
  }

  // PARAMETER STYLE SQL scalar function: the first argument, or the second where it is null
  public static void Nvl(int a, int b, out int result, short aInd, short bInd, ref short resultInd,
                         ref string sqlstate, string name, string specific, ref string message)
  {
    result = 0;
    if (0 == b)
    {
      sqlstate = "38601";
      message = "b is zero in " + name;
      return;
    }
    result = aInd < 0 ? b : a;
    resultInd = 0;
  }

  public static void GenNulls(string a, out string b, short[] ind)
  {
    b = ind[0] < 0 ? "a was null" : a + "!";
    ind[1] = 0;
  }

  public static void Db2Sql(string a, out string b, short[] ind, ref string sqlstate, string name,
                            string specific, ref string message)
  {
    b = null;
    ind[1] = -1;
    message = "a " + (ind[0] < 0 ? "null" : a);
  }

  // scalar function WITH SCRATCHPAD FINAL CALL DBINFO counting its calls
  public static void Counter(out int count, out string info, ref short countInd, ref short infoInd,
                             ref string sqlstate, string name, string specific, ref string message,
                             byte[] scratchpad, int callType, sqludf_dbinfo dbinfo)
  {
    count = ++scratchpad[0];
    info = string.Join("|", dbinfo.dbname, dbinfo.authid, dbinfo.ver_rel, dbinfo.platform,
                       dbinfo.codepg.codepage, dbinfo.procid, dbinfo.appl_id);
    countInd = infoInd = 0;
    message = "call " + callType;
  }

  // table function returning the rows 1 to limit
  public static void Rows(int limit, out int row, short limitInd, ref short rowInd, ref string sqlstate,
                          string name, string specific, ref string message, byte[] scratchpad, int callType)
  {
    row = 0;
    if (0 != callType)
      return;
    if (scratchpad[0] >= limit)
    {
      sqlstate = "02000";
      return;
    }
    row = ++scratchpad[0];
    rowInd = 0;
  }

  // PROGRAM TYPE MAIN: argv holds the arguments
  public static void Main(int argc, object[] argv)
  {
    argv[argc - 1] = (int)argv[0] * 2;
  }

  public static void Throws(string text)
  {
    throw new InvalidOperationException(text);
  }

  public static void TooLong(out string text)
  {
    text = new string('x', 20);
  }

  public static void DayLong(out TimeSpan time)
  {
    time = TimeSpan.FromHours(25);
  }
}

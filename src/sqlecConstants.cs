/*
 * Holds this release's version strings and its major, minor and fix-pack numbers as compile-time
 * constants in one sealed class.
 */
using System;
using IBM.Data.DB2;

namespace IBM.Data.DB2.Routine
{
  public sealed class sqlecConstants
  {
    /// <summary>
    /// The OLD_ and current sets use the same four final components, 0 through 3, matched by the
    /// 10, 11, 20 and 35 name endings.
    /// </summary>
    internal const string OLD_ASSEMBLY_VERSION10 = "9.0.0.0";
    internal const string OLD_ASSEMBLY_VERSION11 = "9.0.0.1";
    internal const string OLD_ASSEMBLY_VERSION20 = "9.0.0.2";
    internal const string OLD_ASSEMBLY_VERSION35 = "9.0.0.3";

    internal const string ASSEMBLY_FILE_VERSION = "11.5.9000"; 
    internal const string ASSEMBLY_FILE_VERSION10 = "11.5.9000.0"; 
    internal const string ASSEMBLY_FILE_VERSION11 = "11.5.9000.1";
    internal const string ASSEMBLY_FILE_VERSION20 = "11.5.9000.2";
    internal const string ASSEMBLY_FILE_VERSION35 = "11.5.9000.3";

    internal const String ASSEMBLY_VERSION10 = "11.5.9000.0";
    internal const String ASSEMBLY_VERSION11 = "11.5.9000.1";
    internal const String ASSEMBLY_VERSION20 = "11.5.9000.2";
    internal const String ASSEMBLY_VERSION35 = "11.5.9000.3";
    
    /// <summary>
    /// As const fields, these values are copied into each compiled use site, so changing one needs
    /// a rebuild of the code that reads it.
    /// </summary>
    internal const int FIXPACK_NUM = 0;
    internal const int MAJOR_VERSION = 11;
    internal const int MINOR_VERSION = 5;
  };
}

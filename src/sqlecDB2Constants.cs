namespace IBM.Data.DB2.Routine
{
   /// \brief This class declares all constants defined for access UFCB

   /// Most of the constants are mapped to UDF_CONST

   /// and defined in UDF_CONST.java

   public class sqlecDB2Constants
   {
      /*---------------start of sqlri_const.h constants ---------------*/

      /// Constant that is used by errchk.c
      public const int SQLRI_EYECATCHER_LEN = 8;
      /// <summary>
      /// Identifier and scratchpad lengths here must match the native headers, because the struct
      /// layouts rely on them.
      /// </summary>
      public const int SQLUDF_MAX_IDENT_LEN = 128;
      public const int SQLUDF_SCRATCHPAD_LEN = 100;
      public const int SQLUDF_SH_IDENT_LEN = 8;

      /*------------end of sqlri_const.h constants --------------*/

      /*------------start of sqlgcon constants --------------*
       sqlplug.h is for backward compat and use sqlgcon. */

      /// Maximum length of an authid (other than NT)
      public const int  SQLZ_AUTH_IDENT = 128;
      /// Length of longest column name.in SQLStruct
      public const int  SQLZ_COL_IDENT = 128;
      /// Maximum length of a module identifier
      public const int  SQLZ_MODULE_IDENT = 128;
      /// Maximum length of a member name
      public const int  SQLZ_NAME_IDENT = 128;
      /// Maximum length of a schema name
      public const int  SQLZ_SCHEMA_IDENT = 128;
      /// Maximum length of a specific name
      public const int  SQLZ_SPEC_IDENT = 128;
      /// Maximum length of a SQL identifier
      public const int  SQL_MAX_IDENT = 128;

      /*------------end of sqlgcon constants ----------------*/


   } // class sqlecDB2Constants

} // namespace IBM.Data.DB2.Routine

/*
 * Wraps the native DBINFO block that comes with a routine call in a managed object exposed through
 * the sqludf_dbinfo properties. The constructor copies every string, scalar and flag out of the
 * native structure at once, so the object keeps no pointer and the getters only return those
 * copies.
 */
using System;
using IBM.Data.DB2;

namespace IBM.Data.DB2.Routine
{
  // This class is allow user to retrieve the database or UDF related information

  internal class sqlecDbinfo : sqludf_dbinfo 
  {
    // private member variable
    private String              internal_dbname;
    private String              internal_authid;
    private String              internal_tbschema;
    private String              internal_tbname;
    private String              internal_colname;
    private String              internal_ver_rel;
    private String              internal_appl_id;
    private DB2_UDF_PLATFORM    internal_platform;
    private db_cdpg             internal_codepg;
    private int                 internal_procid;
    private bool[]              internal_tfcolumn;

    /// <summary>
    /// Copies the native DBINFO that the engine passes with the routine.
    /// </summary>
    internal unsafe sqlecDbinfo(sqlec_udf_dbinfo* dbinfo)
    {
      // Each name is taken with its own length field from the structure rather than scanned for a
      // terminator.
      internal_dbname   = new String(dbinfo->dbname, 0, dbinfo->dbnamelen);
      internal_authid   = new String(dbinfo->authid, 0, dbinfo->authidlen);
      internal_tbschema = new String(dbinfo->tbschema, 0, dbinfo->tbschemalen);
      internal_tbname   = new String(dbinfo->tbname, 0, dbinfo->tbnamelen);
      internal_colname  = new String(dbinfo->colname, 0, dbinfo->colnamelen);
      // ver_rel fills its 8 bytes, or ends at a null byte
      int ver_rel_len = 0;
      // The bound is checked before the byte is read, so a value with no null byte stops at the
      // limit; for example, a zero at index 6 gives a six-character string.
      while (ver_rel_len < sqlecDB2Constants.SQLUDF_SH_IDENT_LEN && 0 != dbinfo->ver_rel[ver_rel_len])
        ver_rel_len++;
      internal_ver_rel  = new String(dbinfo->ver_rel, 0, ver_rel_len);
      // A null appl_id becomes an empty string; otherwise it is read up to its terminating null.
      internal_appl_id  = (null == dbinfo->appl_id) ? "" : new String(dbinfo->appl_id);
      internal_platform = dbinfo->platform;
      internal_codepg   = dbinfo->codepg;
      internal_procid   = (int)dbinfo->procid;
      // One flag per column, true for any non-zero entry; a numtfcol of zero gives an empty array
      // and tfcolumn is never read.
      internal_tfcolumn = new bool[dbinfo->numtfcol];
      for (int i = 0; i < internal_tfcolumn.Length; i++)
        internal_tfcolumn[i] = (0 != dbinfo->tfcolumn[i]);
    }

    public String    dbname
    {
      get
      {return internal_dbname;}
    }
    public String    authid
    {
      get 
      {return internal_authid;}
    }
    public String    tbschema
    {
      get
      {return internal_tbschema;}
    }
    public String    tbname
    {
      get
      {return internal_tbname;}
    }
    public String    colname
    {
      get
      {return internal_colname;}
    }
    public String    ver_rel
    {
      get
      {return internal_ver_rel;}
    }
    public String    appl_id
    {
      get
      {return internal_appl_id;}
    }
    public DB2_UDF_PLATFORM    platform
    {
      get
      {return internal_platform;}
    }
    public db_cdpg             codepg
    {
      get
      {return internal_codepg;}
    }
    public int                 procid
    {
      get
      {return internal_procid;}
    }
    /// <summary>
    /// Returns the stored array itself, so a change made by one caller is seen by every later
    /// reader of this property.
    /// </summary>
    public bool[]          tfcolumn
    {
      get
      {return internal_tfcolumn;}
    }
  }
}

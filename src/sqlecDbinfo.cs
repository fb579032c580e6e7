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
    /// <summary>
    /// One flag per table function column. The getter returns the array itself, so callers can
    /// change its contents.
    /// </summary>
    private bool[]              internal_tfcolumn;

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
    public bool[]          tfcolumn
    {
      get
      {return internal_tfcolumn;}
    }
  }
}

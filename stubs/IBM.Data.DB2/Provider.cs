// Stand-in for the engine's own data provider assembly (IBM.Data.DB2), which is not rebuilt here.
// It holds only the members that the routine loader, its host and the routines use.
using System;
using System.Collections;
using System.Security;
using System.Security.Permissions;
using IBM.Data.DB2Types;

namespace IBM.Data.DB2
{
  /// <summary>
  /// Records which native context the current managed thread runs in, and which native contexts
  /// are kept open for result sets.
  /// </summary>
  public class DB2Context
  {
    [ThreadStatic]
    private static IntPtr __currentNativeContext;
    private static readonly Hashtable __openNativeContexts = new Hashtable();

    public DB2Context()
    {
    }

    public static void SetupInternalContext(IntPtr nativeThreadID, bool returnsResultSets)
    {
      __currentNativeContext = nativeThreadID;
      // Only a routine that returns result sets keeps its native context past the call.
      if (returnsResultSets)
      {
        lock (__openNativeContexts.SyncRoot)
        {
          __openNativeContexts[nativeThreadID] = true;
        }
      }
    }

    public static void ClearManagedInternalContext()
    {
      __currentNativeContext = IntPtr.Zero;
    }

    public static void ClearNativeInternalContext(IntPtr nativeThreadID)
    {
      lock (__openNativeContexts.SyncRoot)
      {
        __openNativeContexts.Remove(nativeThreadID);
      }
    }
  }

  /// <summary>
  /// Code access permission to use the provider; either unrestricted or none.
  /// </summary>
  [Serializable]
  public sealed class DB2Permission : CodeAccessPermission, IUnrestrictedPermission
  {
    private bool _unrestricted;

    public DB2Permission(PermissionState state)
    {
      _unrestricted = (PermissionState.Unrestricted == state);
    }

    public bool IsUnrestricted()
    {
      return _unrestricted;
    }

    public override IPermission Copy()
    {
      return new DB2Permission(_unrestricted ? PermissionState.Unrestricted : PermissionState.None);
    }

    public override IPermission Intersect(IPermission target)
    {
      if (null == target)
        return null;
      DB2Permission other = (DB2Permission)target;
      return new DB2Permission((_unrestricted && other._unrestricted) ? PermissionState.Unrestricted : PermissionState.None);
    }

    public override bool IsSubsetOf(IPermission target)
    {
      if (null == target)
        return !_unrestricted;
      return !_unrestricted || ((DB2Permission)target)._unrestricted;
    }

    public override SecurityElement ToXml()
    {
      SecurityElement element = new SecurityElement("IPermission");
      element.AddAttribute("class", GetType().AssemblyQualifiedName);
      element.AddAttribute("version", "1");
      if (_unrestricted)
        element.AddAttribute("Unrestricted", "true");
      return element;
    }

    public override void FromXml(SecurityElement element)
    {
      _unrestricted = "true".Equals(element.Attribute("Unrestricted"), StringComparison.OrdinalIgnoreCase);
    }
  }

  public sealed class DB2ConnPool
  {
    /// <summary>
    /// Wraps the serialized bytes of an XML value as it arrives from the engine.
    /// </summary>
    public static DB2Xml InternalOperation4(byte[] xmlBytes)
    {
      return new DB2Xml(xmlBytes);
    }
  }

  public enum DB2_UDF_PLATFORM
  {
    SQLUDF_PLATFORM_UNKNOWN = 0,
    SQLUDF_PLATFORM_WINDOWS = 1,
    SQLUDF_PLATFORM_LINUX = 2
  }

  /// <summary>
  /// Code page of the database, as it sits in the native DBINFO.
  /// </summary>
  public struct db_cdpg
  {
    public int codepage;
  }

  /// <summary>
  /// The DBINFO argument that a routine declared WITH DBINFO receives.
  /// </summary>
  public interface sqludf_dbinfo
  {
    String dbname { get; }
    String authid { get; }
    String tbschema { get; }
    String tbname { get; }
    String colname { get; }
    String ver_rel { get; }
    String appl_id { get; }
    DB2_UDF_PLATFORM platform { get; }
    db_cdpg codepg { get; }
    int procid { get; }
    bool[] tfcolumn { get; }
  }
}

namespace IBM.Data.DB2Types
{
  public interface INullable
  {
    bool IsNull { get; }
  }

  /// <summary>
  /// An XML value held as its serialized bytes.
  /// </summary>
  public sealed class DB2Xml : INullable
  {
    public static readonly DB2Xml Null = new DB2Xml(null);

    private readonly byte[] _bytes;

    internal DB2Xml(byte[] bytes)
    {
      _bytes = bytes;
    }

    public bool IsNull
    {
      get { return null == _bytes; }
    }

    public byte[] GetBytes()
    {
      if (IsNull)
        throw new InvalidOperationException("The XML value is null");
      return (byte[])_bytes.Clone();
    }
  }
}

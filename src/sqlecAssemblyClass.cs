/*
 * Loads routine assemblies from disk and finds public static methods in them, caching each level
 * so repeated calls reuse earlier work. sqlecAssemblyLoaderClass.GetAssembly maps a module path to
 * a sqlecAssemblyClass. Its GetType maps a class name to a sqlecTypeClass, whose GetMethod maps a
 * sqlecMethodManager to a MethodInfo. Each cache is a Hashtable filled under a lock on its
 * SyncRoot, with a second lookup inside the lock, so concurrent first requests for one key create
 * a single entry. A method is cached under the manager's _hashName only when that name is
 * non-empty.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

using System.Data.Common;
using IBM.Data.DB2;

namespace IBM.Data.DB2.Routine
{
  /// <summary>
  /// Wraps one Type from a loaded assembly together with the methods already found on it.
  /// </summary>
  internal class sqlecTypeClass
  {
    /// <summary>
    /// Keyed by the method manager's _hashName; values come from LoadMethod, which throws rather
    /// than return null.
    /// </summary>
    private Hashtable  _loadedMethods;
    private Type       _thisType;

    internal sqlecTypeClass(Assembly sourceAssembly, String className)
    {
      sqlecTrace.FncEntry(sqlecTraceConst.SQLT_sqlecTypeClass);
      // Passing true makes Assembly.GetType throw when className is not found, so a constructed
      // instance holds a non-null type.
      _thisType = sourceAssembly.GetType(className, true);
      _loadedMethods = new Hashtable();
      sqlecTrace.LogErrStr(sqlecTraceConst.SQLT_sqlecTypeClass, 10, _thisType.FullName, 0, sqlecTrace.SQLT_FFSL_INF);
      sqlecTrace.FncRetCode(sqlecTraceConst.SQLT_sqlecTypeClass, 0);
    }

    /// <summary>
    /// Only traces and clears the fields. The null-conditional access matters because a finalizer
    /// also runs for an object whose constructor threw before _thisType was set.
    /// </summary>
    ~sqlecTypeClass()
    {
      sqlecTrace.FncEntry(sqlecTraceConst.SQLT_DSsqlecTypeClass);
      sqlecTrace.LogErrStr(sqlecTraceConst.SQLT_DSsqlecTypeClass, 10, _thisType?.FullName, 0, sqlecTrace.SQLT_FFSL_INF);
      _loadedMethods = null;
      _thisType = null;
      sqlecTrace.FncRetCode(sqlecTraceConst.SQLT_DSsqlecTypeClass, 0);
    }

    internal MethodInfo GetMethod(sqlecMethodManager methodManager)
    {
      sqlecTrace.FncEntry(sqlecTraceConst.SQLT_sqlecTypeClass_GetMethod);
      MethodInfo thisMethod;

      // An empty _hashName means the method has no cache key, so it is looked up again on every
      // call.
      if (methodManager._hashName.Length > 0)
      {
        thisMethod = (MethodInfo)_loadedMethods[methodManager._hashName];
        if (null == thisMethod)
        {
          lock (_loadedMethods.SyncRoot)
          {
            // Read again under the lock, because another thread may have stored the method while
            // this one waited.
            thisMethod = (MethodInfo)_loadedMethods[methodManager._hashName];
            if (null == thisMethod)
            {
              thisMethod = LoadMethod(methodManager);
              _loadedMethods[methodManager._hashName] = thisMethod;
            }
          }
        }
      }
      else
      {
        thisMethod = LoadMethod(methodManager);
      }
      
      sqlecTrace.FncRetCode(sqlecTraceConst.SQLT_sqlecTypeClass_GetMethod, 0);
      return thisMethod;
    }

    unsafe private MethodInfo LoadMethod(sqlecMethodManager methodManager)
    {
      sqlecTrace.FncEntry(sqlecTraceConst.SQLT_sqlecTypeClass_LoadMethod);
      Type[]      typeSpec     = methodManager.GetTypeArray();
      MethodInfo  thisMethod   = null;

      if (null != typeSpec)
      {
        // Only public static methods match, and ExactBinding requires the parameter types to equal
        // typeSpec exactly, with no widening or base-type conversion.
        thisMethod = _thisType.GetMethod(methodManager._functionName, 
                                         BindingFlags.Static | 
                                         BindingFlags.Public | 
                                         BindingFlags.ExactBinding, 
                                         null, 
                                         typeSpec, 
                                         null);
      }
      

      // A null type array and a failed lookup both end here; the message names the function,
      // module path and class so the caller can report which routine could not be bound.
      if (null == thisMethod)
      {
        sqlecTrace.TraceError(sqlecTraceConst.SQLT_sqlecTypeClass_LoadMethod, 10, methodManager._sqlca->sqlcode);
        throw new Exception("Matching method " + methodManager._functionName + " not found in assembly " + methodManager._modPath + ", class " + methodManager._typeName);
      }
      sqlecTrace.FncRetCode(sqlecTraceConst.SQLT_sqlecTypeClass_LoadMethod, 0);
      return thisMethod;
    }
  }

  internal class sqlecAssemblyClass
  {
    private Hashtable _loadedTypes;
    private Assembly  _thisAssembly;
    
    internal sqlecAssemblyClass(String modPath)
    {
      sqlecTrace.FncEntry(sqlecTraceConst.SQLT_sqlecAssemblyClass);
      // Stays true unless the byte-based load below runs to its end without throwing, in which
      // case Assembly.LoadFrom is skipped.
      bool useLoadFrom = true;
      int loadKind = -1;
      
      FileStream symbolData = null;
      FileStream assemblyData = File.OpenRead(modPath);
      try
      {
        if (assemblyData.Length <= Int32.MaxValue)
        {
          byte[] rawData = new byte[(int)assemblyData.Length];
          assemblyData.Read(rawData, 0, (int)assemblyData.Length);
          assemblyData.Close();

          byte[]  rawSymbolData = null;
          
          // load assembly, with PDB if available, so stack trace has source line numbers
          try
          {
            // assuming assembly's PDB name is the same as assembly file name with extension replaced by 'pdb'
            String  symbolPath = modPath.Substring(0, modPath.Length - 4) + ".pdb";
            // Any failure here, such as a path shorter than four characters in Substring or a
            // missing PDB, leaves symbolData null and the load goes on without symbols.
            symbolData = File.OpenRead(symbolPath);
          }
          catch // ignore any errors, because failing to open the PDB does not require us to abort
          {
          }
          if (null != symbolData)
          {
            // Symbols are read only when the PDB fits in an int-sized array; otherwise the
            // assembly is loaded from its bytes alone.
            if (symbolData.Length <= Int32.MaxValue)
            {
              rawSymbolData = new byte[(int)symbolData.Length];
              symbolData.Read(rawSymbolData, 0, (int)symbolData.Length);
            }
            symbolData.Close();
            symbolData = null;
          }
          if (null == rawSymbolData)
          {
            // loadKind records the load path for the trace: 0 for bytes only, 1 for bytes with
            // symbols, 2 for LoadFrom.
            _thisAssembly = AppDomain.CurrentDomain.Load(rawData);
            loadKind = 0;
          }
          else
          {
            // The assembly file was closed before this point, so the assembly loaded from bytes
            // keeps no handle on it.
            _thisAssembly = AppDomain.CurrentDomain.Load(rawData, rawSymbolData);
            rawSymbolData = null;
            loadKind = 1;
          }
          rawData = null;
        }
        useLoadFrom = false;
        assemblyData.Close();
        assemblyData = null;
        
      }
      catch
      {
        // On any failure, each stream still open is closed, and useLoadFrom stays true so the
        // path-based load below is tried instead.
        if (null != symbolData)
        {
          symbolData.Close();
        }
        if (null != assemblyData)
        {
          assemblyData.Close();
        }
      }

      if (useLoadFrom)
      {
        _thisAssembly = Assembly.LoadFrom(modPath);
        loadKind = 2;
      }

      _loadedTypes = new Hashtable();
      sqlecTrace.LogErrStr(sqlecTraceConst.SQLT_sqlecAssemblyClass, 10, _thisAssembly.FullName, 0, sqlecTrace.SQLT_FFSL_INF);
      sqlecTrace.FncRetCode(sqlecTraceConst.SQLT_sqlecAssemblyClass, loadKind);
    }

    ~sqlecAssemblyClass()
    {
      sqlecTrace.FncEntry(sqlecTraceConst.SQLT_DSsqlecAssemblyClass);
      sqlecTrace.LogErrStr(sqlecTraceConst.SQLT_DSsqlecAssemblyClass, 10, _thisAssembly?.FullName, 0, sqlecTrace.SQLT_FFSL_INF);
      _loadedTypes = null;
      _thisAssembly = null;
      sqlecTrace.FncRetCode(sqlecTraceConst.SQLT_DSsqlecAssemblyClass, 0);
    }

    internal sqlecTypeClass GetType(String className)
    {
      sqlecTrace.FncEntry(sqlecTraceConst.SQLT_sqlecAssemblyClass_GetType);
      // The unlocked lookup serves cached types. On a miss, the second read inside the lock keeps
      // two threads from creating two wrappers for one className.
      sqlecTypeClass thisType = (sqlecTypeClass)_loadedTypes[className];

      if (null == thisType)
      {
        lock (_loadedTypes.SyncRoot)
        {
          thisType = (sqlecTypeClass)_loadedTypes[className];
          if (null == thisType)
          {
            thisType = new sqlecTypeClass(_thisAssembly,className);
            _loadedTypes[className] = thisType;
          }
        }
      }
      sqlecTrace.FncRetCode(sqlecTraceConst.SQLT_sqlecAssemblyClass_GetType, 0);
      return thisType;
    }
  }

  /// <summary>
  /// Process-wide cache keyed by the exact modPath string, so two different spellings of one file
  /// produce two entries and two loads.
  /// </summary>
  internal class sqlecAssemblyLoaderClass
  {
    static private Hashtable __loadedAssemblies;

    static sqlecAssemblyLoaderClass()
    {
      sqlecTrace.FncEntry(sqlecTraceConst.SQLT_sqlecAssemblyLoaderClass);
      // Runs once, before first use, and moves the process's current directory up one level and
      // then into a directory named function. Relative modPath values given to File.OpenRead and
      // Assembly.LoadFrom are resolved against that directory.
      Directory.SetCurrentDirectory("..");
      Directory.SetCurrentDirectory("function");
      __loadedAssemblies = new Hashtable();
      sqlecTrace.FncRetCode(sqlecTraceConst.SQLT_sqlecAssemblyLoaderClass, 0);
    }
    
    internal static sqlecAssemblyClass GetAssembly(String modPath)
    {  
      sqlecTrace.FncEntry(sqlecTraceConst.SQLT_sqlecAssemblyLoaderClass_GetAssembly);
      sqlecAssemblyClass thisAssembly = (sqlecAssemblyClass)__loadedAssemblies[modPath];
      
      if (null == thisAssembly)
      {
        lock (__loadedAssemblies.SyncRoot)
        {
          thisAssembly = (sqlecAssemblyClass)__loadedAssemblies[modPath];
          if (null == thisAssembly)
          {
            // Construction reads the file and loads the assembly while the lock is held, so other
            // first-time callers for any path wait for it.
            thisAssembly = new sqlecAssemblyClass(modPath);
            __loadedAssemblies[modPath] = thisAssembly;
          }
        }
      }
      sqlecTrace.FncRetCode(sqlecTraceConst.SQLT_sqlecAssemblyLoaderClass_GetAssembly, 0);
      return thisAssembly;
    }
  }
}

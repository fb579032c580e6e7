/*
 * Declares structs and enums that copy the layout of native DB2 routine control blocks, so unsafe
 * code can read those blocks through pointers. Structs without a StructLayout attribute use
 * sequential layout, so their field order and field types fix every offset and must match the
 * native definitions. Reordering or resizing any field moves every field after it. The
 * explicit-layout structs give two views of one length at offset zero. The enums give the integer
 * codes stored in these blocks, such as the calltype field.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

namespace IBM.Data.DB2.Routine
{
    /// <summary>
    /// Holds sizes, flags, identifiers and pointers to further native blocks, including other
    /// sqlecUfob blocks and an expansion block; every pointer is to unmanaged memory, so the
    /// garbage collector never tracks what these fields point to.
    /// </summary>
    unsafe internal struct sqlecUfobNotFlowed
    {
        public ulong fencedAgtMemSiz;
        public sqlecSqlca *CA;
        public sqlecUfob *higherLvlUfob;
        public sqlecUfob *nextptr;
        public sbyte *invoker;
        public sbyte *fmpProcThd;
        public sqlecPsrColNames *psr_colnames_ptr;
        public sqlecSstr *fmodname;
        public sqlecSstr *jclass;
        public sqlecSstr *jar_id;
        public sqlecSstr *cntstring;
        public sbyte *userid_ptr;
        public sbyte *password_ptr;
        public sbyte *tbname;
        public sbyte *colname;
        public sbyte *irlccb_ptr;
        public sqlecSstr *VAR;
        public sqlecPsr *psr;
        public sbyte *fencedAgtMemAlloc;
        public sbyte *federatedData;
        public sbyte *agentFederatedData;
        public sbyte *derivedCols;
        public UInt32 nesting_level;
        public UInt32 invocation_id;
        /// <summary>
        /// Typed as sqludf_call_type, whose underlying type is int, so this field takes four bytes
        /// in the layout.
        /// </summary>
        public sqludf_call_type calltype;
        public UInt32 ufobFlags;
        public UInt32 flagsToFmp;
        public UInt32 flagsFromFmp;
        public UInt32 ufobLen;
        public Int16 inputInds;
        public ushort reserved0;
        public sqlecParsedModNames *parsedModNames;
        public sqlecSqlzValue *returnStatus;
        public UInt32 tableScopeID;
        public UInt32 tableID;
        public sbyte *pvmMem;
        public ulong pvmMemSize;
        public UInt32 routineHash;
        public UInt32 createdInRelease;
        /// <summary>
        /// Embedded by value rather than through a pointer, so its full size counts toward the
        /// offset of every field after it.
        /// </summary>
        public sqlecRtnMetricsKey hashKey;
        public sbyte *pvmProgram;
        public int sysRoutineIndex;
        public UInt32 alignpad;
        public sqlecUfobNotFlowedExpansion *expansion;
    }
    /// <summary>
    /// Reached through the expansion pointer at the end of sqlecUfobNotFlowed; its own last field
    /// is typed sbyte*, so any block it points to must be cast before its fields can be read.
    /// </summary>
    unsafe internal struct sqlecUfobNotFlowedExpansion
    {
        public sbyte* udf_environ;
        public sbyte* current_splist_in_ufob;
        /// <summary>
        /// Seven UInt64 values, 56 bytes; the size must stay 56 so the expansion pointer after it
        /// lands at the offset the engine expects.
        /// </summary>
        public fixed UInt64 reserved[7];
        public sbyte* expansion;
    };
    [StructLayout(LayoutKind.Explicit)]
    unsafe internal partial struct sqlecVarLen
    {
        /// <summary>
        /// Both fields start at offset 0, so writing clen overwrites the start of dlen, and the
        /// struct is as large as the larger of the two.
        /// </summary>
        [FieldOffset(0)]
        public Int16 clen;
        [FieldOffset(0)]
        public sqlecDecLen dlen;
    }
    [StructLayout(LayoutKind.Explicit)]
    unsafe internal partial struct sqlecVarLen4
    {
        /// <summary>
        /// Same overlay as sqlecVarLen but with a 32-bit length, so the two structs differ in size
        /// and cannot stand in for each other.
        /// </summary>
        [FieldOffset(0)]
        public Int32 clen;
        [FieldOffset(0)]
        public sqlecDecLen4 dlen;
    }

    /// <summary>
    /// Values are explicit and have gaps, for example 2 then 10, so an int read from native memory
    /// can hold a value with no named member; casting such an int to this enum still succeeds
    /// without error.
    /// </summary>
    internal enum sqludf_call_type
    {
        SQLUDF_ENUM_CALLTYPE_MINUS2 = -2,
        SQLUDF_ENUM_CALLTYPE_MINUS1 = -1,
        SQLUDF_ENUM_CALLTYPE_ZERO = 0,
        SQLUDF_ENUM_CALLTYPE_PLUS1 = 1,
        SQLUDF_ENUM_CALLTYPE_PLUS2 = 2,
        SQLUDF_ENUM_CALLTYPE_PLUS10 = 10,
        SQLUDF_ENUM_CALLTYPE_PLUS11 = 11,
        SQLUDF_ENUM_CALLTYPE_PLUS12 = 12,
        SQLUDF_ENUM_CALLTYPE_PLUS13 = 13,
        SQLUDF_ENUM_CALLTYPE_PLUS14 = 14,
        SQLUDF_ENUM_CALLTYPE_PLUS255 = 255,
        /// <summary>
        /// int.MaxValue is the largest value an int-based enum can hold.
        /// </summary>
        SQLUDF_ENUM_CALLTYPE_END = int.MaxValue,
    };
    /// <summary>
    /// Each name is a fixed buffer of SQLUDF_MAX_IDENT_LEN bytes, stored inline right after a
    /// UInt16 length field, so changing that constant moves every later field.
    /// </summary>
    unsafe internal struct sqlec_udf_dbinfo
    {
        public UInt16 dbnamelen;
        public fixed sbyte dbname[sqlecDB2Constants.SQLUDF_MAX_IDENT_LEN];
        public UInt16 authidlen;
        public fixed sbyte authid[sqlecDB2Constants.SQLUDF_MAX_IDENT_LEN];
        public db_cdpg codepg;
        public UInt16 tbschemalen;
        public fixed sbyte tbschema[sqlecDB2Constants.SQLUDF_MAX_IDENT_LEN];
        public UInt16 tbnamelen;
        public fixed sbyte tbname[sqlecDB2Constants.SQLUDF_MAX_IDENT_LEN];
        public UInt16 colnamelen;
        public fixed sbyte colname[sqlecDB2Constants.SQLUDF_MAX_IDENT_LEN];
        public fixed sbyte ver_rel[sqlecDB2Constants.SQLUDF_SH_IDENT_LEN];
        public fixed sbyte resd0[2];
        public DB2_UDF_PLATFORM platform;
        public ushort numtfcol;
        public fixed sbyte resd1[2];
        public UInt32 procid;
        public fixed sbyte resd2[32];
        public ushort *tfcolumn;
        public sbyte *appl_id;
        public UInt32 dbpartitionnum;
        public ushort numdbpartitions;
        public UInt32 *dbpartitions;
        public fixed sbyte resd3[4];
    };
    /// <summary>
    /// The data buffer of SQLUDF_SCRATCHPAD_LEN bytes is stored inline after the 32-bit length, so
    /// the struct's size grows with that constant.
    /// </summary>
    unsafe internal struct sqludf_scratchpad
    {
        public UInt32 length;
        public fixed sbyte data[sqlecDB2Constants.SQLUDF_SCRATCHPAD_LEN];
    };
    /// <summary>
    /// TOP is one more than the highest named code here and in the next three enums, so named codes
    /// run from 1 to TOP minus 1; here that is 1 to 6.
    /// </summary>
    internal enum sqlriUfobUdaCompRoutType
    {
    	SQLRI_COMPROUTTYPE_NA = 1,
    	SQLRI_COMPROUTTYPE_NONE = 2,
    	SQLRI_COMPROUTTYPE_INIT = 3,
    	SQLRI_COMPROUTTYPE_ACCUM = 4,
    	SQLRI_COMPROUTTYPE_MERGE = 5,
    	SQLRI_COMPROUTTYPE_FINAL = 6,
    	sqlriUfobUdaCompRoutType_TOP = 7,
    	sqlriUfobUdaCompRoutType_MAX = int.MaxValue,
    }
    internal enum sqlriUfobParmStyle
    {
    	SQLRI_PARMSTYLE_DB2DARI = 1,
    	SQLRI_PARMSTYLE_DB2GENERAL = 2,
    	SQLRI_PARMSTYLE_GENERAL = 3,
    	SQLRI_PARMSTYLE_GENNULLS = 4,
    	SQLRI_PARMSTYLE_SQL = 5,
    	SQLRI_PARMSTYLE_DB2SQL_PROC = 6,
    	SQLRI_PARMSTYLE_JAVA = 7,
    	SQLRI_PARMSTYLE_PSM = 8,
    	SQLRI_PARMSTYLE_SQL_INTERNAL = 9,
    	SQLRI_PARMSTYLE_TRUSTED = 10,
    	SQLRI_PARMSTYLE_NPSGENERIC = 11,
    	SQLRI_PARMSTYLE_HIVE = 12,
    	sqlriUfobParmStyle_TOP = 13,
    	sqlriUfobParmStyle_MAX = int.MaxValue,
    }
    internal enum sqlriUfobRoutineType
    {
    	SQLRI_FUNTYPE_UNKNOWN = 1,
    	SQLRI_FUNTYPE_AFUNT = 2,
    	SQLRI_FUNTYPE_TFUNT = 3,
    	SQLRI_FUNTYPE_RFUNT = 4,
    	SQLRI_FUNTYPE_SFUNT = 5,
    	SQLRI_FUNTYPE_SAFUNT = 6,
    	SQLRI_FUNTYPE_CQFUN = 7,
    	SQLRI_FUNTYPE_STPROC = 8,
    	sqlriUfobRoutineType_TOP = 9,
    	sqlriUfobRoutineType_MAX = int.MaxValue,
    }
    /// <summary>
    /// With TOP at 3, the only named codes are 1 and 2.
    /// </summary>
    internal enum sqlriUfobProgType
    {
    	SQLRI_PROGTYPE_SUB = 1,
    	SQLRI_PROGTYPE_MAIN = 2,
    	sqlriUfobProgType_TOP = 3,
    	sqlriUfobProgType_MAX = int.MaxValue,
    }
}

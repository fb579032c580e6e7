namespace IBM.Data.DB2.Routine
{
   using System;
   using System.Runtime.InteropServices;

   unsafe internal struct sqlecDecLen {
      /// <summary>
      /// These structs mirror native layouts field for field; order, types and fixed array sizes
      /// must not change, or every later offset moves.
      /// </summary>
      public sbyte m;
      public sbyte n;
   }	/* decimal variable length */

   unsafe internal struct sqlecDecLen4 {
      /// <summary>
      /// The two filler bytes put precision and scale in the last two bytes of a 4-byte field.
      /// </summary>
      public fixed sbyte filler[2];
      public sbyte m;     /**< precision */
      public sbyte n;     /**< scale     */
   }
   /* decimal indicator variable < ---- > */

   unsafe internal partial struct sqlecVarLen {
      [FieldOffset(0)]
      public ushort lenContent;
      [FieldOffset(2)]
      public ushort lenTotal;
   }	/* standard variable length */

   unsafe internal partial struct sqlecVarLen4 {
      [FieldOffset(0)]
      public uint lenContent; /**< length of contents in appl buffer.	*/
      [FieldOffset(4)]
      public uint lenTotal;	/**< total length as passed to db2.		*/
   } /* supports lobs */

   unsafe internal struct sqlecSstr {
      public ushort  str_len;            /* length of 2-byte string  */
      public fixed sbyte   str[2];               /* 2-byte string            */

   }; /* sqlxSstr */

   /// <summary>
   /// Read in place from native memory through the ufob pointer; the field sequence decides every
   /// offset that follows.
   /// </summary>
   unsafe internal struct sqlecUfob {
      public sqlecEyecatcher id;              /* UFOB identifier      */
      public sqlecUfobNotFlowed noflow;       /* not flowed portion   */
      public sqlecUfobFlowed flow;            /* flowed portion       */
      public sbyte* pGp ;
      public sbyte* p_sqlr_rcb ;
      public int EDUid ;
      public int cdeCounter ;
      public sqlecSqlzValue* scalar_result_debug;
      public sbyte* reserved1 ;
      public sbyte* reserved2 ;
      public sbyte* pSqmRtnMetricsNode;
      public sbyte* expansion ;
   } /* UFOB definition   */

   unsafe internal struct sqlecSqlzValue {
      public short type;    /* SQLZ_SQLTYPE                                 */
      public sqlecVarLen len; /* length of data for character and graphic string  */
      /// <summary>
      /// Per the native convention, positive means null and negative means not null.
      /// </summary>
      public short ind;     /* NULL indicator: >0 = null, <0 = notnull      */
      public ushort codepage; /* code page: only for character strings        */
      public sbyte* data;    /* <== self adjusting offset: when building pldb */
      public ushort storageLen; /* holds the estimated storage length needed for the
                                  value, used for allocating result and scalar arrays */
      public fixed sbyte reserved[6];	/* reserved for future enhancements */
   } /* sqlzValue */


   unsafe internal struct sqlecPsrFlowed {
      /// <summary>
      /// For example, a 10-byte variable item has lenContent 10 and lenTotal 10 plus the size of
      /// the length prefix; a fixed item has both equal.
      /// </summary>
      public sqlecVarLen4 psrLen; /**< psrLen.lenContent is the
                                      actual length of the data; psrLen.lenTotal is
                                      psrLen.lenContent for fixed length item, otherwise, it's
                                      lenContent + sizeof(psrLenType). */

      public uint psrBytes;  /**< number of bytes allocated */
      public short psrOrdinal; /* reserved */
      public short psrType;   /* 20020619 was unsigned char */
      public uint psrFlags;   /* reserved : not initialized */
      public uint convertLen; /* !!OSR psrFlow */
      public uint reserved2;
   }

   unsafe internal struct sqlecPsr {
      public sqlecPsrNotFlowed pnoflow;
      public sqlecPsrFlowed pflow;
   } /* sqlecPsr */

   unsafe internal struct sqlecPsrNotFlowed {
      public sbyte* vptr;           /* data value itself */
      public short* nptr;          /* pointer to the NULL indicator */
      public sqlecPsr* relpsrptr;     /* used only for parm groups */
      public sqlecSqlzValue* relobjptr; /* used only for parm groups */
      public sbyte* csosave;        /* !!OSR psrFlow 64 bit support for csoGpsr */
      public sbyte* convptr;		/* !!OSR psrFlow 64 bit support for csoGpsr */
      public sbyte* reserved1;		/* 1996-05-21 */
      public sbyte* reserved2;		/* 1996-05-21 */
   } /* Psr with not flowed part */

   unsafe internal struct sqlecPsrColNames {
      public ushort colnamelen;	//** was int
      public fixed sbyte colname[128];
   }

   unsafe internal struct sqlecUfobFlowed {
      public ulong invokerMemSiz;		/* size of invoker memory */
      public fixed byte defaultCollationID[8];
      /// <summary>
      /// Placed here so the 64-bit field stays aligned; moving it shifts the layout.
      /// </summary>
      public ulong routineAttributes; /* 3/30/04 moved from beginning of not flowed section because of alignment problem */
      public uint libraryId;         /* new library id from udjclt        */
      public uint libVersionGlobal;  /* library's version number          */
      public uint libVersionActive;  /* library's version number          */
      public uint routineId;         /* routine id                        */
      public uint subRoutineId;      /* subroutine id if needed           */
      public uint parent_routineId;  /* This is the __functionId when inner routine exists */
      public uint federatedDataLen;  /* length of federated string data */
      public uint agentFederatedDataLen;  /* length of agent federated string data */
      public int udf_env_len;
      public uint ufobCompileFlags;
      public uint numActiveDbPartitions;
      public int language;
      public sqlriUfobRoutineType routineType;
      public sqlriUfobUdaCompRoutType compRoutineType;
      public int sqlLevel;
      public sqlriUfobProgType progType;
      public sqlriUfobParmStyle parmStyle; /* added for distributed function work */
      public ushort physicalArgs; /* total size of args to be put onto stack  */
      public ushort stackArgs; /* size of args to be put onto stack when compiled with fastcall */
      public short arglsizOle;
      public ushort VAR_len;
      public ushort fqfnamelen;         /* routine name length                */
      public ushort fqfmodulelen;
      public ushort fqfschemalen;
      public ushort finstnamelen;
      public ushort realparms;	/* don't include status and sqlca in parmcount */
      public ushort nbrentries;	/* number of entries in ufob struct */
      public ushort nbrparms;		/* total number of parms for udf invocation */
      public ushort nbrreturns;	/* number of return values for this routine */
      public ushort parm1st;		/* index of first parameter structure */
      public ushort parmlast;		/* index of last parameter structure  */
      public ushort ret1st;		/* index of first return value struct */
      public ushort retlast;		/* index of last return value struct  */
      public ushort nbrArgLocators;     /* locators for input args, FLS only */
      public ushort nbrResLocators;     /* locators for return args, FLS only */
      public ushort schnamelen;        /* routine schema name length        */
      public ushort definerlen;	/**< routine creation authorization ID */
      public ushort tbnamelen;
      public ushort colnamelen;
      public short scratchpadLength ;
      public ushort jar_id_len;
      public ushort jclass_len;
      public ushort fmodname_len;
      public ushort psr_colnames_len;
      public ushort cntstring_len;			/* Connection string info */
      public ushort userid_len;
      public ushort password_len;
      public ushort uidpwdmap;        /* mapping of <name,value,name,value> */
      public ushort routineCodepage;
      public ushort numResultSets;
      public ushort fmodPathLen;      /* DSL2 */
      public ushort fmodLibLen;	      /* DSL2 */
      public ushort fmodRoutineLen;   /* DSL2 */
      /// <summary>
      /// The 387 and 129 sizes are fixed by the native struct and do not follow the 128-length
      /// constants.
      /// </summary>
      public fixed sbyte fqfname[387];        /* routine name                       */
      public fixed sbyte finstname[129];
      public fixed sbyte schname[128];        /* routine schema name               */
      public fixed sbyte definer[128];	/**< routine creation authorization ID */
      public fixed sbyte authid[129];
      public sbyte cursor_hold ;
      public sbyte funcPtrIndex ;	/** holds the index into funcDispTable to which function pointer points to.
                                          This should not be modified after initialization. It is valid when
                                          fast communication manager is not enabled. */
      public sbyte isolation ;
      /// <summary>
      /// The execution control level that selects the domain permission level.
      /// </summary>
      public sbyte executionControlLvl ; 	/** Execution control level for session */
      public sbyte routineGenericType ;
      public fixed sbyte reserved[22] ;
      /// <summary>
      /// Coming after the reserved bytes, its offset depends on every field above.
      /// </summary>
      public uint tenantID;                  /**< TENANT Object defined routine belongs to */
   } /* flowed half of ufob  */


   unsafe internal struct sqlecEyecatcher {
      /// <summary>
      /// The 4 padding bytes after nextID round the eyecatcher to 16 bytes, so the next member
      /// starts aligned.
      /// </summary>
      public fixed sbyte id[sqlecDB2Constants.SQLRI_EYECATCHER_LEN];
      public uint nextID;
      public fixed byte pad[4]; /* this guarantees alignment */
   } /* sqlriEyecatcher */

   unsafe internal struct sqlecSqlca
   {
      /* sqlca facility    */
      public fixed sbyte sqlcaid[8];
      public int sqlcacb;
      /// <summary>
      /// Negative means error; the loader treats 0 as success and checks it to decide cleanup and
      /// cache removal.
      /// </summary>
      public int sqlcode;
      public short sqlerrml;
      public fixed sbyte sqlerrmc[70];
      public fixed sbyte sqlerrp[8];
      public fixed int sqlerrd[6];
      public fixed sbyte sqlwarn[11];
      public fixed sbyte sqlstate[5];
   };


   unsafe internal struct sqlecRtnMetricsKey {
      /* keys */
      public Int64 libId;
      public int routineId;
      public int subroutineId;
      public sbyte routineType;

      /* Reserved as a separator for address space access violation */
      public fixed sbyte reservedPad[7];
   } /* sqlriUfobRtnMetricsKey */

   unsafe internal struct sqlecParsedModNames{
      public sbyte* fmodPathName ;
      public sbyte* fmodLibName ;
      public sbyte* fmodRoutineName ;
   }
}

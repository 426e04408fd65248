/*
 * Declares bindings to Windows token, security-descriptor, ACL, SID and local-heap functions, plus
 * static helpers that treat each small wrapper type (MString, CAccessToken and the T*Ptr types) as
 * a single pointer slot at offset 0. Each wrapper has a constructor that fills the slot, accessors
 * that read it or expose its address for native out-parameters, and a destructor or Free that
 * releases it with the deallocator matching how it was filled: Marshal.FreeHGlobal for MString,
 * LocalFree for the T*Ptr types, CloseHandle for the token. The access-token wrapper impersonates
 * the process's own context on the calling thread and opens that thread's token, so its
 * constructor and destructor must run on one thread. WindowsUser owns a SID copied through
 * Module.DuplicateSid and freed in Clear with LocalFree. It resolves account and domain names
 * lazily, compares users with EqualSid and clones by copying the SID again.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using m_MString = bralavo.MString;
using m_CAccessToken = bralavo.CAccessToken;
using m_TSidPtr = bralavo.TSidPtr;
using m_TStringPtr = bralavo.TStringPtr;
using m_TAclPtr = bralavo.TAclPtr;
using m_TTokenUserPtr = bralavo.TTokenUserPtr;
using m_TSecurityDescriptorPtr = bralavo.TSecurityDescriptorPtr;

namespace bralavo {
partial class Module
{
    /// <summary>
    /// Returns a handle for the calling thread that AccessTokenCtor passes straight to
    /// OpenThreadToken, so the token opened there belongs to whichever thread runs that
    /// constructor.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* GetCurrentThread();

    /// <summary>
    /// Returns nonzero on success and writes the token handle through its last argument;
    /// AccessTokenCtor passes the wrapper's own slot there and tests the result for zero to decide
    /// whether to retry.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int OpenThreadToken(void* param0, uint param1, int param2, void** param3);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static int ImpersonateSelf(int param0);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static int RevertToSelf();

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int CloseHandle(void* param0);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static uint GetLastError();

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int AdjustTokenPrivileges(
        void* param0,
        int param1,
        Win32._TOKEN_PRIVILEGES* param2,
        uint param3,
        Win32._TOKEN_PRIVILEGES* param4,
        uint* param5);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int LookupPrivilegeValueA(
        sbyte* param0,
        sbyte* param1,
        Win32._LUID* param2);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int PrivilegeCheck(
        void* param0,
        Win32._PRIVILEGE_SET* param1,
        int* param2);

    /// <summary>
    /// LocalFree, LocalReAlloc and LocalAlloc back every T*Ptr wrapper below, and each LocalAlloc
    /// and LocalReAlloc call in this file passes the same flag value, 64.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* LocalFree(void* param0);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int EqualSid(void* param0, void* param1);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetAclInformation(
        Win32._ACL* param0,
        void* param1,
        uint param2,
        int param3);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int GetAce(
        Win32._ACL* param0,
        uint param1,
        void** param2);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe uint GetEffectiveRightsFromAclA(
        Win32._ACL* param0,
        Win32._TRUSTEE_A* param1,
        uint* param2);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void BuildTrusteeWithSidA(Win32._TRUSTEE_A* param0, void* param1);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe uint GetAuditedPermissionsFromAclA(
        Win32._ACL* param0,
        Win32._TRUSTEE_A* param1,
        uint* param2,
        uint* param3);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe uint SetSecurityInfo(
        void* param0,
        int param1,
        uint param2,
        void* param3,
        void* param4,
        Win32._ACL* param5,
        Win32._ACL* param6);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe uint SetNamedSecurityInfoA(
        sbyte* param0,
        int param1,
        uint param2,
        void* param3,
        void* param4,
        Win32._ACL* param5,
        Win32._ACL* param6);

    [DllImport("msvcrt.dll", EntryPoint = "free")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void delete(void* param0);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* LocalReAlloc(void* param0, uint param1, uint param2);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* LocalAlloc(uint param0, uint param1);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DeleteAce(Win32._ACL* param0, uint param1);

    /// <summary>
    /// Bound to the C runtime malloc; a block from it must be released through delete, not through
    /// LocalFree or Marshal.FreeHGlobal.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "malloc")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* @new(uint param0);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int CopySid(uint param0, void* param1, void* param2);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe uint GetLengthSid(void* param0);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int LookupAccountNameA(
        sbyte* param0,
        sbyte* param1,
        void* param2,
        uint* param3,
        sbyte* param4,
        uint* param5,
        int* param6);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static uint GetSidLengthRequired(byte param0);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe uint* GetSidSubAuthority(void* param0, uint param1);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InitializeSid(
        void* param0,
        Win32._SID_IDENTIFIER_AUTHORITY* param1,
        byte param2);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int GetTokenInformation(
        void* param0,
        int param1,
        void* param2,
        uint param3,
        uint* param4);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int LookupAccountSidA(
        sbyte* param0,
        void* param1,
        sbyte* param2,
        uint* param3,
        sbyte* param4,
        uint* param5,
        int* param6);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int ConvertSidToStringSidA(void* param0, sbyte** param1);

    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* GetCurrentProcess();

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int OpenProcessToken(void* param0, uint param1, void** param2);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int InitializeAcl(Win32._ACL* param0, uint param1, uint param2);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe uint SetEntriesInAclA(
        uint param0,
        Win32._EXPLICIT_ACCESS_A* param1,
        Win32._ACL* param2,
        Win32._ACL** param3);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe uint GetSecurityInfo(
        void* param0,
        int param1,
        uint param2,
        void** param3,
        void** param4,
        Win32._ACL** param5,
        Win32._ACL** param6,
        void** param7);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe uint GetNamedSecurityInfoA(
        sbyte* param0,
        int param1,
        uint param2,
        void** param3,
        void** param4,
        Win32._ACL** param5,
        Win32._ACL** param6,
        void** param7);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int ConvertSecurityDescriptorToStringSecurityDescriptorA(
        void* param0,
        uint param1,
        uint param2,
        sbyte** param3,
        uint* param4);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int ConvertStringSidToSidA(sbyte* param0, void** param1);

    [DllImport("advapi32.dll", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int NativeCall(void* param0, uint param1, void* param2);

    /// <summary>
    /// Frees the ANSI buffer but leaves the stale pointer in the slot, so after this call the
    /// wrapper must not be passed to MStringFree, MStringAssign or MStringDelete, which would free
    /// it a second time.
    /// </summary>
    public static unsafe void MStringDtor(m_MString* p)
    {
        // The wrapper is read as one pointer-sized slot at offset 0, and every MString helper here
        // uses that same layout.
        void* buffer = ((void**)p)[0];
        if (buffer != null)
        {
            IntPtr hglobal;
            hglobal = new IntPtr(buffer);
            Marshal.FreeHGlobal(hglobal);
        }
    }

    /// <summary>
    /// Clears the slot first, then stores a fresh ANSI copy of s made by
    /// Marshal.StringToHGlobalAnsi; Dtor, Free, Assign and Delete release it with
    /// Marshal.FreeHGlobal, its matching deallocator.
    /// </summary>
    [SpecialName]
    public static unsafe m_MString* MStringCtor(m_MString* p, [In] string s)
    {
        ((void**)p)[0] = null;
        IntPtr ptr;
        ptr = Marshal.StringToHGlobalAnsi(s);
        ((void**)p)[0] = ptr.ToPointer();
        return p;
    }

    public static unsafe void MStringFree(m_MString* p)
    {
        // This frees the buffer and clears the field, so a later Dtor or Assign on the same
        // object does not free it again.
        void* buffer = ((void**)p)[0];
        if (buffer != null)
        {
            IntPtr hglobal;
            hglobal = new IntPtr(buffer);
            Marshal.FreeHGlobal(hglobal);
            ((void**)p)[0] = null;
        }
    }

    /// <summary>
    /// MStringGetBuffer and MStringToPointer return the same raw pointer; the wrapper keeps
    /// ownership, and the pointer stays valid only until the next Assign, Free, Dtor or Delete.
    /// </summary>
    public static unsafe sbyte* MStringGetBuffer(m_MString* p)
    {
        return ((sbyte**)p)[0];
    }

    public static unsafe sbyte* MStringToPointer(m_MString* p)
    {
        return ((sbyte**)p)[0];
    }

    /// <summary>
    /// Frees any current buffer before storing a new ANSI copy of s, so assigning repeatedly does
    /// not accumulate allocations; returning p lets calls be chained.
    /// </summary>
    public static unsafe m_MString* MStringAssign(m_MString* p, [In] string s)
    {
        void* buffer = ((void**)p)[0];
        IntPtr hglobal;
        if (buffer != null)
        {
            hglobal = new IntPtr(buffer);
            Marshal.FreeHGlobal(hglobal);
        }
        hglobal = Marshal.StringToHGlobalAnsi(s);
        ((void**)p)[0] = hglobal.ToPointer();
        return p;
    }

    /// <summary>
    /// ImpersonateSelf gives the calling thread its own token so that OpenThreadToken has one to
    /// open. If the first open, with one access mask, returns zero, a second open with a different
    /// mask is tried. Either way the handle is written directly into the wrapper's slot.
    /// </summary>
    [SpecialName]
    public static unsafe m_CAccessToken* AccessTokenCtor(m_CAccessToken* p)
    {
        ((void**)p)[0] = null;
        ImpersonateSelf(2);
        if (OpenThreadToken(GetCurrentThread(), 983551, 1, ((void**)p)) == 0)
        {
            OpenThreadToken(GetCurrentThread(), 131080, 1, ((void**)p));
        }
        return p;
    }

    /// <summary>
    /// Closes the token handle and then ends impersonation with RevertToSelf. Both act on the
    /// calling thread, so this must run on the same thread as AccessTokenCtor. It also ends any
    /// other impersonation active on that thread.
    /// </summary>
    public static unsafe void AccessTokenDtor(m_CAccessToken* p)
    {
        CloseHandle(((void**)p)[0]);
        RevertToSelf();
    }

    public static unsafe void* MStringDelete(m_MString* p, [In] uint flags)
    {
        void* buffer = ((void**)p)[0];
        IntPtr hglobal;
        if (buffer != null)
        {
            hglobal = new IntPtr(buffer);
            Marshal.FreeHGlobal(hglobal);
        }
        if ((flags & 1) != 0)
        {
            delete (p);
        }
        return p;
    }

    /// <summary>
    /// A size of 0 leaves the slot null and allocates nothing. Otherwise the slot takes a
    /// LocalAlloc block of that many bytes, which the wrapper owns until SidPtrDtor or SidPtrFree
    /// releases it or SidPtrDetach hands it off.
    /// </summary>
    [SpecialName]
    public static unsafe m_TSidPtr* SidPtrCtor(m_TSidPtr* p, [In] int size)
    {
        ((void**)p)[0] = null;
        if (size != 0)
        {
            ((void**)p)[0] = LocalAlloc(64, (uint)size);
        }
        return p;
    }

    /// <summary>
    /// Adopts pSid without copying it, so SidPtrDtor will later LocalFree it. The pointer must
    /// therefore come from the local heap and must not be freed elsewhere unless it is detached
    /// first.
    /// </summary>
    [SpecialName]
    public static unsafe m_TSidPtr* SidPtrCtor(m_TSidPtr* p, Win32._SID* pSid)
    {
        ((void**)p)[0] = pSid;
        return p;
    }

    /// <summary>
    /// Nulling the slot after LocalFree keeps a later SidPtrGet or SidPtrDetach from returning the
    /// freed pointer.
    /// </summary>
    public static unsafe void SidPtrDtor(m_TSidPtr* p)
    {
        LocalFree(((void**)p)[0]);
        ((void**)p)[0] = null;
    }

    /// <summary>
    /// LocalReAlloc may move the block, so the slot is overwritten with the returned pointer and
    /// earlier results of SidPtrGet must not be used afterward; a null return is stored as it is.
    /// </summary>
    public static unsafe Win32._SID* SidPtrReAlloc(m_TSidPtr* p, [In] int size)
    {
        Win32._SID* sid = (Win32._SID*)LocalReAlloc(((void**)p)[0], (uint)size, 64);
        ((void**)p)[0] = sid;
        return sid;
    }

    /// <summary>
    /// Transfers ownership to the caller by returning the pointer and nulling the slot, so a later
    /// SidPtrDtor does not release the detached block; the caller must LocalFree it.
    /// </summary>
    public static unsafe Win32._SID* SidPtrDetach(m_TSidPtr* p)
    {
        Win32._SID* sid = ((Win32._SID**)p)[0];
        ((void**)p)[0] = null;
        return sid;
    }

    public static unsafe Win32._SID* SidPtrGet(m_TSidPtr* p)
    {
        return ((Win32._SID**)p)[0];
    }

    public static unsafe void* SidPtrToVoid(m_TSidPtr* p)
    {
        return ((void**)p)[0];
    }

    /// <summary>
    /// Exposes the slot's own address so a native out-parameter of type _SID** can write a newly
    /// allocated SID straight into the wrapper, which then owns and frees it.
    /// </summary>
    public static unsafe Win32._SID** SidPtrAddress(m_TSidPtr* p)
    {
        return ((Win32._SID**)p);
    }

    /// <summary>
    /// Follows the SidPtrCtor rule: size 0 means no allocation; otherwise a LocalAlloc block
    /// released by StringPtrDtor or StringPtrFree.
    /// </summary>
    [SpecialName]
    public static unsafe m_TStringPtr* StringPtrCtor(m_TStringPtr* p, [In] int size)
    {
        ((void**)p)[0] = null;
        if (size != 0)
        {
            ((void**)p)[0] = LocalAlloc(64, (uint)size);
        }
        return p;
    }

    public static unsafe void StringPtrDtor(m_TStringPtr* p)
    {
        LocalFree(((void**)p)[0]);
        ((void**)p)[0] = null;
    }

    /// <summary>
    /// As with SidPtrReAlloc, the slot takes whatever LocalReAlloc returns, so earlier results of
    /// StringPtrGet become invalid.
    /// </summary>
    public static unsafe sbyte* StringPtrReAlloc(m_TStringPtr* p, [In] int size)
    {
        sbyte* buffer = (sbyte*)LocalReAlloc(((void**)p)[0], (uint)size, 64);
        ((void**)p)[0] = buffer;
        return buffer;
    }

    public static unsafe sbyte* StringPtrGet(m_TStringPtr* p)
    {
        return ((sbyte**)p)[0];
    }

    /// <summary>
    /// The returned sbyte** fits out-parameters such as the one in ConvertSidToStringSidA, so the
    /// native result lands in the wrapper and is later freed with LocalFree.
    /// </summary>
    public static unsafe sbyte** StringPtrAddress(m_TStringPtr* p)
    {
        return ((sbyte**)p);
    }

    /// <summary>
    /// Same ownership rules as the SID wrapper: size 0 allocates nothing, Dtor or Free releases the
    /// block, and Detach hands it to the caller.
    /// </summary>
    [SpecialName]
    public static unsafe m_TAclPtr* AclPtrCtor(m_TAclPtr* p, [In] int size)
    {
        ((void**)p)[0] = null;
        if (size != 0)
        {
            ((void**)p)[0] = LocalAlloc(64, (uint)size);
        }
        return p;
    }

    public static unsafe void AclPtrDtor(m_TAclPtr* p)
    {
        LocalFree(((void**)p)[0]);
        ((void**)p)[0] = null;
    }

    public static unsafe Win32._ACL* AclPtrDetach(m_TAclPtr* p)
    {
        Win32._ACL* acl = ((Win32._ACL**)p)[0];
        ((void**)p)[0] = null;
        return acl;
    }

    public static unsafe Win32._ACL* AclPtrGet(m_TAclPtr* p)
    {
        return ((Win32._ACL**)p)[0];
    }

    public static unsafe void* AclPtrToVoid(m_TAclPtr* p)
    {
        return ((void**)p)[0];
    }

    /// <summary>
    /// The _ACL** it returns fits the out-parameters of SetEntriesInAclA and GetSecurityInfo, so a
    /// native result can be written straight into the owned slot.
    /// </summary>
    public static unsafe Win32._ACL** AclPtrAddress(m_TAclPtr* p)
    {
        return ((Win32._ACL**)p);
    }

    /// <summary>
    /// Same allocation rule as the other wrappers; the block is sized by the caller in bytes and
    /// read through TokenUserPtrGet as a _TOKEN_USER.
    /// </summary>
    [SpecialName]
    public static unsafe m_TTokenUserPtr* TokenUserPtrCtor(m_TTokenUserPtr* p, [In] int size)
    {
        ((void**)p)[0] = null;
        if (size != 0)
        {
            ((void**)p)[0] = LocalAlloc(64, (uint)size);
        }
        return p;
    }

    public static unsafe void TokenUserPtrDtor(m_TTokenUserPtr* p)
    {
        LocalFree(((void**)p)[0]);
        ((void**)p)[0] = null;
    }

    public static unsafe void* TokenUserPtrToVoid(m_TTokenUserPtr* p)
    {
        return ((void**)p)[0];
    }

    public static unsafe Win32._TOKEN_USER* TokenUserPtrGet(m_TTokenUserPtr* p)
    {
        return ((Win32._TOKEN_USER**)p)[0];
    }

    [SpecialName]
    public static unsafe m_TSecurityDescriptorPtr* SecurityDescriptorPtrCtor(m_TSecurityDescriptorPtr* p, [In] int size)
    {
        ((void**)p)[0] = null;
        if (size != 0)
        {
            ((void**)p)[0] = LocalAlloc(64, (uint)size);
        }
        return p;
    }

    /// <summary>
    /// Adopts pDescriptor without copying it, so SecurityDescriptorPtrDtor will LocalFree it;
    /// detach it first if another owner frees it.
    /// </summary>
    [SpecialName]
    public static unsafe m_TSecurityDescriptorPtr* SecurityDescriptorPtrCtor(m_TSecurityDescriptorPtr* p, Win32._SECURITY_DESCRIPTOR* pDescriptor)
    {
        ((void**)p)[0] = pDescriptor;
        return p;
    }

    public static unsafe void SecurityDescriptorPtrDtor(m_TSecurityDescriptorPtr* p)
    {
        LocalFree(((void**)p)[0]);
        ((void**)p)[0] = null;
    }

    public static unsafe Win32._SECURITY_DESCRIPTOR* SecurityDescriptorPtrDetach(m_TSecurityDescriptorPtr* p)
    {
        Win32._SECURITY_DESCRIPTOR* descriptor = ((Win32._SECURITY_DESCRIPTOR**)p)[0];
        ((void**)p)[0] = null;
        return descriptor;
    }

    public static unsafe void* SecurityDescriptorPtrToVoid(m_TSecurityDescriptorPtr* p)
    {
        return ((void**)p)[0];
    }

    public static unsafe Win32._SECURITY_DESCRIPTOR** SecurityDescriptorPtrAddress(m_TSecurityDescriptorPtr* p)
    {
        return ((Win32._SECURITY_DESCRIPTOR**)p);
    }

    /// <summary>
    /// Each *Alloc helper overwrites the slot without freeing what it held, so it should be called
    /// only while the slot is null, for example right after a size-0 constructor, Free or Detach.
    /// </summary>
    public static unsafe Win32._SID* SidPtrAlloc(m_TSidPtr* p, int size)
    {
        Win32._SID* sid = (Win32._SID*)LocalAlloc(64, (uint)size);
        ((void**)p)[0] = sid;
        return sid;
    }

    /// <summary>
    /// Behaves exactly like SidPtrDtor: it releases the block and nulls the slot, so the wrapper
    /// can be reused through SidPtrAlloc.
    /// </summary>
    public static unsafe void SidPtrFree(m_TSidPtr* p)
    {
        LocalFree(((void**)p)[0]);
        ((void**)p)[0] = null;
    }

    public static unsafe sbyte* StringPtrAlloc(m_TStringPtr* p, int size)
    {
        sbyte* buffer = (sbyte*)LocalAlloc(64, (uint)size);
        ((void**)p)[0] = buffer;
        return buffer;
    }

    public static unsafe void StringPtrFree(m_TStringPtr* p)
    {
        LocalFree(((void**)p)[0]);
        ((void**)p)[0] = null;
    }

    public static unsafe Win32._ACL* AclPtrAlloc(m_TAclPtr* p, int size)
    {
        Win32._ACL* acl = (Win32._ACL*)LocalAlloc(64, (uint)size);
        ((void**)p)[0] = acl;
        return acl;
    }

    public static unsafe void AclPtrFree(m_TAclPtr* p)
    {
        LocalFree(((void**)p)[0]);
        ((void**)p)[0] = null;
    }

    public static unsafe Win32._TOKEN_USER* TokenUserPtrAlloc(m_TTokenUserPtr* p, int size)
    {
        Win32._TOKEN_USER* tokenUser = (Win32._TOKEN_USER*)LocalAlloc(64, (uint)size);
        ((void**)p)[0] = tokenUser;
        return tokenUser;
    }

    public static unsafe void TokenUserPtrFree(m_TTokenUserPtr* p)
    {
        LocalFree(((void**)p)[0]);
        ((void**)p)[0] = null;
    }

    public static unsafe Win32._SECURITY_DESCRIPTOR* SecurityDescriptorPtrAlloc(m_TSecurityDescriptorPtr* p, int size)
    {
        Win32._SECURITY_DESCRIPTOR* descriptor = (Win32._SECURITY_DESCRIPTOR*)LocalAlloc(64, (uint)size);
        ((void**)p)[0] = descriptor;
        return descriptor;
    }

    public static unsafe void SecurityDescriptorPtrFree(m_TSecurityDescriptorPtr* p)
    {
        LocalFree(((void**)p)[0]);
        ((void**)p)[0] = null;
    }
} // class Module;
}

namespace bralavo
{
    public partial class WindowsUser : ICloneable
    {
        /// <summary>
        /// These static fields are declared without initializers, so each one reads null until it
        /// is assigned.
        /// </summary>
        public class WellKnownIdentities
        {
                
            public static WindowsUser Null;
            public static WindowsUser World;
            public static WindowsUser Local;
            public static WindowsUser CreatorOwner;
            public static WindowsUser CreatorGroup;
            public static WindowsUser CreatorOwnerServer;
            public static WindowsUser CreatorGroupServer;
            public static WindowsUser Dialup;
            public static WindowsUser Network;
            public static WindowsUser Batch;
            public static WindowsUser Interactive;
            public static WindowsUser Service;            
            public static WindowsUser AnonymousLogon;
            public static WindowsUser Proxy;
            public static WindowsUser ServerLogon;
            public static WindowsUser Self;
            public static WindowsUser AuthenticatedUser;
            public static WindowsUser RestrictedCode;
            public static WindowsUser TerminalServer;
            public static WindowsUser System;
            public static WindowsUser Admins;
            public static WindowsUser Users;
            public static WindowsUser Guests;
            public static WindowsUser PowerUsers;
            public static WindowsUser AccountOps;
            public static WindowsUser SystemOps;
            public static WindowsUser PrintOps;
            public static WindowsUser BackupOps;
            public static WindowsUser Replicator;            
            public static WindowsUser RasServers;
            public static WindowsUser PreW2KAccess;
                                    
        }; //WellKnownIdentities

        /// <summary>
        /// This is the SID owned by this object: it is filled by Copy through Module.DuplicateSid
        /// and released with LocalFree in Clear. A null value makes the name properties throw
        /// NotSupportedException.
        /// </summary>
        internal unsafe Win32._SID* m_pSid;

        /// <summary>
        /// m_strDomain and m_strAccountName act as lazy caches: the properties call GetSidInfo only
        /// while they are null, and Clear resets them.
        /// </summary>
        internal string m_strDomain;

        internal string m_strAccountName;

        internal string m_strSystem;

        /// <summary>
        /// Set to 7 both by the SID-copy constructor and by Clear.
        /// </summary>
        internal int m_snu;

        /// <summary>
        /// The token handle is passed to Load as a raw pointer; this object does not close it.
        /// </summary>
        public unsafe WindowsUser(IntPtr token)
        {
            m_pSid = null;
            Load(token.ToPointer());
        }

        public unsafe WindowsUser(string accountName, string system)
        {
            m_pSid = null;
            Load(accountName, system);
        }

        public unsafe WindowsUser(string accountName)
        {
            m_pSid = null;
            if (accountName.StartsWith("S-1-"))
            {
                try
                {
                    Load(accountName);
                    return;
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                }
            }
            Load(accountName, null);
        }

        internal unsafe WindowsUser(Win32._SID_IDENTIFIER_AUTHORITY* sidIdentifierAuthority, 
            int subAuthority1, 
            int subAuthority2)
        {
            m_pSid = null;
            // The array length is Module.k, which must be at least 2 for the two stores below.
            // Initialize does nothing on an int array, so unused entries keep their default of
            // zero.
            int[] subAuthorities = new int[Module.k];
            subAuthorities.Initialize();
            subAuthorities[0] = subAuthority1;
            subAuthorities[1] = subAuthority2;
            Load(sidIdentifierAuthority, subAuthorities);
        }

        internal unsafe WindowsUser(Win32._SID_IDENTIFIER_AUTHORITY* sidIdentifierAuthority,
            int subAuthority1)
        {
            m_pSid = null;
            // Module.j must be at least 1 for the store below; every remaining entry stays zero.
            int[] subAuthorities = new int[Module.j];
            subAuthorities.Initialize();
            subAuthorities[0] = subAuthority1;
            Load(sidIdentifierAuthority, subAuthorities);
        }

        internal unsafe WindowsUser(Win32._SID* pSid)
        {
            m_pSid = null;
            // m_snu is set here only, while the other two overloads leave it at its default of
            // zero.
            m_snu = 7;
            Copy(pSid);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool Copy(Win32._SID* pSid)
        {
            // Module.DuplicateSid produces the SID this object owns; Clear releases it with LocalFree.
            m_pSid = Module.DuplicateSid(pSid);
            // Returns true only when DuplicateSid produced a non-null copy. The constructor
            // ignores this result, so after a failed copy m_pSid stays null and the name
            // properties throw.
            return m_pSid != null;
        }

        /// <summary>
        /// Frees the owned SID and resets every cached field, returning the object to the state it
        /// has after a failed load.
        /// </summary>
        internal unsafe void Clear()
        {
            Module.LocalFree(m_pSid);
            m_pSid = null;
            m_strDomain = null;
            m_strAccountName = null;
            m_strSystem = null;
            m_snu = 7;
        }

        /// <summary>
        /// The clone gets its own SID copy through the SID constructor, so each object frees only
        /// its own SID. The cached names are not carried over and are resolved again on first use.
        /// </summary>
        public virtual unsafe object Clone()
        {
            return new WindowsUser(m_pSid);
        }
        
        /// <summary>
        /// Resolves names lazily: the first read calls GetSidInfo, and later reads return the
        /// cached value until Clear runs.
        /// </summary>
        public unsafe String AccountName
        {
            get
            {
                if (m_pSid == null)
				{
					throw new NotSupportedException("Object does not represent a valid user");
				}
				if (m_strAccountName == null)
				{
					GetSidInfo();
				}
				return m_strAccountName;
            }
        }

        public unsafe String Domain
        {
            get
            {
                if (m_pSid == null)
				{
					throw new NotSupportedException("Object does not represent a valid user");
				}
				if (m_strDomain == null)
				{
					GetSidInfo();
				}
				return m_strDomain;
            }
        }

        public unsafe String FullName
        {
            get
            {
                if (m_pSid == null)
                {
                    throw new NotSupportedException("Object does not represent a valid user");
                }
                // Only the account name is checked here, so this path relies on the same
                // GetSidInfo call also filling m_strDomain before StartsWith reads it.
                if (m_strAccountName == null)
                {
                    GetSidInfo();
                }
                if (m_strAccountName.StartsWith(m_strDomain))
                {
                    return m_strAccountName;
                }
                return new StringBuilder().Append(m_strDomain).Append("\\").Append(m_strAccountName).ToString();
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public override bool Equals(object value)
        {
            // The check requires the exact type WindowsUser, so an instance of a derived type
            // never equals a WindowsUser here.
            if (value == null || !(value.GetType() == typeof(WindowsUser)))
            {
                return false;
            }
            // EqualSid compares the two native SIDs; the result must be exactly 1 to count as
            // equal.
            return Module.EqualSid(this.m_pSid, ((WindowsUser)value).m_pSid) == 1;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator==(WindowsUser user1, WindowsUser user2)
        {
            // A null on the left compares equal only to another null.
            if ((object)user1 == null)
            {
                return (object)user2 == null;
            }
            // A non-null user1 delegates to Equals, which returns false when user2 is null.
            return user1.Equals(user2);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator!=(WindowsUser user1, WindowsUser user2)
        {
            return !(user1 == user2);
        }
        
        public override int GetHashCode()
        {
            // The hash is taken from the ToString text, which is SidString, so two users hash
            // alike whenever their SidString text matches.
            return ToString().GetHashCode();
        }

        public override String ToString()
        {
            return SidString;
        }
        
        /// <summary>
        /// Suppresses finalization before releasing the SID, so explicit disposal through this
        /// method and any finalizer of this type do not both run Clear.
        /// </summary>
        public void __dtor()
        {
            GC.SuppressFinalize(this);
            Clear();
        }

    }; //WindowsUser
}

using System;

namespace bralavo {
    /// <summary>
    /// An ANSI copy of a managed string in unmanaged memory (Module.MStringCtor fills it).
    /// </summary>
    internal unsafe struct MString {
        public byte* buf;
    }

    /// <summary>
    /// The handle of the thread's access token (Module.AccessTokenCtor opens it).
    /// </summary>
    internal unsafe struct CAccessToken {
        public void* hToken;
    }

    /// <summary>A SID in LocalAlloc memory (Module.SidPtr*).</summary>
    internal unsafe struct TSidPtr {
        public Win32._SID* p;
    }

    /// <summary>An ANSI string in LocalAlloc memory (Module.StringPtr*).</summary>
    internal unsafe struct TStringPtr {
        public sbyte* p;
    }

    /// <summary>An ACL in LocalAlloc memory (Module.AclPtr*).</summary>
    internal unsafe struct TAclPtr {
        public Win32._ACL* p;
    }

    /// <summary>A TOKEN_USER in LocalAlloc memory (Module.TokenUserPtr*).</summary>
    internal unsafe struct TTokenUserPtr {
        public Win32._TOKEN_USER* p;
    }

    /// <summary>A security descriptor in LocalAlloc memory (Module.SecurityDescriptorPtr*).</summary>
    internal unsafe struct TSecurityDescriptorPtr {
        public Win32._SECURITY_DESCRIPTOR* p;
    }

    partial class Module {
        /// <summary>Sub-authorities of a SID with one sub-authority.</summary>
        public const int j = 1;

        /// <summary>Sub-authorities of a SID with two sub-authorities.</summary>
        public const int k = 2;

        /// <summary>
        /// Copies an ACL into LocalAlloc memory that the caller frees with LocalFree; null gives null.
        /// </summary>
        public static unsafe Win32._ACL* DuplicateAcl(Win32._ACL* pAcl) {
            if (pAcl == null) {
                return null;
            }
            Win32._ACL* copy = (Win32._ACL*)LocalAlloc(64, pAcl->AclSize);
            Buffer.MemoryCopy(pAcl, copy, pAcl->AclSize, pAcl->AclSize);
            return copy;
        }

        /// <summary>
        /// Copies a SID into LocalAlloc memory that the caller frees with LocalFree; null gives null.
        /// </summary>
        public static unsafe Win32._SID* DuplicateSid(Win32._SID* pSid) {
            if (pSid == null) {
                return null;
            }
            uint length = GetLengthSid(pSid);
            void* copy = LocalAlloc(64, length);
            CopySid(length, copy, pSid);
            return (Win32._SID*)copy;
        }
    }
}

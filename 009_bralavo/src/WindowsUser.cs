/*
 * Fills a WindowsUser's SID in four ways: from an access token's user, from an account-name
 * lookup, from a SID string, or from an authority plus sub-authorities. GetSidInfo goes the other
 * way, filling name, domain and name use from m_pSid, and SidString formats it. The native lookups
 * use two calls: a first call with null buffers reports the sizes, the Module *Ctor wrappers
 * allocate that much, and a second call fills the buffers. Every buffer is released in a finally
 * block, so a stored SID must be detached or handed to Copy before then.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace bralavo {
    public partial class WindowsUser {
        /// <summary>
        /// Takes the user of an access token (TokenUser is information class 1).
        /// </summary>
        internal unsafe void Load(void* token) {
            uint length = 0;
            // Sizing call only: its result is ignored and just the required length is used.
            Module.GetTokenInformation(token, 1, null, 0, &length);
            TTokenUserPtr tokenUser;
            Module.TokenUserPtrCtor(&tokenUser, (int)length);
            try {
                if (Module.GetTokenInformation(token, 1, Module.TokenUserPtrToVoid(&tokenUser), length, &length) == 0) {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                // The SID points into the tokenUser buffer freed just below, so Copy must take it
                // here.
                Copy(Module.TokenUserPtrGet(&tokenUser)->User.Sid);
            }
            finally {
                Module.TokenUserPtrDtor(&tokenUser);
            }
        }

        /// <summary>
        /// Looks the account up on the system (null: the local one).
        /// </summary>
        internal unsafe void Load(string accountName, string system) {
            MString name, sys;
            Module.MStringCtor(&name, accountName);
            Module.MStringCtor(&sys, system);
            try {
                uint sidLength = 0, domainLength = 0;
                int use;
                // Sizing call whose return is ignored. It only fills sidLength and domainLength
                // for the allocations that follow.
                Module.LookupAccountNameA(Module.MStringGetBuffer(&sys), Module.MStringGetBuffer(&name), null, &sidLength, null, &domainLength, &use);
                TSidPtr sid;
                TStringPtr domain;
                Module.SidPtrCtor(&sid, (int)sidLength);
                Module.StringPtrCtor(&domain, (int)domainLength);
                try {
                    if (Module.LookupAccountNameA(Module.MStringGetBuffer(&sys), Module.MStringGetBuffer(&name), Module.SidPtrToVoid(&sid), &sidLength, Module.StringPtrGet(&domain), &domainLength, &use) == 0) {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                    // Detach moves ownership of the SID buffer to m_pSid, so SidPtrDtor in the
                    // finally block does not free it.
                    m_pSid = Module.SidPtrDetach(&sid);
                    // The domain is copied into a managed string before StringPtrDtor frees its
                    // buffer.
                    m_strDomain = new string(Module.StringPtrGet(&domain));
                    // Kept so that GetSidInfo later queries the same system.
                    m_strSystem = system;
                    m_snu = use;
                }
                finally {
                    Module.SidPtrDtor(&sid);
                    Module.StringPtrDtor(&domain);
                }
            }
            finally {
                Module.MStringDtor(&name);
                Module.MStringDtor(&sys);
            }
        }

        /// <summary>
        /// Reads a SID string such as "S-1-5-32-544".
        /// </summary>
        internal unsafe void Load(string sidString) {
            MString str;
            Module.MStringCtor(&str, sidString);
            try {
                void* pSid = null;
                // The system allocates the SID with LocalAlloc, so it is freed with LocalFree once
                // Copy has taken it.
                if (Module.ConvertStringSidToSidA(Module.MStringGetBuffer(&str), &pSid) == 0) {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                try {
                    Copy((Win32._SID*)pSid);
                }
                finally {
                    Module.LocalFree(pSid);
                }
            }
            finally {
                Module.MStringDtor(&str);
            }
        }

        internal unsafe void Load(Win32._SID_IDENTIFIER_AUTHORITY* sidIdentifierAuthority, int[] subAuthorities) {
            byte count = (byte)subAuthorities.Length;
            TSidPtr sid;
            // A SID needs 8 bytes plus 4 per sub-authority, so two sub-authorities (e.g. 32 and
            // 544 under authority 5, giving S-1-5-32-544) take 16 bytes.
            Module.SidPtrCtor(&sid, (int)Module.GetSidLengthRequired(count));
            Module.InitializeSid(Module.SidPtrToVoid(&sid), sidIdentifierAuthority, count);
            for (int i = 0; i < count; i++) {
                *Module.GetSidSubAuthority(Module.SidPtrToVoid(&sid), (uint)i) = (uint)subAuthorities[i];
            }
            // Only the SID is set here; name, domain and use stay empty until GetSidInfo runs.
            m_pSid = Module.SidPtrDetach(&sid);
        }

        /// <summary>
        /// Fills the account name, domain and name use from the SID.
        /// </summary>
        internal unsafe void GetSidInfo() {
            MString sys;
            // If m_strSystem is null, the lookup runs on the local machine.
            Module.MStringCtor(&sys, m_strSystem);
            try {
                uint nameLength = 0, domainLength = 0;
                int use;
                // Sizing call: only nameLength and domainLength are used from it.
                Module.LookupAccountSidA(Module.MStringGetBuffer(&sys), m_pSid, null, &nameLength, null, &domainLength, &use);
                TStringPtr name, domain;
                Module.StringPtrCtor(&name, (int)nameLength);
                Module.StringPtrCtor(&domain, (int)domainLength);
                try {
                    if (Module.LookupAccountSidA(Module.MStringGetBuffer(&sys), m_pSid, Module.StringPtrGet(&name), &nameLength, Module.StringPtrGet(&domain), &domainLength, &use) == 0) {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                    // Both strings are copied into managed strings before the finally block frees
                    // their buffers.
                    m_strAccountName = new string(Module.StringPtrGet(&name));
                    m_strDomain = new string(Module.StringPtrGet(&domain));
                    m_snu = use;
                }
                finally {
                    Module.StringPtrDtor(&name);
                    Module.StringPtrDtor(&domain);
                }
            }
            finally {
                Module.MStringDtor(&sys);
            }
        }

        /// <summary>
        /// The SID as a string such as "S-1-5-20".
        /// </summary>
        public unsafe string SidString {
            get {
                // Without a SID there is nothing to convert, so the native call is skipped.
                if (m_pSid == null) {
                    throw new NotSupportedException("Object does not represent a valid user");
                }
                sbyte* str = null;
                // The system allocates the string with LocalAlloc, and it is freed after being
                // copied into a managed string.
                if (Module.ConvertSidToStringSidA(m_pSid, &str) == 0) {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                try {
                    return new string(str);
                }
                finally {
                    Module.LocalFree(str);
                }
            }
        }
    }
}

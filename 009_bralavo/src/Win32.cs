/*
 * Managed copies of the Windows security structures. Code casts raw native buffers to these types
 * and reads them through pointers. Because of that, field order and field sizes must match the
 * native layout exactly.
 */
using System;

// Native structures of the Windows security API, laid out as the Windows SDK headers
// (winnt.h, accctrl.h) publish them.
namespace Win32 {
    /// <summary>
    /// Only the ACL header is declared here. The entries follow it in the same buffer, and AclSize
    /// covers the header plus every entry.
    /// </summary>
    public struct _ACL {
        public byte AclRevision;
        public byte Sbz1;
        public ushort AclSize;
        public ushort AceCount;
        public ushort Sbz2;
    }

    public unsafe struct _SID_IDENTIFIER_AUTHORITY {
        public fixed byte Value[6];
    }

    public unsafe struct _SID {
        public byte Revision;
        public byte SubAuthorityCount;
        public _SID_IDENTIFIER_AUTHORITY IdentifierAuthority;
        /// <summary>
        /// Only one sub-authority is declared, but a real SID holds SubAuthorityCount of them. The
        /// code reaches them through GetSidSubAuthority.
        /// </summary>
        public fixed uint SubAuthority[1];
    }

    public struct _ACE_HEADER {
        public byte AceType;
        public byte AceFlags;
        public ushort AceSize;
    }

    public struct _ACCESS_ALLOWED_ACE {
        public _ACE_HEADER Header;
        public uint Mask;
        /// <summary>
        /// SidStart is just the first four bytes of a SID that runs past the end of the struct.
        /// Header.AceSize gives the entry's full length.
        /// </summary>
        public uint SidStart;
    }

    public unsafe struct _TRUSTEE_A {
        public _TRUSTEE_A* pMultipleTrustee;
        public int MultipleTrusteeOperation;
        public int TrusteeForm;
        public int TrusteeType;
        /// <summary>
        /// With a SID-form trustee, as BuildTrusteeWithSidA builds, this field holds the SID
        /// pointer rather than a name.
        /// </summary>
        public sbyte* ptstrName;
    }

    public struct _EXPLICIT_ACCESS_A {
        public uint grfAccessPermissions;
        public int grfAccessMode;
        public uint grfInheritance;
        public _TRUSTEE_A Trustee;
    }

    public struct _LUID {
        public uint LowPart;
        public int HighPart;
    }

    public struct _LUID_AND_ATTRIBUTES {
        public _LUID Luid;
        public uint Attributes;
    }

    public struct _TOKEN_PRIVILEGES {
        public uint PrivilegeCount;
        /// <summary>
        /// Only one entry is declared, and PrivilegeCount says how many follow in the buffer.
        /// </summary>
        public _LUID_AND_ATTRIBUTES Privileges;
    }

    public struct _PRIVILEGE_SET {
        public uint PrivilegeCount;
        public uint Control;
        public _LUID_AND_ATTRIBUTES Privilege;
    }

    public unsafe struct _SID_AND_ATTRIBUTES {
        public _SID* Sid;
        public uint Attributes;
    }

    public struct _TOKEN_USER {
        public _SID_AND_ATTRIBUTES User;
    }

    public unsafe struct _SECURITY_DESCRIPTOR {
        public byte Revision;
        public byte Sbz1;
        public ushort Control;
        /// <summary>
        /// These are real pointers, so this matches the absolute descriptor form, not the
        /// self-relative one that uses offsets.
        /// </summary>
        public _SID* Owner;
        public _SID* Group;
        public _ACL* Sacl;
        public _ACL* Dacl;
    }
}

using System;
using Microsoft.VisualC;

namespace bralavo {
    /// <summary>
    /// Values match the Win32 ACCESS_MASK layout: low 16 bits are object-specific rights, bits
    /// 16-20 are standard rights, and the top four bits are generic rights.
    /// </summary>
    [Flags]
    public enum AccessRights : uint {
        SpecificRightsAll = 0xffff,
        StandardRightsAll = 0x1f0000,
        Synchronize = 0x100000,
        WriteOwner = 0x80000,
        WriteDac = 0x40000,
        ReadControl = 0x20000,
        Delete = 0x10000,
        GenericAll = 0x10000000,
        GenericExecute  = 0x20000000,
        GenericWrite = 0x40000000,
        GenericRead = 0x80000000,
        /// <summary>
        /// KeyExecute and KeyRead share the value 0x20019, so a mask of 0x20019 reads back under
        /// either name.
        /// </summary>
        KeyExecute = 0x20019,
        KeyWrite = 0x20006,
        KeyRead = 0x20019,
        KeyAllAccess = 0xF003F,
        /// <summary>
        /// The Unsync variants are the file masks without Synchronize (0x100000); for example
        /// FileRead 0x120089 minus 0x100000 gives FileReadUnsync 0x20089.
        /// </summary>
        FileReadExecuteUnsync = 0x200A9,
        FileWriteUnsync  = 0x116,
        FileReadUnsync = 0x20089,
        FileModify  = 0x1301BF,
        FileReadExecute = 0x1200A9,
        FileExecute = 0x1200A0,
        FileWrite = 0x120116,
        FileRead = 0x120089,
        FileFullControl = 0x1F01FF,
    }

    /// <summary>
    /// Values match the AceFlags byte of an ACE header, so both inheritance bits and audit success
    /// and failure bits can appear together in one value.
    /// </summary>
    [Flags]
    public enum AceInheritanceFlags : Byte {
        FailedAccess = 0x80,
        SuccessfulAccess = 0x40,
        Inherited = 0x10,
        // If an access control entry (ACE) propagates down the object namespace tree, 
        // the InheritOnly flag indicates that the ACE exists only on child objects and not on this one.
        InheritOnly = 0x08,
        // If an access control entry (ACE) propagates down the object namespace tree, 
        // the NoPropagateInherit flag stops the propagation at the next level of the object 
        // namespace tree. Any children of the object will not receive the ACE.
        // If this flag is not specified, the ACE will be inherited by children of the object 
        // and children of the children in a recursive manner.
        NoPropagateInherit = 0x04,
        ContainerInherit = 0x02,
        ObjectInherit = 0x01,
    };

    /// <summary>
    /// Undefined (0xff) marks an entry built in managed code whose type is not yet known; the other
    /// values are read straight from an ACE header byte.
    /// </summary>
    public enum AceType : Byte {
        Undefined = 0xff,
        SystemAlarmObject = 0x08,
        SystemAuditObject = 0x07,
        // An ACE of this type applies only to child objects of a designated type. 
        // The applicability of the ACE to child objects of the designated types can be limited.
        AccessDeniedObject = 0x06,
        // An ACE of this type applies only to child objects of a designated type. 
        // The applicability of the ACE to child objects of the designated types can be limited.
        AccessAllowedObject = 0x05,
        SystemAlarm = 0x03,
        SystemAudit = 0x02,
        AccessDenied = 0x01,
        AccessAllowed = 0x00,
    }

    /// <summary>
    /// Describes one access control entry, either built by a caller or copied from a native ACE.
    /// </summary>
    public class AccessEntry {
        internal AccessRights m_rights;

        internal AceInheritanceFlags m_inheritance;

        internal AceType m_type;

        internal WindowsUser m_trustee;

        public AccessEntry(WindowsUser trustee, AccessRights rights, AceInheritanceFlags inheritance) {
            this.m_trustee = trustee;
            this.m_rights = rights;
            this.m_inheritance = inheritance;
            // An entry built here has no ACE type until it is used; Equals compares the type byte
            // too, so an Undefined entry does not match a native ACE.
            this.m_type = AceType.Undefined;
        }

        /// <summary>
        /// The trustee SID is stored inline in the ACE, starting at SidStart, so its address is
        /// taken rather than read as a pointer.
        /// </summary>
        internal unsafe AccessEntry(Win32._ACCESS_ALLOWED_ACE* pAce) {
            this.m_rights = (AccessRights)pAce->Mask;
            this.m_inheritance = (AceInheritanceFlags)pAce->Header.AceFlags;
            this.m_type = (AceType)pAce->Header.AceType;
            this.m_trustee = new WindowsUser((Win32._SID*)&pAce->SidStart);
        }

        internal unsafe AccessEntry(Win32._EXPLICIT_ACCESS_A* pAce) {
            this.m_rights = (AccessRights)pAce->grfAccessPermissions;
            // The native inheritance field is wider than a byte and is cut to its low byte here,
            // so only values up to 0xff survive.
            this.m_inheritance = (AceInheritanceFlags)(Byte)pAce->grfInheritance;
            this.m_type = AceTypeFromAccessMode(pAce->grfAccessMode);
            // Here the trustee name field holds a SID pointer, not a name string.
            this.m_trustee = new WindowsUser((Win32._SID*)pAce->Trustee.ptstrName);
        }

        private static AceType AceTypeFromAccessMode(int mode) {
            switch (mode) {
                case 1: // GRANT_ACCESS
                case 2: // SET_ACCESS
                    return AceType.AccessAllowed;
                case 3: // DENY_ACCESS
                    return AceType.AccessDenied;
                case 5: // SET_AUDIT_SUCCESS
                case 6: // SET_AUDIT_FAILURE
                    return AceType.SystemAudit;
                default:
                    return AceType.Undefined;
            }
        }

        /// <summary>
        /// Marshalled as a one-byte bool to match the native bool size.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe bool Equals(Win32._ACCESS_ALLOWED_ACE* ace) {
            // All four parts must match: mask, flags byte, type byte and SID; EqualSid returns
            // nonzero when the SIDs are equal.
            return (ace->Mask == (uint)this.m_rights &&
                ace->Header.AceFlags == (Byte)this.m_inheritance &&
                ace->Header.AceType == (Byte)this.m_type &&
                0 != bralavo.Module.EqualSid((void*)this.m_trustee.m_pSid, (void*)(&ace->SidStart)));
        }

        public AccessRights Rights {
            get {
                return this.m_rights;
            }
        }

        public AceInheritanceFlags Inheritance {
            get {
                return this.m_inheritance;
            }
        }

        public AceType Type {
            get {
                return this.m_type;
            }
        }

        public WindowsUser Trustee {
            get {
                return this.m_trustee;
            }
        }

        public bool IsInherited {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                // Tests only the Inherited bit (0x10); other flag bits do not affect the result.
                return (Byte)AceInheritanceFlags.Inherited == ((Byte)this.m_inheritance & (Byte)AceInheritanceFlags.Inherited);
            }
        }
    }

}

/*
 * Wraps a native ACL held in m_pAcl, exposing its entry count and its entries by index, and
 * working out whether any entry was inherited. SetEntry merges one explicit entry for a trustee's
 * SID through SetEntriesInAclA, then hands the new ACL to Assign and calls Commit. PermissionsList
 * and AuditingList only pick the ACCESS_MODE value passed to SetEntry: 1 grant, 2 set, 3 deny, 5
 * audit success, 6 audit failure.
 */
using System;
using System.ComponentModel;

namespace bralavo {
    public abstract partial class AccessList {
        public virtual unsafe int Count {
            get {
                // A list with no ACL counts as empty, so loops over Count run zero times.
                return m_pAcl == null ? 0 : m_pAcl->AceCount;
            }
        }

        public virtual unsafe AccessEntry this[int index] {
            get {
                void* pAce;
                // A failed GetAce is reported as the same out-of-range error as a bad index.
                if (m_pAcl == null || index < 0 || index >= Count || Module.GetAce(m_pAcl, (uint)index, &pAce) == 0) {
                    throw new ArgumentOutOfRangeException("index");
                }
                // Every entry is read through the ACCESS_ALLOWED_ACE layout, and GetAce returns a
                // pointer into the ACL's own buffer.
                return new AccessEntry((Win32._ACCESS_ALLOWED_ACE*)pAce);
            }
        }

        /// <summary>
        /// The list inherits from its parent when it holds inherited entries.
        /// </summary>
        internal void CheckInheritance() {
            // Reset first so that a list with no inherited entries ends up false.
            inhFromParent = false;
            for (int i = 0; i < Count; i++) {
                if (this[i].IsInherited) {
                    inhFromParent = true;
                }
            }
        }

        /// <summary>
        /// Merges one entry into the list through SetEntriesInAcl (mode is the Win32 ACCESS_MODE)
        /// and reports the change.
        /// </summary>
        internal unsafe void SetEntry(int mode, WindowsUser trustee, AccessRights rights, AceInheritanceFlags inheritance) {
            Win32._EXPLICIT_ACCESS_A ea = new Win32._EXPLICIT_ACCESS_A();
            ea.grfAccessPermissions = (uint)rights;
            ea.grfAccessMode = mode;
            ea.grfInheritance = (uint)inheritance;
            // The trustee is given by SID, so trustee.m_pSid must be valid for the
            // SetEntriesInAclA call.
            Module.BuildTrusteeWithSidA(&ea.Trustee, trustee.m_pSid);
            Win32._ACL* pNewAcl = null;
            // The system returns a new ACL and the error code directly, and m_pAcl itself is left
            // unchanged.
            uint ret = Module.SetEntriesInAclA(1, &ea, m_pAcl, &pNewAcl);
            if (ret != 0) {
                throw new Win32Exception((int)ret);
            }
            // Assign must read pNewAcl before LocalFree releases it, and Commit runs only once the
            // merged ACL is in place.
            Assign(pNewAcl);
            Module.LocalFree(pNewAcl);
            Commit();
        }
    }

    public partial class PermissionsList {
        public void GrantAccess(WindowsUser trustee, AccessRights rights, AceInheritanceFlags inheritance) {
            SetEntry(1, trustee, rights, inheritance);
        }
        public void SetAccess(WindowsUser trustee, AccessRights rights, AceInheritanceFlags inheritance) {
            SetEntry(2, trustee, rights, inheritance);
        }
        public void DenyAccess(WindowsUser trustee, AccessRights rights, AceInheritanceFlags inheritance) {
            SetEntry(3, trustee, rights, inheritance);
        }
    }

    public partial class AuditingList {
        public void SetAuditSuccess(WindowsUser trustee, AccessRights rights, AceInheritanceFlags inheritance) {
            SetEntry(5, trustee, rights, inheritance);
        }
        public void SetAuditFailure(WindowsUser trustee, AccessRights rights, AceInheritanceFlags inheritance) {
            SetEntry(6, trustee, rights, inheritance);
        }
    }
}

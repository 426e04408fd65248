using System.ComponentModel;

namespace bralavo {
    public partial class PermissionsList : AccessList {
        /// <summary>
        /// true marks this as a permission list.
        /// </summary>
        internal unsafe PermissionsList(Win32._ACL* pAcl) : base(pAcl, true) {
        }

        /// <summary>
        /// The copy is built from the same native list; Assign in the constructor copies it through
        /// DuplicateAcl.
        /// </summary>
        public override unsafe object Clone() {
            return new bralavo.PermissionsList(this.m_pAcl);
        }
        /// <summary>
        /// The entry's ACE type is not used; only its trustee, rights and inheritance are passed
        /// on.
        /// </summary>
        public void GrantAccess(AccessEntry ace) {
            GrantAccess(ace.Trustee, ace.Rights, ace.Inheritance);
        }
        public void SetAccess(AccessEntry ace) {
            SetAccess(ace.Trustee, ace.Rights, ace.Inheritance);
        }
        public void DenyAccess(AccessEntry ace) {
            DenyAccess(ace.Trustee, ace.Rights, ace.Inheritance);
        }
    }
}

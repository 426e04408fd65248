/*
 * Specialises AccessList for the system audit list, passing false to mark it as not a DACL.
 */
using System.ComponentModel;

namespace bralavo {
    public partial class AuditingList : AccessList {
        internal unsafe AuditingList(Win32._ACL* pAcl) : base(pAcl, false) {
        }

        /// <summary>
        /// The copy is a new list duplicated from this one's native pointer.
        /// </summary>
        public override unsafe object Clone() {
            return new bralavo.AuditingList(this.m_pAcl);
        }
        public void SetAuditSuccess(AccessEntry ace) {
            SetAuditSuccess(ace.Trustee, ace.Rights, ace.Inheritance);
        }
        public void SetAuditFailure(AccessEntry ace) {
            SetAuditFailure(ace.Trustee, ace.Rights, ace.Inheritance);
        }
    }
}

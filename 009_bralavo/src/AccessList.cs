/*
 * Keeps a private copy of a native access control list and exposes it as a non-synchronized
 * collection of AccessEntry objects. Each Assign replaces and frees the previous copy, and Commit
 * passes the whole list to the OnAclChange handler so the owner can write it back. BeginUpdate
 * holds back those notifications until EndUpdate, which sends one for the batch.
 */
using System;
using System.Collections;
using Microsoft.VisualC;

namespace bralavo {
    internal delegate void AclChangeHandler(AccessList acl);

    public abstract partial class AccessList : ICloneable, ICollection {
        /// <summary>
        /// Set by the owning object; while it is null, Commit does nothing.
        /// </summary>
        internal AclChangeHandler OnAclChange;

        /// <summary>
        /// Owned by this list: it comes from DuplicateAcl and is released with LocalFree on
        /// reassignment or Clear. Null means there is no list at all, which IsNull and Empty tell
        /// apart.
        /// </summary>
        internal unsafe Win32._ACL* m_pAcl;

        internal bool isDacl;
        /// <summary>
        /// While true, Commit skips the handler, so edits made between BeginUpdate and EndUpdate
        /// end in a single notification from EndUpdate.
        /// </summary>
        internal bool batch;
        internal bool inhFromParent;

        internal AccessEntry[] aces;
        public abstract object Clone();

        internal unsafe AccessList(Win32._ACL* pAcl, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bDacl) {
            m_pAcl = null;
            isDacl = bDacl;
            batch = false;
            inhFromParent = false;
            Assign(pAcl);
        }

        internal unsafe void Assign(Win32._ACL* pAcl) {
            // The previous copy belongs to this list, so it is freed before being replaced.
            if (m_pAcl != null) {
                bralavo.Module.LocalFree((void*)(m_pAcl));
            }
            m_pAcl = bralavo.Module.DuplicateAcl(pAcl);
            CheckInheritance();
        }

        internal void Commit() {
            if ((!batch) && (OnAclChange != null) == true) {
                OnAclChange(this);
            }
        }

        internal virtual unsafe void RemoveAt(int index) {
            // A null list is rejected too, so RemoveAt on a cleared list throws the same range
            // exception.
            if (m_pAcl != null && index >= 0 && index < Count) {
                bralavo.Module.DeleteAce(m_pAcl, (UInt32)index);
            } else {
                throw new System.ArgumentOutOfRangeException("index");
            }
        }

        public void BeginUpdate() {
            batch = true;
        }
        public void EndUpdate() {
            batch = false;
            Commit();
        }
        public virtual IEnumerator GetEnumerator() {
            int i;
            int pCount = Count;
            // The enumerator walks an array filled now, so its length is fixed by Count at this
            // call; each GetEnumerator call replaces the aces array.
            aces = new AccessEntry[pCount];
            for (i = 0; i < pCount; i++) {
                aces[i] = this[i];
            }
            return aces.GetEnumerator();
        }

        public virtual void CopyTo(Array array, int index) {
            int i;
            int pCount;
            if ((object)array == null) {
                throw new System.ArgumentNullException("array");
            }
            pCount = Count;
            if (array.Length - index < pCount) {
                throw new System.ArgumentException("Not enough space in destination array to perform Copy");
            }
            if (array.Rank != 1) {
                throw new System.ArgumentException("Cannot Copy into multidimensional array.");
            }
            if (index < 0) {
                throw new System.ArgumentOutOfRangeException("index");
            }
            for (i = 0; i < pCount; i++) {
                ((IList)array)[i + index] = this[i];
            }
        }
        public virtual unsafe bool IsNull {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                return (null == m_pAcl);
            }
        }
        public virtual bool IsSynchronized {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                return false;
            }
        }
        public virtual object SyncRoot {
            get {
                return this;
            }
        }
        public virtual bool InheritFromParent {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                return inhFromParent;
            }
        }
        public virtual unsafe bool Empty {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                // A null list does not count as empty: after Clear, IsNull is true and Empty is
                // false.
                return ((m_pAcl != null) && (Count == 0));
            }
        }
        public virtual unsafe void Clear() {
            // Drops the list entirely rather than leaving an empty one, so Commit then hands the
            // owner a list whose pointer is null.
            Module.LocalFree(m_pAcl);
            m_pAcl = null;
            inhFromParent = false;
            Commit();
        }
    }

}

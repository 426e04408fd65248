/*
 * Names a securable Windows object either by handle or by an ANSI name string, and reads or writes
 * its security information through the Win32 security-info functions. Whether objHandle is zero
 * decides, in each call, between the named and the handle-based function. The DACL is fetched
 * once, on first use of Permissions, and copied into a PermissionsList; that list's change handler
 * writes the DACL back through SetInfo. Failures come back as a Win32 error code and are thrown as
 * Win32Exception.
 */
using System;
using Microsoft.VisualC;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace bralavo {
    /// <summary>
    /// Values are passed unchanged as the object type argument of the Win32 security calls.
    /// </summary>
    public enum SecuredObjectType : int {
        RegistryWOW64_32Key = 12,
        WMIGuidObject = 11,
        ProviderDefinedObject = 10,
        DSObjectAll = 9,
        DSObject = 8,
        WindowObject = 7,
        KernelObject = 6,
        LMShare = 5,
        Printer = 3,
        Service = 2,
        FileObject = 1,
        UnknownObjectType = 0,
        RegistryKey = 4,
    };

    public class SecuredObject : ICloneable {
        /// <summary>
        /// Set only by the name constructor and null for a handle-based object; its buffer holds
        /// the ANSI copy of the name.
        /// </summary>
        internal unsafe MString* objName;
        internal IntPtr objHandle;
        internal SecuredObjectType objType;
        internal PermissionsList perms;
        internal AuditingList audit;

        internal unsafe void SetInfo(uint secInfo, Win32._SID* pOwner, Win32._SID* pGroup, Win32._ACL* pDacl, Win32._ACL* pSacl) {
            UInt32 ret;

            int type = (int)objType;
            if (objHandle == IntPtr.Zero) {
                ret = Module.SetNamedSecurityInfoA((sbyte*)objName->buf, type, secInfo, pOwner, pGroup, pDacl, pSacl);
            }
            else {
                ret = Module.SetSecurityInfo(objHandle.ToPointer(), type, secInfo, pOwner, pGroup, pDacl, pSacl);
            }
            // The Win32 calls return zero on success; any other value is the error code carried by
            // the exception.
            if (0u != ret) {
                throw new Win32Exception((int)ret);
            }
        }
        public SecuredObject(IntPtr hObject, SecuredObjectType ObjectType) {
            this.objHandle = hObject;
            this.objType = ObjectType;
        }

        public unsafe SecuredObject(String ObjectName, SecuredObjectType ObjectType) {
            // If the block cannot be allocated, the object ends up with no name; if the string
            // conversion throws, ret stays false and the finally block deletes the block.
            MString* pMStr = (MString*)Module.@new(4u);
            bool ret = false;
            MString* nameStr;

            try {
                if (pMStr != null) {
                    pMStr->buf = null;
                    IntPtr ptrName = Marshal.StringToHGlobalAnsi(ObjectName);
                    pMStr->buf = (byte*)ptrName.ToPointer();
                    nameStr = pMStr;
                }
                else {
                    nameStr = null;
                }
                ret = true;
            }
            finally {
                if (!ret) {
                    Module.delete(pMStr);
                }
            }
            this.objName = nameStr;
            this.objType = ObjectType;
        }

        public virtual unsafe Object Clone() {
            SecuredObject res;
            // A named object is copied by reading its name back as a string, so the new
            // object goes through the name constructor.
            if (objHandle == IntPtr.Zero) {
                String name = (this.objName != null) ? Marshal.PtrToStringAnsi(new IntPtr((void*)this.objName->buf)) : null;

                res = new SecuredObject(name, this.objType);
            }
            else {
                res = new SecuredObject(this.objHandle, this.objType);
            }
            return res;
        }
        /// <summary>
        /// The object's permission list (DACL, security information 4); a change to it is written
        /// back to the object.
        /// </summary>
        public unsafe PermissionsList Permissions {
            get {
                // Read lazily once; later calls return the same list, so its contents reflect
                // edits made through it rather than a fresh read.
                if (perms == null) {
                    Win32._ACL* pDacl = null;
                    void* pSD = null;
                    uint ret;
                    if (objHandle == IntPtr.Zero) {
                        ret = Module.GetNamedSecurityInfoA((sbyte*)objName->buf, (int)objType, 4u, null, null, &pDacl, null, &pSD);
                    }
                    else {
                        ret = Module.GetSecurityInfo(objHandle.ToPointer(), (int)objType, 4u, null, null, &pDacl, null, &pSD);
                    }
                    if (0u != ret) {
                        throw new Win32Exception((int)ret);
                    }
                    perms = new PermissionsList(pDacl);
                    // pDacl points inside the returned descriptor, so the list must copy it before
                    // the descriptor is freed.
                    Module.LocalFree(pSD);
                    perms.OnAclChange = delegate(AccessList acl) { SetInfo(4u, null, null, acl.m_pAcl, null); };
                }
                return perms;
            }
        }
        public unsafe WindowsUser Group {
            set {
                // Security information 2 selects only the group; the owner and both lists are
                // passed as null.
                SetInfo(2u, null, value.m_pSid, null, null);
            }
        }
    }

}

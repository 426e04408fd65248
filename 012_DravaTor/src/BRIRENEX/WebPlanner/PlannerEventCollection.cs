/*
 * Keeps a typed list of PlannerEvent objects on top of BaseCollection. Each typed add, insert,
 * lookup and remove is forwarded to the base methods, and a new owner is pushed down to every
 * event the collection holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BRIRENEX.WebPlanner
{
    [Serializable]
    [ToolboxItem(false)]
    public class PlannerEventCollection : BaseCollection
    {
        public override object Owner
        {
            get
            {
                return base.Owner;
            }
            set
            {
                // Reassigning the same owner skips the loop; a new owner that is not an IPlanner
                // throws on the cast once the collection holds any event.
                if (base.Owner != value)
                {
                    base.Owner = value;
                    foreach (PlannerEvent item in this)
                    {
                        item.Owner = (IPlanner)value;
                    }
                }
            }
        }

        public PlannerEventCollection()
        {
        }

        public PlannerEventCollection(object owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Used when deserializing; the stored data is handed straight to the base constructor.
        /// </summary>
        protected PlannerEventCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        protected override string BaseName
        {
            get
            {
                return "Item";
            }
        }

        public int Add(PlannerEvent value)
        {
            return base.Add(value);
        }

        public void AddRange(PlannerEvent[] values)
        {
            // Batch mode wraps the whole loop, and the finally clears it even when an Add throws
            // or values is null.
            BatchUpdate = true;
            try
            {
                foreach (PlannerEvent item in values)
                {
                    Add(item);
                }
            }
            finally
            {
                BatchUpdate = false;
            }
        }

        public bool Contains(PlannerEvent value)
        {
            return base.Contains(value);
        }

        public int IndexOf(PlannerEvent value)
        {
            return base.IndexOf(value);
        }

        public void Insert(int index, PlannerEvent value)
        {
            base.Insert(index, value);
        }

        public void Remove(PlannerEvent value)
        {
            base.Remove(value);
        }

    }
}

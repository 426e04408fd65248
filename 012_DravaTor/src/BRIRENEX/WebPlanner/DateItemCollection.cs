/*
 * Holds DateItem objects on top of BaseCollection, with typed add, insert, lookup and remove
 * methods that forward to the base. Setting Owner pushes the new value, as a Controller, into
 * every item already held. AddRange wraps its adds in BatchUpdate, Clone builds a new collection
 * of item copies, and SetCount grows or shrinks the collection to a target size by appending named
 * items or removing from the end.
 */
using System;
using System.Drawing.Design;
using System.Runtime.Serialization;




namespace BRIRENEX.WebPlanner
{
	[Serializable()]
    public class DateItemCollection : BaseCollection ,ICloneable
    {
		#region Constructor
		public DateItemCollection() : base()
		{
		}

        public DateItemCollection(object owner)
            : base(owner)
		{
		}

        /// <summary>
        /// Deserialization constructor called by the runtime serializer; all state restoration is
        /// left to BaseCollection.
        /// </summary>
        protected DateItemCollection(SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}
		#endregion
		
		
		#region Main Properties
        /// <summary>
        /// Name of default item type
        /// </summary>
        protected override string BaseName
        {
            get
            {
                return "DateItem";
            }
        }
        #endregion

        #region Owner
        /// <summary>
        /// DateItemCollection Owner 
        /// </summary>
        public override object Owner
        {
            get
            {
                return base.Owner;
            }
            set
            {
                // Only a different owner reference triggers propagation, so assigning the same
                // owner again skips the item loop.
                if (base.Owner != value)
                {
                    base.Owner = value;
                    foreach (DateItem item in this)
                    {
                        // Each item gets the owner cast to Controller, so on a non-empty
                        // collection the value must be a Controller or null, or the cast throws.
                        item.Owner = (Controller)value;
                    }
                }
            }
        }
        #endregion

        #region Item Collection Modify Events
            #region Add
            /// <summary>
            /// return zero-based index of added item   
            /// </summary>
            public int Add(DateItem value)
            {
                return (base.Add(value));
            }
            #endregion

            #region AddRange
            /// <summary>
            /// add items to the end of collection
            /// </summary>
            public void AddRange(DateItem[] values)
            {
                // BatchUpdate stays true for the whole loop, and the finally block resets it even
                // if an Add throws partway, leaving the earlier items added.
                BatchUpdate = true;
                try
                {
                    foreach (DateItem item in values)
                    {
                        this.Add(item);
                    }
                }
                finally
                {
                    BatchUpdate = false;
                }
            }
            #endregion

            #region Contains
            /// <summary>
            /// returns true if item contains in collection
            /// </summary>
            public bool Contains(DateItem value)
            {
                return base.Contains(value);
            }
            #endregion

            #region IndexOf
            /// <summary>
            /// return zero-based index of item in collection
            /// </summary>
            public int IndexOf(DateItem value)
            {
                return base.IndexOf(value);
            }
            #endregion

            #region Insert
            /// <summary>
            /// inserts items into collection
            /// </summary>
            public void Insert(int index,DateItem value)
            {
                base.Insert(index, value);
            }
            #endregion
    
            #region Remove
            /// <summary>
            /// removes item from collection 
            /// </summary>
            public void Remove(DateItem value){
                base.Remove(value);
            }
            #endregion
        #endregion
                          
        #region ICloneable implementation

            #region Clone
            /// <summary>
            /// clones items collection 
            /// </summary>
            public object Clone()
            {
                // The copy is built with the parameterless constructor, so it carries no owner
                // from this collection.
                DateItemCollection ret = new DateItemCollection();
                // The cast routes each cloned item through BaseCollection's Add rather than this
                // class's typed overload.
                foreach (DateItem item in this)
                {
                    ((BaseCollection)ret).Add(item.Clone());
                }
                return ret;
            }
            #endregion
        #endregion
        #region Set Count
        /// <summary>
        /// Resizes to exactly value items: with Count 3, a value of 5 appends two new DateItems,
        /// while a value of 1 calls RemoveAt(2) then RemoveAt(1); an equal value changes nothing.
        /// </summary>
        public void SetCount(int value)
        {
            if (Count != value)
            {
                int currentValue = Count;
                if (currentValue < value)
                {
                    for (int iIndex = 1; iIndex <= value - currentValue; iIndex++)
                    {
                        DateItem item;
                        item = new DateItem();
                        // Each new item is named by GetUniqueName before it is added, so the new
                        // items are named in the order they are appended.
                        item.Name = GetUniqueName();
                        this.Add(item);
                    }
                }
                else if (currentValue > value)
                {
                    for (int iIndex = 1; iIndex <= currentValue - value; iIndex++)
                    {
                        // Count drops on each pass, so Count - 1 always points at the current last
                        // item.
                        this.RemoveAt(Count - 1);
                    }

                }
            }
        }

        #endregion
    }
}

/*
 * Holds HeaderGroup items in a BaseCollection and adds typed wrappers over its add, insert, lookup
 * and remove calls. Setting Owner pushes the new owner down to every group. Clone copies each
 * group into a new collection, and SetCount grows or shrinks the collection to a requested size.
 */
using System;

namespace BRIRENEX.WebPlanner
{
	[Serializable] 
	public class HeaderGroupCollection : BaseCollection,ICloneable
	{
		public HeaderGroupCollection()
		{
		}
		public HeaderGroupCollection(object owner):base(owner)
		{
			
		}

		protected HeaderGroupCollection (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info , context)
		{
			// deserialization
		}

		protected override string BaseName
		{
			get {return "HeaderGroup";}	
		}

		public override object Owner 
		{
			set
			{
				// Groups are updated only when the owner actually changes; with any group present,
				// a non-null value that is not a PlannerHeader makes the cast throw.
				if(Owner != value)
				{
					base.Owner = value;
					foreach (HeaderGroup hgroup in this)
						hgroup.Owner = (PlannerHeader)value;
				}
			}
			get {return base.Owner;}
		}


		public new HeaderGroup this[int index] 
		{
			get { return (HeaderGroup)base[index]; }
		}
		public int Add(HeaderGroup value) 
		{
			return base.Add (value);
		}
		public int Add(string caption) 
		{
			// A group built from a caption always gets 1 as its second constructor argument.
			return this.Add (new HeaderGroup(caption, 1));
		}
		public void AddRange(HeaderGroup[] values) 
		{
			// BatchUpdate stays set across all adds and is cleared in finally, even if an add
			// throws.
			BatchUpdate = true;
			try
			{
				foreach (HeaderGroup hg in values)
				{
					this.Add (hg);
				}
			}
			finally
			{
				BatchUpdate = false;
			}
		}


		public object Clone ()
		{
			// The clone is created without an owner, and each group is cloned before being added
			// through the base Add.
			HeaderGroupCollection nh = new HeaderGroupCollection();
			foreach (HeaderGroup hgroup in this)
				((BaseCollection)nh).Add (hgroup.Clone());
			return nh;
		}


		public bool Contains(HeaderGroup value) 
		{
			return base.Contains (value);
		}


		public int IndexOf(HeaderGroup value) 
		{
			return base.IndexOf (value);
		}


		public void Insert(int index, HeaderGroup value) 
		{
			base.Insert (index,value);
		}


		public void Remove(HeaderGroup value) 
		{
			base.Remove (value);
		}

		public void SetCount(int value)
		{
			// For example, Count 2 and value 5 appends three groups with unique names, while Count
			// 5 and value 2 removes the last three.
			if(value!=this.Count)
			{
				int cnt = this.Count;
				if(cnt<value)
				{
					for(int i=1;i<=(value - cnt);i++)
					{
						HeaderGroup hg = new HeaderGroup();
						hg.Name = this.GetUniqueName();
						this.Add(hg);
					}
				}
				else if(cnt>value)
				{
					for(int i=1;i<=(cnt - value);i++)
					{
						this.RemoveAt(this.Count-1);
					}
				}
			}
		}
	}
}

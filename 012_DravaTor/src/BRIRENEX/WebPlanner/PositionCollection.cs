using System;
using System.Xml.XPath;
using System.Runtime.Serialization;

namespace BRIRENEX.WebPlanner
{
	/// <summary>
	/// Contains a collection of Positions.
	/// </summary>
	[Serializable]
	public class PositionCollection : BaseCollection, ICloneable
	{
		/// <summary>
		/// Creates a new Position collection.
		/// </summary>
		public PositionCollection()
		{}
		/// <summary>
		/// Creates a new Position collection.
		/// </summary>
		/// <param name="owner">Owner of this collection</param>
		public PositionCollection(object owner) : base(owner)
		{}

		/// <summary>
		///	Constructor for deserialization.
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serializatio context</param>
		protected PositionCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{}

		///<inheritdoc/>
		protected override string BaseName{get{return "Position";}}

		/// <summary>
		/// Appends a new Position to the collection.
		/// </summary>
		/// <param name="value">Position to add</param>
		/// <returns>The position index.</returns>
		public int Add(Position value)
		{
			return base.Add(value);
		}

		/// <summary>
		/// Appends an array of Position objects to the collection.
		/// </summary>
		/// <param name="values">Array of Position objects to add to the collection</param>
		public void AddRange(Position[] values)
		{
			// The finally block clears BatchUpdate even if an Add throws partway, so the
			// collection is never left in batch mode. Items added before the failure stay in the
			// collection.
			this.BatchUpdate = true;
			try
			{
				foreach(Position p in values)
				{
					this.Add(p);
				}
			}
			finally
			{
				this.BatchUpdate = false;
			}
		}

		///<inheritdoc/>
		public object Clone()
		{
			// The copy is created without an owner and holds a clone of each Position rather than
			// the same instances.
			PositionCollection positions = new PositionCollection();
			foreach(Position position in this)
				((BaseCollection) positions).Add( position.Clone() );
			return positions;
		}

		/// <summary>
		/// Determines whether a Position is already in the collection.
		/// </summary>
		/// <param name="value">Position to search for in the collection</param>
		/// <returns>True if the Position is found, false otherwise.</returns>
		public bool Contains(Position value)
		{
			return base.Contains(value);
		}
				
		/// <summary>
		/// Returns the index for a position in the collection
		/// </summary>
		/// <param name="value">Position to search for in the collection</param>
		/// <returns>The index value of the Position object in the collection. If the index is not found, -1 is returned.</returns>
		public int IndexOf(Position value)
		{
			return base.IndexOf( value );
		}
		
		/// <summary>
		/// Inserts a Position to the collection at the specified position.
		/// </summary>
		/// <param name="index">The location in the collection where you want to position to be added.</param>
		/// <param name="value">Position to add</param>
		public void Insert(int index, Position value)
		{
			base.Insert( index, value );
		}
		
		/// <summary>
		/// Removes a specific Position from the collection.
		/// </summary>
		/// <param name="value">Position to remove</param>
		public void Remove(Position value)
		{
			base.Remove( value );
		}

		/// <summary>
		/// Adds Positions to the collection or removes Positions from the collection, until the collection contains the desired number of items.
		/// </summary>
		/// <param name="value">Desired number of positions</param>
		public void SetCount(int value)
		{
			if (this.Count != value)
			{
				// Count changes as items are added or removed, so the starting size is saved to
				// fix the number of loop passes. For example, 2 items and a value of 5 gives 3
				// passes.
				int count = this.Count;

				if (count < value)
				{
					for(int i=1;i<=(value-count);i++)
					{
						Position p = new Position();
						// The name is generated before each Add, so every call sees the entries
						// already added and returns a name distinct from them.
						p.Name = GetUniqueName();
						this.Add(p);
					}
				}
				else
				{   
					// Items are taken from the end, so the remaining positions keep their indices.
					// For example, going from 5 items to 2 removes indices 4, 3 and 2 in that
					// order.
					if (count > value)
					{
						for(int i=1;i<=(count-value);i++)
						{
							this.RemoveAt(this.Count - 1);
						}
					}
				}
			}
		}
	}



	
	/// <summary>
	/// PositionStyleCollection is a collection of PositionStyles.
	/// </summary>
	[Serializable()]
	public class PositionStyleCollection : BaseCollection
	{
		/// <summary>
		/// Creates a new PositionStyle collection.
		/// </summary>
		public PositionStyleCollection()
		{}
		/// <summary>
		/// Creates a new PositionStyle collection.
		/// </summary>
		/// <param name="owner">Owner of this collection</param>
		public PositionStyleCollection(object owner) : base(owner)
		{}
		/// <summary>
		///	Constructor for deserialization.
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serializatio context</param>
		protected PositionStyleCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
		///<inheritdoc/>
		protected override string BaseName{get{return "PositionStyle";}}

		/// <summary>
		/// Adds a new PositionStyle.
		/// </summary>
		/// <param name="value">PositionStyle object to add</param>
		/// <returns>Position index</returns>
		public int Add(PositionStyle value)
		{
			return base.Add(value);
		}

		/// <summary>
		/// Add arrays of PositionStyles.
		/// </summary>
		/// <param name="values">Array of PositionStyle objects to add</param>
		public void AddRange(PositionStyle[] values)
		{
			// The finally block clears BatchUpdate even if an Add throws partway. Items added
			// before the failure stay in the collection.
			this.BatchUpdate = true;
			try
			{
				foreach(PositionStyle s in values)
				{
					this.Add(s);
				}
			}
			finally
			{
				this.BatchUpdate = false;
			}
		}

		/// <summary>
		/// Searches for PositionStyle by its name and returns it.
		/// </summary>
		/// <param name="name">PositionStyle name</param>
		/// <returns>PositionStyle object</returns>
		public PositionStyle Find(string name)
		{
			PositionStyle result = null;
			for(int i =0;i<this.Count;i++)
			{
				PositionStyle p = (PositionStyle)this[i];
				// Matching stops at the first hit, so styles with duplicate names later in the
				// list are never returned.
				if(p.Name.Equals(name))
				{
					result = p;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Determines whether a PositionStyle is a member of the collection.
		/// </summary>
		/// <param name="value">PositionStyle to search for in the collection</param>
		/// <returns>True if the PositionStyle is found, false otherwise.</returns>
		public bool Contains(PositionStyle value)
		{
			return base.Contains(value);
		}

		/// <summary>
		/// Searches for PositionStyle and returns its index.
		/// </summary>
		/// <param name="value">PositionStyle to search for in the collection</param>
		/// <returns>Returns the index of the position style.If style is not found -1 is returned.</returns>
		public int IndexOf(PositionStyle value)
		{
			return base.IndexOf( value );
		}
		
		/// <summary>
		/// Insert a PositionStyle to a specificied location.
		/// </summary>
		/// <param name="index">The location in the collection where you want to insert the position style.</param>
		/// <param name="value">Position style to add</param>
		public void Insert(int index, PositionStyle value)
		{
			base.Insert( index, value );
		}
		
		/// <summary>
		/// Removes a position style.
		/// </summary>
		/// <param name="value">Position style to remove</param>
		public void Remove(PositionStyle value)
		{
			base.Remove( value );
		}
	}


}

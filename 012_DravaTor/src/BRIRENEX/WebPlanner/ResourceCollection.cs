using System;
using System.Runtime.Serialization;

namespace BRIRENEX.WebPlanner
{
	/// <summary>
	/// Contains a collection of Resources.
	/// </summary>
	[Serializable()]
	public class ResourceCollection : BaseCollection
	{
		/// <summary>
		/// Creates a new Resource collection.
		/// </summary>
		public ResourceCollection()
		{}
		/// <summary>
		/// Creates a new Resource collection.
		/// </summary>
		/// <param name="owner">Owner of this collection</param>
		public ResourceCollection(object owner) : base(owner)
		{}

		/// <summary>
		///	Constructor for deserialization.
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serializatio context</param>
		protected ResourceCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{}

		///<inheritdoc/>
		protected override string BaseName{get{return "Resource";}}

		/// <summary>
		/// Appends a new Resource to the collection.
		/// </summary>
		/// <param name="value">Resource to add</param>
		/// <returns>The resource index.</returns>
		public int Add(Resource value)
		{
			return base.Add(value);
		}

		/// <summary>
		/// Appends an array of Resource objects to the collection.
		/// </summary>
		/// <param name="values">Array of Resource objects to add to the collection</param>
		public void AddRange(Resource[] values)
		{			
			// The finally block clears BatchUpdate even if an Add throws partway. Items added
			// before the failure stay in the collection.
			this.BatchUpdate = true;
			try
			{
				foreach(Resource r in values)
				{
					this.Add(r);
				}
			}
			finally
			{
				this.BatchUpdate = false;
			}
		}

		/// <summary>
		/// Determines whether a Resource is already in the collection.
		/// </summary>
		/// <param name="value">Resource to search for in the collection</param>
		/// <returns>True if resource if found, false otherwise.</returns>
		public bool Contains(Resource value)
		{
			return base.Contains(value);
		}

		/// <summary>
		/// Generates a unique integer identifier for a new resource.
		/// </summary>
		/// <returns>The new resource ID.</returns>
		public int GetUniqueResourceID()
		{
			bool found = false;
			// Starting at -1 means the first increment tests 0. The loop always ends, because a
			// finite set of IDs must leave some value free.
			int result = -1;
			
			if (this.Count>0)
			{
				while(!found)
				{
					result+=1;
					found = true;
					foreach(Resource r in this)
					{
						// found becomes false as soon as one resource already holds the candidate,
						// which moves the search on to the next value.
						found= r.ResourceID!=result;
						if (!found)
							break;
					}
				}
			}
			else
				result = 0;

			return result;
		}
		
		/// <summary>
		/// Returns the index for a resource in the collection.
		/// </summary>
		/// <param name="value">Resource to search for in the collection</param>
		/// <returns>The index value of the Resource object in the collection. If the index is not found, -1 is returned.</returns>
		public int IndexOf(Resource value)
		{
			return base.IndexOf( value );
		}
		
		/// <summary>
		/// Inserts a Resource to the collection at the specified position.
		/// </summary>
		/// <param name="index">The location in the collection where you want to resource to be added.</param>
		/// <param name="value">Resource to add</param>
		public void Insert(int index, Resource value)
		{
			base.Insert( index, value );
		}
		
		/// <summary>
		/// Removes a specific Resource from the collection.
		/// </summary>
		/// <param name="value">Resource to remove.</param>
		public void Remove(Resource value)
		{
			base.Remove( value );
		}
	}
}

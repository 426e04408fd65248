namespace BRIRENEX.WebPlanner
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Reflection;
	using System.Runtime.Serialization;

	/// <summary>
	/// Base class for strongly typed collection objects.
	/// </summary>
	[Serializable()]
	public class BaseCollection : IList, ISerializable
	{
		/// <summary>
		/// Items are held in insertion order; the typed collections that derive from this class
		/// expose them through the IList members below.
		/// </summary>
		private ArrayList _list;
		private object _owner;
		/// <summary>
		/// Set by AddRange for the whole of its loop and cleared in a finally block, so it is false
		/// again even when an Add throws part way.
		/// </summary>
		private bool _batchUpdate = false;
		
		/// <summary>
		/// Initializes a new instance of the BaseCollection class.
		/// </summary>
		public BaseCollection()
		{
			_list = new ArrayList();
		}

		/// <summary>
		/// Initializes a new instance of the BaseCollection class with an owner.
		/// </summary>
		/// <param name="collectionOwner">The owner of the collection.</param>
		public BaseCollection(object collectionOwner)
		{
			_owner = collectionOwner;
			_list = new ArrayList();
		}

		/// <summary>
		/// Initializes a new instance of the BaseCollection class.
		/// </summary>
		/// <param name="info">The SerializationInfo with the data to populate the collection.</param>
		/// <param name="context">The SerializationContext with the state information.</param>
		protected BaseCollection(SerializationInfo info, StreamingContext context)
		{
			// Read the values from the SerializationInfo collection
			object items = info.GetValue("Items", typeof(ArrayList));
			// A stream that stored no "Items" entry still yields an empty, usable list rather than
			// a null one.
			if (items == null)
			{
				_list = new ArrayList();
			}
			else
			{
				_list = (ArrayList)items;
			}
		}

		/// <summary>
		/// Gets the name of the base element (without the ordinal number).
		/// A derived class must override this property.
		/// </summary>
		protected virtual string BaseName
		{
			get
			{
				// Only GetUniqueName reads BaseName here, so a derived collection that never asks
				// for unique names can leave this unimplemented.
				throw new NotImplementedException("Must implement BaseName property for class " + GetType().FullName);
			}
		}
		internal bool BatchUpdate
		{
			get
			{
				return _batchUpdate;
			}
			set
			{
				_batchUpdate = value;
			}
		}

		/// <summary>
		/// Gets the number of elements actually contained in this collection.
		/// </summary>
		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		/// <summary>
		/// Gets or sets the owner of the collection.
		/// </summary>
		public virtual object Owner
		{
			get
			{
				return _owner;
			}
			set 
			{
				if (_owner != value)
				{
					_owner = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to get or set.</param>
		public object this[int index] 
		{
			get
			{
				// Out-of-range reads return null instead of throwing, so a null result can mean
				// either a missing index or a stored null.
				if (index >= 0 && _list.Count > index)
				{
					return _list[index];
				}
				else
				{
					return null;
				}
			}

			set
			{
				// Out-of-range writes are silently dropped, and setting an item raises none of the
				// insert or remove events.
				if (index >= 0 && _list.Count > index)
				{
					_list[index] = value;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the collection is empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return (_list.Count == 0);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the collection has a fixed size.
		/// </summary>
		public bool IsFixedSize
		{
			get
			{
				return _list.IsFixedSize;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the collection is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return _list.IsReadOnly;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the collection is synchronized (thread-safe).
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return _list.IsSynchronized;
			}
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the collection.
		/// </summary>
		public virtual object SyncRoot
		{
			get
			{
				return _list.SyncRoot;
			}
		}

		// Events
		/// <summary>
		/// Occurs when the contents of the collection are about to be cleared.
		/// </summary>
		public event System.EventHandler OnClearing;
		/// <summary>
		/// Occurs when the contents of the collection are cleared.
		/// </summary>
		public event System.EventHandler OnCleared;
		/// <summary>
		/// Occurs when an element is about to be removed.
		/// </summary>
		public event CollectionChangeEventHandler OnRemoving;
		/// <summary>
		/// Occurs when an element is removed.
		/// </summary>
		public event CollectionChangeEventHandler OnRemoved;
		/// <summary>
		/// Occurs when an element is about to be added.
		/// </summary>
		public event CollectionChangeEventHandler OnInserting;
		/// <summary>
		/// Occurs when an element is added.
		/// </summary>
		public event CollectionChangeEventHandler OnInserted;

		/// <summary>
		/// Adds an object to the end of the collection.
		/// <para>Fires OnInsert event before inserting element and OnInsertComplete after insertion is complete.</para>
		/// <returns>The collection index at which the value has been added.</returns>
		/// </summary>
		/// <param name="value">The value to be added to the collection.</param>
		public virtual int Add(object value)
		{
			int result;

			// Fire OnInsert method
			CollectionChangeEventArgs e = new CollectionChangeEventArgs(_list.Count, value);
			OnInsert(e);
			
			// Perform insertion
			result = _list.Add(value);
			
			// Fire OnInsertComplete method
			e = new CollectionChangeEventArgs(result, value);
			OnInsertComplete(e);
			return result;
		}

		/// <summary>
		/// Adds a range of objects to the end of the collection.
		/// <para>Change batch processing may be specified with the BatchUpdate attribute.</para>
		/// </summary>
		/// <param name="value">The value to be added to the collection.</param>
		public virtual void AddRange(object[] value)
		{
			this._batchUpdate = true;
			try
			{
				// Walking from the lower to the upper bound keeps this correct for arrays that are
				// not zero-based. A null array throws before BatchUpdate is changed.
				for (int i = value.GetLowerBound(0); i <= value.GetUpperBound(0); i++)
				{
					// Each item goes through Add, so the insert events still fire once per element
					// during a batch.
					this.Add(value[i]);
				}
			}
			finally
			{
				this._batchUpdate = false;
			}
		}

		/// <summary>
		/// Removes all elements from the collection.
		/// <para>Fires OnClear event before clearing collection and OnCleared after the collection is cleared of elements.</para>
		/// </summary>
		public virtual void Clear()
		{
			// The same EventArgs instance is passed to both the clearing and the cleared handlers.
			EventArgs e = new EventArgs();
			OnClear(e);
			_list.Clear();
			OnClearComplete(e);
		}

		/// <summary>
		/// Determines whether the collection contains the specified object.
		/// </summary>
		/// <param name="value">The object to locate in the collection.</param>
		/// <returns><see langword="true"/> if the object is found in the collection; <see langword="false"/> otherwise.</returns>
		public bool Contains(object value)
		{
			// Matching is by reference, not Equals, so an equal but distinct object is not found.
			// IndexOf, by contrast, uses ArrayList's Equals-based search.
			for (int i = 0; i < _list.Count; i++)
			{
				if (_list[i] == value)
					return true; 
			}

			return false;
		}

		/// <summary>
		/// Copies the elements of the collection into an array, starting at the specified index of the array.
		/// </summary>
		/// <param name="array">The one-dimensional Array that is the destination of the elements copied from the collection. The Array must have zero-based indexing.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		public void CopyTo(Array array, int arrayIndex)
		{
			_list.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Copies the elements of the collection into an array, starting at the specified index of the array.
		/// </summary>
		/// <param name="array">The one-dimensional array of type Object that is the destination of the elements copied from the collection. The array must have zero-based indexing.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins. </param>
		public void CopyTo(object[] array, int arrayIndex)
		{
			_list.CopyTo((Array)array, arrayIndex);
		}

		/// <summary>
		/// Returns an enumerator that can iterate through the collection.
		/// </summary>
		/// <returns>An IEnumerator that can be used to iterate through the collection.</returns>
		/// <remarks>Enables the implementation of the foreach construct for the collection.</remarks>
		public IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		/// <summary>
		/// Populates a SerializationInfo with the data needed to serialize the collection.
		/// </summary>
		/// <param name="info">A SerializationInfo object containing the information required to serialize the BaseCollection.</param>
		/// <param name="context">A StreamingContext structure containing the source and destination of the serialized stream associated with the BaseCollection</param>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Items", _list);
		}

		/// <summary>
		/// Returns a unique (i.e. non-duplicate) element name.
		/// </summary>
		/// <returns>A unique object name.</returns>
		public string GetUniqueName()
		{
			// Unique becomes true once a candidate name differs from every element's Name, and
			// that ends the loop.
			bool Unique = false;
			int Index = 0;
			string result = null;
			
			if (this.Count > 0)
			{
				// The Name property is taken from the type of the first element and then used for
				// every element. An element of an unrelated type would make GetValue throw.
				Type arrType = this[0].GetType();
				PropertyInfo propInfo = arrType.GetProperty("Name");
				if (propInfo == null) 
				{
					throw new ArgumentException(String.Format("Type '{0}' managed by collection '{1}' does not have a 'Name' property.", arrType, GetType()));
				}

				// Candidates run BaseName1, BaseName2 and so on, and the first one unused is
				// returned. If "Item1" and "Item2" are taken, the result is "Item3".
				while (!Unique)
				{
					Index += 1;
					result = BaseName + Index.ToString();
					Unique = true;
					foreach (object value in this)
					{
						// A cast failure here means the Name property is not a string.
						string currentValue = (string)propInfo.GetValue(value, null);
						// The comparison is case-sensitive under the current culture, so "item1"
						// does not block "Item1".
						Unique = (String.Compare(currentValue, result) != 0);
						if (!Unique)
							break;
					}
				}
			}
			else
			{
				// An empty collection needs no Name lookup, so BaseName followed by "1" is
				// returned directly.
				result = BaseName + 1.ToString();
			}
			return result;
		}

		/// <summary>
		/// Searches for the specified Object and returns the zero-based index of the first occurrence within the zero-based range of the collection.
		/// <para>Each element of the collection is searched sequentially.</para>
		/// </summary>
		/// <param name="value">The element to locate in the collection.</param>
		/// <returns>The zero-based index of the first occurrence of value within the range of the collection, if found; otherwise, -1.</returns>
		public int IndexOf(object value)
		{
			return _list.IndexOf(value);
		}

		/// <summary>
		/// Inserts an element into the collection at the specified index.
		/// <para>Fires OnInsert event before inserting element and OnInsertComplete after insertion is complete.</para>
		/// </summary>
		/// <param name="index">The zero-based index at which value should be inserted.</param>
		/// <param name="value">The value to be inserted.</param>
		public void Insert(int index, object value)
		{
			// Fire OnInsert method
			CollectionChangeEventArgs e = new CollectionChangeEventArgs(index, value);
			// Unlike Add, the same event arguments, with the requested index, are reused for both
			// the inserting and the inserted notification.
			OnInsert(e);

			// Perform insertion
			_list.Insert(index, value);
			
			// Fire OnInsertComplete method
			OnInsertComplete(e);
		}

		// The next four routines are purely for code clarity:
		// this design could have used a simple event delegate with event arguments,
		// however, the OnInsert style event handler was chosen to allow easy overrides
		// for the specific collection types.

		/// <summary>
		/// Removes the first occurrence of a specific object from the collection.
		/// <para>Fires overriden OnRemove event if belement is found.</para>
		/// </summary>
		/// <param name="value">The object to remove from the collection.</param>
		public virtual void Remove(object value)
		{
			// Only the first reference-equal occurrence is removed. If nothing matches, no events
			// fire and nothing is thrown.
			for (int i = 0; i <= _list.Count - 1; i++)
			{
				if (_list[i] == value)
				{
					// Fire OnRemoveObject method
					CollectionChangeEventArgs e = new CollectionChangeEventArgs(i, value);
					OnRemove(e);

					// Perform removal
					_list.RemoveAt(i);

					// Fire OnRemoveObjectComplete method
					OnRemoveComplete(e);
					return;
				}
			}
		}

		/// <summary>
		/// Removes the element at the specified index of the collection.
		/// <para>Fires overriden OnRemove event if value is found.</para>
		/// </summary>
		/// <param name="index">The zero-based index of the element to remove.</param>
		public virtual void RemoveAt(int index)
		{
			// An invalid index throws here, before any event is raised.
			object value = _list[index];

			// Fire OnRemove method
			CollectionChangeEventArgs e = new CollectionChangeEventArgs(index, value);
			OnRemove(e);

			// Perform removal
			_list.RemoveAt(index);

			// Fire OnRemoveComplete method
			OnRemoveComplete(e);
		}

		// Fire collection events
		private void OnClear(System.EventArgs e)
		{
			if (OnClearing != null)
				OnClearing(this, e);
		}

		private void OnClearComplete(System.EventArgs e)
		{
			if (OnCleared != null)
				OnCleared(this, e);
		}

		private void OnInsert(CollectionChangeEventArgs e)
		{
			if (OnInserting != null)
				OnInserting(this, e); 
		}

		private void OnInsertComplete(CollectionChangeEventArgs e)
		{
			if (OnInserted != null)
				OnInserted(this, e);
		}

		/// <summary>
		/// Fires OnRemoving event.
		/// </summary>
		protected void OnRemove(CollectionChangeEventArgs e)
		{
			// This is the only protected raiser, so derived collections can fire OnRemoving
			// themselves. The other raisers are private.
			if (OnRemoving != null)
				OnRemoving(this, e); 
		}
		private void OnRemoveComplete(CollectionChangeEventArgs e)
		{
			if (OnRemoved != null)
				OnRemoved(this, e);
		}
	}
}

namespace BRIRENEX.WebPlanner
{
	using System;
	using System.ComponentModel;
	
	/// <summary>
	/// Represents a specified date.
	/// <para>This class represents a specified date, typically a holiday or an otherwise non-working day.</para>
	/// </summary>
	[Serializable()]
	[ToolboxItem(false)]
	public class DateItem: ICloneable
	{
		/// <summary>
		/// MinValue marks a date that has not been set.
		/// </summary>
		private DateTime _date = DateTime.MinValue;
		private Controller _owner = null;
		private string _name = string.Empty;

		/// <summary>
		/// Initializes an instance of the DateItem class.
		/// </summary>
		public DateItem()
		{
			_date = DateTime.MinValue;
		}

		/// <summary>
		/// Initializes an instance of the DateItem class, using to initialize.
		/// </summary>
		/// <param name="aDate">DateTime used to initialize the control.</param>
		public DateItem(DateTime aDate) : this()
		{
			// Chaining to the parameterless constructor sets the date first, and then this value
			// replaces it.
			_date = aDate;
			_name = string.Empty;
		}

		/// <summary>
		/// Initializes an instance of the DateItem class with an owning controller.
		/// </summary>
		/// <param name="owner">The controller owning the date item.</param>
		public DateItem(Controller owner)
		{
			// This constructor leaves the date at its MinValue default.
			_owner = owner;
			_name = string.Empty;
		}

		/// <summary>
		/// Gets or sets the specified date.
		/// </summary>
		/// <value>The specified date.</value>
		public DateTime Date
		{
			get
			{
				return _date;
			}
			set
			{
				_date = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the controller owning the date item.
		/// </summary>
		/// <value>A Controller object specifying the owner of the date item.</value>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Controller Owner
		{
			get
			{
				return _owner;
			}
			set
			{
				_owner = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the specified date's name.
		/// </summary>
		/// <value>The specified date's name.</value>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}


		#region ICloneable Members

		/// <summary>
		/// Make a copy of the receiver.
		/// </summary>
		/// <returns>The new copy of the receiver.</returns>
		public object Clone()
		{
			// The copy shares the same owner reference, so it belongs to the same controller. Date
			// and Name carry over unchanged.
			DateItem copy = new DateItem(_date);
			copy.Name = _name;
			copy.Owner = _owner;
			return copy;
		}

		#endregion
	}
}

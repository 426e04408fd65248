namespace BRIRENEX.WebPlanner
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Design = System.ComponentModel.Design;

	/// <summary>
	/// Base controller class for controlling the display of a WebPlanner.
	/// </summary>
	public abstract class Controller: WebControl, IController, ISupportInitialize
	{
		/// <summary>
		/// While true, the Planner setter leaves the old planner's Controller property untouched,
		/// which avoids calling back into a planner that is already detaching itself.
		/// </summary>
		private bool _disconnecting = false;
		private bool _initializing = false;
		/// <summary>
		/// This is nesting depth. Planner updates are skipped while it is above zero, and the final
		/// EndUpdate performs one refreshing update.
		/// </summary>
		private int _updateCount = 0;
		private WebPlanner _planner;

		/// <summary>
		/// Gets or sets the initial date to be displayed in the WebPlanner. Derived classes must override this property.
		/// </summary>
		/// <value>A DateTime value representing the initial date to be displayed in the WebPlanner.</value>
		public abstract DateTime Date
		{
			get; set;
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the controller is currently being disconnected from a WebPlanner.
		/// </summary>
		/// <value>TRUE if the controller is currently being disconnected from a WebPlanner; otherwise FALSE.</value>
		[Browsable(false)]
		public bool Disconnecting
		{
			get
			{
				return _disconnecting;
			}
			set
			{
				_disconnecting = value;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether the WebPlanner is initializing.
		/// <para>Property value is TRUE if the WebPlanner is currently initializing; otherwise FALSE.</para>
		/// </summary>
		protected bool Initializing
		{
			get
			{
				return _initializing;
			}
			set
			{
				_initializing = value;
			}
		}

		/// <summary>
		/// Gets the name of the PlannerType corresponding to the controller type. Derived classes must override this property.
		/// </summary>
		/// <value>The name of the PlannerType corresponding to the controller type. Derived classes must override this property.</value>
		[Browsable(false)]
		public abstract string PlannerTypeName
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether the controller is about to update the WebPlanner properties.
		/// </summary>
		/// <value>TRUE if update count is larger than zero; otherwise FALSE.</value>
		[Browsable(false)]
		public bool IsUpdating
		{
			get
			{
				return this._updateCount > 0;
			}
		}

		/// <summary>
		/// Gets or sets the planner associated with the controller.
		/// <para>The controller will update the planner when the latter is bound to the controller.</para>
		/// </summary>
		[Browsable(false)]
		public virtual WebPlanner Planner
		{
			get
			{
				return _planner;
			}
			set
			{
				if (_planner != value)
				{
					// Clearing the old planner's back-reference keeps a planner from staying
					// linked to a controller that has left it.
					if (_disconnecting == false && _planner != null)
					{
						_planner.Controller = null;
					}
					_planner = value;

					if (_planner != null)
					{
						try
						{
							// The planner type is chosen by name. Any failure while setting it or
							// during the first update is rethrown, with the inner exception, as a
							// missing matching PlannerType class.
							_planner.Mode.PlannerType = this.PlannerTypeName;
							this.UpdatePlanner(false);
						}
						catch (Exception ex)
						{
							throw new Exception("Controller type " + this.GetType().Name + " must have a corresponding PlannerType class having the name " + this.PlannerTypeName, ex);
						}
					}
				}
			}
		}

		/// <summary>
		/// This method is called when a Controller date is navigated forward, e.g. by clicking on the next date navigation button, as specified by the controller.
		/// </summary>
		public abstract void Next();

		/// <summary>
		/// This method is called when a WebPlanner date is navigated backwards, e.g. by clicking on the previous date navigation button, as specified by the controller.
		/// </summary>
		public abstract void Prev();

		/// <summary>
		/// Gets the identifier for this object that will be used when persisting the object to a data store.
		/// </summary>
		/// <value>A unique string representing namespace and unique ID.</value>
		protected string ViewStateID
		{
			get
			{
				if (this.NamingContainer != null)
				{
					// Prefixing the naming container's ToString keeps session keys apart for
					// controls that share a UniqueID across containers.
					return string.Format("{0}:{1}",this.NamingContainer,this.UniqueID);
				}
				else
				{
					return this.UniqueID;
				}
			}
		}

		/// <summary>
		/// This method updates the planner associated with the controller. Derived classes should implement this method.
		/// </summary>
		/// <param name="refreshPlanner">Flag determining whether to refresh the planner as well.</param>
		protected abstract void UpdatePlanner(bool refreshPlanner);

		#region ISupportInitialize Members

		void ISupportInitialize.BeginInit()
		{
			_initializing = true;
		}

		/// <summary>
		/// Signals the object that increments the update count.
		/// <para>After the update count has been incremented, updates of the associated control will only be effective after a call to EndUpdate.</para>
		/// </summary>
		public void BeginUpdate()
		{
			this._updateCount++;
		}

		void ISupportInitialize.EndInit()
		{
			_initializing = false;
		}

		/// <summary>
		/// Decrements the update count.
		/// <para>When the update count reaches zero, the associated planner is updated.</para>
		/// </summary>
		public void EndUpdate()
		{
			// Surplus EndUpdate calls are ignored, so the count never drops below zero.
			if (this._updateCount > 0)
			{
				this._updateCount--;
				if (this._updateCount == 0)
				{
					// The update runs only when the outermost BeginUpdate/EndUpdate pair closes.
					this.UpdatePlanner(true);
				}
			}
		}

		#endregion

		#region Hide public Web Control properties

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override string AccessKey
		{
			get
			{
				return base.AccessKey;
			}
			set
			{
				base.AccessKey = value;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override Color BorderColor
		{
			get
			{
				return base.BorderColor;
			}
			set
			{
				base.BorderColor = value;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override System.Web.UI.WebControls.BorderStyle BorderStyle
		{
			get
			{
				return base.BorderStyle;
			}
			set
			{
				base.BorderStyle = value;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override Unit BorderWidth
		{
			get
			{
				return base.BorderWidth;
			}
			set
			{
				base.BorderWidth = value;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override string CssClass
		{
			get
			{
				return base.CssClass;
			}
			set
			{
				base.CssClass = value;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				// Whatever value is assigned, the control stays enabled.
				base.Enabled = true;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override bool EnableViewState
		{
			get
			{
				return base.EnableViewState;
			}
			set
			{
				// Assignments are ignored, so view state stays enabled. SaveViewState and
				// LoadViewState rely on it being on.
				base.EnableViewState = true;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override FontInfo Font
		{
			get
			{
				return base.Font;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override Unit Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				base.Height = value;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override short TabIndex
		{
			get
			{
				return base.TabIndex;
			}
			set
			{
				base.TabIndex = value;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override string ToolTip
		{
			get
			{
				return base.ToolTip;
			}
			set
			{
				base.ToolTip = value;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				// Any assignment makes the control invisible, so the controller never shows on the
				// page.
				base.Visible = false;
			}
		}

		/// <summary>
		/// Hidden property
		/// </summary>
		[Browsable(false)]
		public override Unit Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				base.Width = value;
			}
		}

		#endregion

		#region Hide Web Control methods

		/// <summary>
		/// Hidden method
		/// </summary>
		/// <param name="output"></param>
		protected override void Render(HtmlTextWriter output)
		{
		}

		#endregion
	}
}

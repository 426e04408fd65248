/*
 * Edits the client-side script for a column's focus, click, change and blur events, plus two
 * checkboxes shown only for text boxes, and exposes each control's content as a property for the
 * host to read and write. The host calls Fill with the column type to choose which table rows and
 * options apply, and Page_Load then captions the rows from the current user's dictionary. Fill
 * must run before Load for the checkbox captions to be set, because Page_Load reads div.Visible
 * and only Fill assigns it.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;
using DravaTor;

namespace DravaTor.Columns
{
	public class Events : UserControl
	{
		#region Variables

		protected System.Web.UI.WebControls.TextBox tbOnFocus;
		protected System.Web.UI.WebControls.TextBox tbOnClick;
		protected System.Web.UI.WebControls.TextBox tbOnChange;
		protected System.Web.UI.WebControls.TextBox tbOnBlur;
		protected System.Web.UI.WebControls.Literal lOnBlur;
		protected System.Web.UI.WebControls.Literal lOnChange;
		protected System.Web.UI.WebControls.Literal lOnClick;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOnBlur;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOnChange;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOnClick;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOnFocus;		
		protected System.Web.UI.HtmlControls.HtmlGenericControl div;
		protected System.Web.UI.WebControls.CheckBox chbLetter;
		protected System.Web.UI.WebControls.CheckBox chbSpaces;		
		protected System.Web.UI.WebControls.Literal lOnFocus;
		/// <summary>
		/// Set in OnInit from User.Current and used by Page_Load for every caption, so it is null
		/// until OnInit has run.
		/// </summary>
		private User user;

		#endregion

		public HtmlTable Table { get { return Table1; } }

		#region Events

		private void Page_Load(object sender, EventArgs e)
		{
			DravaTor.C.Controls.Fill(lblOnBlur, "OnBlur", tbOnBlur);
			DravaTor.C.Controls.Fill(lblOnChange, "OnChange", tbOnChange);
			DravaTor.C.Controls.Fill(lblOnClick, "OnClick", tbOnClick);
			DravaTor.C.Controls.Fill(lblOnFocus, "OnFocus", tbOnFocus);

			lOnBlur.Text = user.Dictionary[690];
			lOnChange.Text = user.Dictionary[695];
			// - TextBox
			if (div.Visible)
			{
				// These captions are set only while the text box options are shown, which is when
				// Fill last received "TextBox".
				chbLetter.Text = user.Dictionary[1091];
				chbSpaces.Text = user.Dictionary[1092];
			}
			lOnClick.Text = user.Dictionary[691];
			lOnFocus.Text = user.Dictionary[694];
		}

		public void Fill(string type, DbConnection conn)
		{
			// - TextBox
			div.Visible = type == "TextBox";
			// Radio and check box columns keep only row 2, and the three types below keep only row
			// 1; Fill leaves the rows as they are for any other type.
			if (type == "Radio" || type == "CheckBox")
				Table1.Rows[0].Visible = Table1.Rows[1].Visible = Table1.Rows[3].Visible = false;
			if (type == "MultiListBox" || type == "ForeignKey" || type == "DatePicker")
				Table1.Rows[0].Visible = Table1.Rows[2].Visible = Table1.Rows[3].Visible = false;
		}

		#endregion

		public string OnFocus
		{
			get { return tbOnFocus.Text; }
			set { tbOnFocus.Text = value; }
		}

		public string OnClick
		{
			get { return tbOnClick.Text; }
			set { tbOnClick.Text = value; }
		}

		public string OnChange
		{
			get { return tbOnChange.Text; }
			set { tbOnChange.Text = value; }
		}

		/// <summary>
		/// Reads and writes chbLetter, whose caption Page_Load sets only when the text box options
		/// are visible.
		/// </summary>
		public bool OnChange_Letter
		{
			get { return chbLetter.Checked; }
			set { chbLetter.Checked = value; }
		}

		public bool OnChange_Spaces
		{
			get { return chbSpaces.Checked; }
			set { chbSpaces.Checked = value; }
		}

		public string OnBlur
		{
			get { return tbOnBlur.Text; }
			set { tbOnBlur.Text = value; }
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			// Assigned after base.OnInit so that Page_Load, which runs later, can read it.
			user = User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}

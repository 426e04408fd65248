// Stand-in for the ASP.NET mobile controls (System.Web.UI.MobileControls), which Mono's
// System.Web.Mobile does not have: only the page and controls the web app's mobile pages use
// (Mobile/*, Mailbox/Mobile/*, C/Wap.cs, C/FilterAnalyzer.cs), each rendering plain HTML.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.MobileControls.Adapters;

namespace System.Web.UI.MobileControls.Adapters
{
	/// <summary>The writer the mobile page renders into.</summary>
	public class MobileTextWriter : HtmlTextWriter
	{
		/// <summary>
		/// Imitates the mobile controls with plain HTML. The page always hands out the same HTML
		/// adapter, and each control writes its own tags, so no markup is chosen per device as the
		/// real mobile controls do.
		/// </summary>
		public MobileTextWriter(TextWriter writer) : base(writer) { }
	}
}

namespace System.Web.UI.MobileControls
{
	public interface IPageAdapter
	{
		HtmlTextWriter CreateTextWriter(TextWriter writer);
	}

	class HtmlPageAdapter : IPageAdapter
	{
		public HtmlTextWriter CreateTextWriter(TextWriter writer) { return new MobileTextWriter(writer); }
	}

	/// <summary>A page of mobile controls, rendered as HTML.</summary>
	public class MobilePage : Page
	{
		readonly IPageAdapter adapter = new HtmlPageAdapter();

		/// <summary>
		/// This is always the HTML adapter, whatever device made the request, unlike the real
		/// MobilePage, which picks an adapter from the device's capabilities.
		/// </summary>
		public new IPageAdapter Adapter { get { return adapter; } }

		public void RedirectToMobilePage(string url)
		{
			Response.Redirect(url);
		}

		/// <summary>Called when a post back's view state can no longer be read.</summary>
		protected virtual void OnViewStateExpire(EventArgs e)
		{
			throw new Exception("The page's view state has expired.");
		}
	}

	public class MobileControl : Control
	{
	}

	/// <summary>A mobile form: the page's server form (view state and post back included).</summary>
	public class Form : HtmlForm
	{
		/// <summary>
		/// Form derives from HtmlForm here, so it renders as the page's server form tag, while the
		/// real mobile Form is a mobile container control.
		/// </summary>
		public string Title
		{
			get { return (string)ViewState["Title"] ?? ""; }
			set { ViewState["Title"] = value; }
		}
	}

	public class Panel : MobileControl
	{
		protected override void Render(HtmlTextWriter writer)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			RenderChildren(writer);
			writer.RenderEndTag();
		}
	}

	/// <summary>Text that may hold markup, written as it is.</summary>
	public class TextView : MobileControl
	{
		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write(Text);
		}
	}

	/// <summary>Plain text, encoded, on a line of its own.</summary>
	public class Label : MobileControl
	{
		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteEncodedText(Text);
			writer.Write("<br>");
		}
	}

	public class Link : MobileControl
	{
		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		public string NavigateUrl
		{
			get { return (string)ViewState["NavigateUrl"] ?? ""; }
			set { ViewState["NavigateUrl"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// NavigateUrl is only resolved as a client URL. The real Link also treats a value
			// starting with '#' as the ID of a form on the same page, which this stub does not.
			writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveClientUrl(NavigateUrl));
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.WriteEncodedText(Text.Length != 0 ? Text : NavigateUrl);
			writer.RenderEndTag();
			writer.Write("<br>");
		}
	}

	public class TextBox : MobileControl, IPostBackDataHandler
	{
		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		public bool Password
		{
			get { return ViewState["Password"] != null && (bool)ViewState["Password"]; }
			set { ViewState["Password"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, Password ? "password" : "text");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			if (!Password) writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			writer.Write("<br>");
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string value = postCollection[postDataKey];
			if (value == null || value == Text) return false;
			Text = value;
			return true;
		}

		/// <summary>
		/// Does nothing, and the stub has no TextChanged event, unlike the real TextBox, which
		/// raises TextChanged when the posted text differs from the old text.
		/// </summary>
		public void RaisePostDataChangedEvent() { }
	}

	/// <summary>A submit button; Click is raised on the post back it makes.</summary>
	public class Command : MobileControl, IPostBackEventHandler
	{
		public event EventHandler Click;

		public string Text
		{
			get { return (string)ViewState["Text"] ?? ""; }
			set { ViewState["Text"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "submit");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			writer.Write("<br>");
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			if (Click != null) Click(this, EventArgs.Empty);
		}
	}

	/// <summary>An item of a list; also the container of an object list's template.</summary>
	public class MobileListItem : Control, INamingContainer
	{
		public MobileListItem() { Text = ""; Value = ""; }
		public MobileListItem(string text) : this(text, text) { }
		public MobileListItem(string text, string value) { Text = text; Value = value; }

		public string Text { get; set; }
		public string Value { get; set; }
		public bool Selected { get; set; }
	}

	public class MobileListItemCollection : IEnumerable
	{
		readonly ArrayList list = new ArrayList();
		public int Count { get { return list.Count; } }
		public MobileListItem this[int index] { get { return (MobileListItem)list[index]; } }
		public void Add(MobileListItem item) { list.Add(item); }
		public void Clear() { list.Clear(); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	public enum ListSelectType { DropDown, ListBox, Radio, MultiSelectListBox, CheckBox }

	/// <summary>A list rendered as a select element; its items are kept in view state.</summary>
	public class SelectionList : MobileControl, IPostBackDataHandler
	{
		readonly MobileListItemCollection items = new MobileListItemCollection();

		public MobileListItemCollection Items { get { return items; } }

		public ListSelectType SelectType
		{
			get { object o = ViewState["SelectType"]; return o == null ? ListSelectType.DropDown : (ListSelectType)o; }
			set { ViewState["SelectType"] = value; }
		}

		public bool IsMultiSelect { get { return SelectType == ListSelectType.MultiSelectListBox || SelectType == ListSelectType.CheckBox; } }

		public int Rows
		{
			get { object o = ViewState["Rows"]; return o == null ? 4 : (int)o; }
			set { ViewState["Rows"] = value; }
		}

		/// <summary>The first selected item, or null.</summary>
		public MobileListItem Selection
		{
			get
			{
				foreach (MobileListItem i in items) if (i.Selected) return i;
				return null;
			}
		}

		public int SelectedIndex
		{
			get
			{
				for (int i = 0; i < items.Count; i++) if (items[i].Selected) return i;
				return -1;
			}
			set
			{
				for (int i = 0; i < items.Count; i++) items[i].Selected = i == value;
			}
		}

		public object DataSource { get; set; }

		public string DataTextField
		{
			get { return (string)ViewState["DataTextField"] ?? ""; }
			set { ViewState["DataTextField"] = value; }
		}

		public string DataValueField
		{
			get { return (string)ViewState["DataValueField"] ?? ""; }
			set { ViewState["DataValueField"] = value; }
		}

		/// <summary>One item for each row of the data source, its text and value from the fields named.</summary>
		public override void DataBind()
		{
			base.OnDataBinding(EventArgs.Empty);
			IEnumerable source = DataSource is IListSource ? (IEnumerable)((IListSource)DataSource).GetList() : DataSource as IEnumerable;
			if (source == null) return;
			items.Clear();
			foreach (object o in source)
			{
				string text = DataTextField.Length != 0 ? Convert.ToString(DataBinder.Eval(o, DataTextField)) : o.ToString();
				string value = DataValueField.Length != 0 ? Convert.ToString(DataBinder.Eval(o, DataValueField)) : text;
				items.Add(new MobileListItem(text, value));
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null) Page.RegisterRequiresPostBack(this);
		}

		protected override object SaveViewState()
		{
			string[] texts = new string[items.Count], values = new string[items.Count];
			bool[] selected = new bool[items.Count];
			for (int i = 0; i < items.Count; i++)
			{
				texts[i] = items[i].Text;
				values[i] = items[i].Value;
				selected[i] = items[i].Selected;
			}
			return new object[] { base.SaveViewState(), texts, values, selected };
		}

		protected override void LoadViewState(object savedState)
		{
			object[] state = (object[])savedState;
			base.LoadViewState(state[0]);
			string[] texts = (string[])state[1], values = (string[])state[2];
			bool[] selected = (bool[])state[3];
			items.Clear();
			for (int i = 0; i < texts.Length; i++)
			{
				MobileListItem item = new MobileListItem(texts[i], values[i]);
				item.Selected = selected[i];
				items.Add(item);
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			if (IsMultiSelect) writer.AddAttribute(HtmlTextWriterAttribute.Multiple, "multiple");
			if (SelectType != ListSelectType.DropDown) writer.AddAttribute(HtmlTextWriterAttribute.Size, Rows.ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Select);
			for (int i = 0; i < items.Count; i++)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Value, i.ToString());
				if (items[i].Selected) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
				writer.RenderBeginTag(HtmlTextWriterTag.Option);
				writer.WriteEncodedText(items[i].Text);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
			writer.Write("<br>");
		}

		/// <summary>The posted values are item indexes.</summary>
		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string[] posted = postCollection.GetValues(postDataKey) ?? new string[0];
			foreach (MobileListItem item in items) item.Selected = false;
			foreach (string p in posted)
			{
				int i;
				if (int.TryParse(p, out i) && i >= 0 && i < items.Count) items[i].Selected = true;
			}
			// Always false, so no change event follows. The real SelectionList raises
			// SelectedIndexChanged when the selection changes, an event this stub lacks.
			return false;
		}

		public void RaisePostDataChangedEvent() { }
	}

	/// <summary>An item of an object list: its data item and its template's controls.</summary>
	public class ObjectListItem : MobileListItem
	{
		public object DataItem { get; set; }
	}

	public class ObjectListItemCollection : IEnumerable
	{
		readonly ArrayList list = new ArrayList();
		public int Count { get { return list.Count; } }
		public ObjectListItem this[int index] { get { return (ObjectListItem)list[index]; } }
		internal void Add(ObjectListItem item) { list.Add(item); }
		internal void Clear() { list.Clear(); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	/// <summary>A list of data items, each shown through ItemTemplate; the items are made again
	/// on post back from the count kept in view state, so their controls keep their values.</summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class ObjectList : MobileControl, INamingContainer
	{
		readonly ObjectListItemCollection items = new ObjectListItemCollection();

		[Browsable(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateContainer(typeof(ObjectListItem))]
		public ITemplate ItemTemplate { get; set; }

		public object DataSource { get; set; }

		public ObjectListItemCollection Items
		{
			get { EnsureChildControls(); return items; }
		}

		void AddItem(object dataItem, bool dataBind)
		{
			ObjectListItem item = new ObjectListItem();
			item.DataItem = dataItem;
			if (ItemTemplate != null) ItemTemplate.InstantiateIn(item);
			items.Add(item);
			Controls.Add(item);
			if (dataBind) item.DataBind();
		}

		protected override void CreateChildControls()
		{
			Controls.Clear();
			items.Clear();
			object count = ViewState["Count"];
			if (count != null)
				for (int i = 0; i < (int)count; i++) AddItem(null, false);
		}

		public override void DataBind()
		{
			base.OnDataBinding(EventArgs.Empty);
			Controls.Clear();
			items.Clear();
			IEnumerable source = DataSource is System.ComponentModel.IListSource ? (IEnumerable)((System.ComponentModel.IListSource)DataSource).GetList() : DataSource as IEnumerable;
			if (source != null)
				foreach (object o in source) AddItem(o, true);
			ViewState["Count"] = items.Count;
			ChildControlsCreated = true;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Writes only the controls made from ItemTemplate. The real ObjectList instead renders
			// its items' fields and links to their details through its device adapter.
			RenderChildren(writer);
		}
	}
}

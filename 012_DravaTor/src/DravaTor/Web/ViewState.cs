using System;
using System.IO;
using System.IO.Compression;
using System.Web;
using System.Web.UI;

namespace DravaTor.Web
{
	/// <summary>
	/// Page view state kept compressed in a hidden field of its own, for the pages that override
	/// LoadPageStateFromPersistenceMedium / SavePageStateToPersistenceMedium with it.
	/// </summary>
	public class ViewState
	{
		/// <summary>
		/// Name of the hidden field that carries the compressed state.
		/// </summary>
		public const string Field = "__VSTATE";

		/// <summary>
		/// Serializes and deflates the state into the hidden field and returns the field's value.
		/// The empty __VIEWSTATE field still goes out, as the pages that keep their state on the
		/// server register it, so the post back is recognised.
		/// </summary>
		public static string Compress(System.Web.UI.Page page, object viewState)
		{
			MemoryStream ms = new MemoryStream();
			DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress, true);
			new ObjectStateFormatter().Serialize(ds, viewState);
			ds.Close();
			string value = Convert.ToBase64String(ms.ToArray());
			ms.Close();

			page.ClientScript.RegisterHiddenField(Field, value);
			page.ClientScript.RegisterHiddenField("__VIEWSTATE", "");
			return value;
		}

		/// <summary>
		/// Reads the state back from the posted hidden field; null when the field was not posted.
		/// </summary>
		public static object Decompress(System.Web.UI.Page page)
		{
			string value = HttpContext.Current.Request.Form[Field];
			if (value == null || value.Length == 0)
				return null;

			DeflateStream ds = new DeflateStream(new MemoryStream(Convert.FromBase64String(value)), CompressionMode.Decompress);
			object viewState = new ObjectStateFormatter().Deserialize(ds);
			ds.Close();
			return viewState;
		}
	}
}

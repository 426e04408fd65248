/*
 * Reads mobile navigation values from short query-string keys and sends text messages through a
 * web gateway. LoadGateway fetches the gateway page and copies its hidden form values and image
 * address into controls. FillControl fills the sender and recipient lists with contacts whose
 * numbers start with +420. Send validates both numbers and opens a confirmation page that carries
 * the encrypted message details. SendSms posts a message with those gateway values.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Web.UI.WebControls;
using DravaTor;

namespace DravaTor
{
namespace C
{
internal class Mobile {
	public static int AppGroup {
		get {return Parser.ToInt32(Config.QueryString("ag"));}
	}

	public static int App {
		get {return Parser.ToInt32(Config.QueryString("ap"));}
	}

	public static int Category {
		get {return Parser.ToInt32(Config.QueryString("ca"));}
	}

	public static int ViewPage {
		get {
			return Parser.ToInt32(Config.QueryString("vp"));
		}
	}

	public static int Query {
		get {return Parser.ToInt32(Config.QueryString("q"));}
	}

	public static string Search {
		get {return Config.QueryString("se");}
	}

	/// <summary>
	/// Carries the three navigation values on to other mobile links; view page, query and search
	/// are not included.
	/// </summary>
	public static string Base {
		get {return "ag=" + AppGroup + "&ap=" + App + "&ca=" + Category;}
	}
}

internal class MobileNumber {
	public string Name = "";
	public string Country = "";
	public string Prefix = "";
	public string Number = "";

	public override string ToString() {
		return Country + Prefix + Number;
	}

	public static MobileNumber Eval(string name, string number) {
		// Accepts only 13 characters, a '+' followed by 12 digits, and returns null otherwise. For
		// example, "+420111222333" splits into Country "+420", Prefix "111" and Number "222333".
		if (number.Length != 13) return null;
		if (number[0] != '+') return null;
		for (int i = 1; i < number.Length; i++) {
			if (!char.IsNumber(number[i])) return null;
		}
		MobileNumber m = new MobileNumber();
		m.Name = name;
		m.Country = number.Substring(0, 4);
		m.Prefix = number.Substring(4, 3);
		m.Number = number.Substring(7);
		return m;
	}

	public const int MaxSize = 760;

	const string Url = "http://www.vodafonesms.cz/";

	public string SendSms(MobileNumber recipient, string message, string code, string ppp, string imgid) {
		NameValueCollection coll = new NameValueCollection();
		coll.Add("imgid", imgid);
		coll.Add("ppp", ppp);
		coll.Add("locale", "cz");

		// Both numbers are sent without country code (Prefix + Number); ppp, imgid and code are
		// posted back as given, and the gateway's reply is returned as text.
		coll.Add("number", recipient.Prefix + recipient.Number);
		coll.Add("mynumber", Prefix + Number);
		coll.Add("sender", Name);
		coll.Add("pictogram", code);
		coll.Add("message", message);

		Request req = new Request("http://www.vodafonesms.cz/send.php");
		return req.Read(Parser.ToString(coll), System.Text.Encoding.UTF8);		
	}

	public static void LoadGateway(Literal ppp, Literal imgid, Image im) {
		Request req = new Request(Url);
		string s = req.Read(System.Text.Encoding.Default);
		ppp.Text = Value(s, "ppp");
		imgid.Text = Value(s, "imgid");

		string t;
		// The image address is the text from "imgcode.php?id=" up to the next double quote,
		// appended to the gateway URL. The condition also assigns Visible, hiding the image when
		// the marker is absent.
		int i = s.IndexOf(t = "imgcode.php?id=");
		if (im.Visible = i != -1) {
			im.ImageUrl = Url + t + s.Substring(i + t.Length, s.IndexOf('"', i) - i - t.Length);
		}
	}

	static string Value(string s, string name) {
		// Finds "name" value=" and returns the text up to the next quote. The pattern is
		// name.Length + 10 characters long (a quote, the name, then 9 more), so for "ppp" the
		// value starts 13 characters after the match; returns null when absent.
		int i = s.IndexOf("\"" + name + "\" value=\"");
		if (i != -1) {
			return s.Substring(i + name.Length + 10, s.IndexOf('"', i + name.Length + 10) - i - name.Length - 10);
		}
		return null;
	}

	public static void FillControl(DropDownList ddl, ComboBox cb, TextBox tb, User user, DbConnection conn) {
		DravaTor.C.Moduls.Mail mail = new DravaTor.C.Moduls.Mail(user, conn);
		mail.LoadContacts(0, user, conn);

		// DropDownList
		int selectedindex = ddl.SelectedIndex;
		ddl.Items.Clear();
		for (int i=0; i < mail.Count; i++) {
			string address = mail.Mobile(i).Replace(" ", "");
			// Numbers lose their spaces, "00420..." becomes "+420..." (two zeros dropped, '+'
			// added), and only numbers starting with +420 are listed.
			if (address.StartsWith("00420")) {
				address = "+" + address.Substring(2);
			}
			if (address.StartsWith("+420")) ddl.Items.Add(new ListItem(mail.Name(i), address));
		}
		if (selectedindex != -1 && selectedindex < ddl.Items.Count) {
			ddl.SelectedIndex = selectedindex;
		}

		// ComboBox
		cb.Items.Clear();
		// The combo box is filled from the raw contact table, and only when a mobile column
		// exists.
		if (mail.ColumnInfo_Mobile != null) {
			foreach (DataRow row in mail.Contacts.Rows) {
				string address = row[mail.ColumnInfo_Mobile.DbName].ToString().Replace(" ", "");
				if (address.StartsWith("00420")) {
					address = "+" + address.Substring(2);
				}
				if (address.StartsWith("+420")) cb.Items.Add(new ListItem(row[mail.ColumnInfo_Name.DbName].ToString(), address));
			}
		}

		// In the browser, key presses are refused once the text reaches MaxSize characters.
		tb.Attributes["onkeypress"] = "if (this.value.length >= " + MaxSize + ") return false;";

		mail.Dispose();
		mail = null;
	}

	public static void Send(DropDownList ddl, ComboBox cb, TextBox tb, Label message, User user) {
		MobileNumber from = new MobileNumber();
		// Without a selected sender, the empty MobileNumber is used and its name and number go out
		// as empty strings; a selected but malformed sender stops with the invalid message.
		if (ddl.SelectedIndex != -1) {
			from = Eval(ddl.SelectedItem.Text, ddl.SelectedValue);
			if (from == null) {
				message.Text = "<br>" + user.Dictionary[Dictionaries.Invalid] + "!";
				return;
			}
		}
		MobileNumber recipient = Eval("", cb.Value);
		if (recipient == null) {
			message.Text = "<br>" + user.Dictionary[Dictionaries.Invalid] + "!";
			return;
		}

		// Send SMS
		message.Text = DravaTor.C.Client.JavaScript(DravaTor.C.Client.Open("ConfirmSMS.aspx?" + DravaTor.Security.Encrypt(from.Name + (char)8 + from.ToString() + (char)8 + recipient.ToString() + (char)8 + tb.Text, DravaTor.C.Security.key_Download, DravaTor.C.Security.IV)));
		tb.Text = "";
	}
}
}
}

using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DravaTor.C
{
	/// <summary>
	/// Validators of the form fields and the server-side check that goes with the page's
	/// ValidationSummary (vs) and its script literal (vsjs).
	/// </summary>
	public class Validation
	{
		/// <summary>
		/// The summary's header in a message box, and client script only where the browser runs it.
		/// </summary>
		public static void Setup(ValidationSummary vs, User user)
		{
			vs.HeaderText = user.Dictionary[62];
			vs.ShowMessageBox = true;
			vs.EnableClientScript = DomLib.ClientValidation;
		}

		/// <summary>
		/// Validates the page on the server. When a validator fails, vsjs gets the script that
		/// shows the summary header and the failed messages on load, and false is returned.
		/// </summary>
		public static bool Validate(System.Web.UI.Page page, ValidationSummary vs, Literal vsjs)
		{
			page.Validate();
			if (page.IsValid)
				return true;

			StringBuilder sb = new StringBuilder(vs.HeaderText);
			foreach (IValidator validator in page.Validators)
			{
				if (validator.IsValid) continue;
				if (sb.Length != 0) sb.Append("\r\n");
				sb.Append(validator.ErrorMessage);
			}
			vsjs.Text = Client.JavaScript_OnLoad(Client.Alert(sb.ToString()));
			return false;
		}

		private static T Create<T>(Control c, string message) where T : BaseValidator, new()
		{
			T validator = new T();
			validator.ControlToValidate = c.ID;
			validator.ErrorMessage = message;
			validator.Display = ValidatorDisplay.None;
			validator.EnableClientScript = DomLib.ClientValidation;
			return validator;
		}

		/// <summary>
		/// The field must not be empty (nothing selected for a list).
		/// </summary>
		public static RequiredFieldValidator RequiredField(Control c, string message)
		{
			return Create<RequiredFieldValidator>(c, message);
		}

		private static CompareValidator DataType(TextBox tb, ValidationDataType type, string message)
		{
			CompareValidator cv = Create<CompareValidator>(tb, message);
			cv.Operator = ValidationCompareOperator.DataTypeCheck;
			cv.Type = type;
			return cv;
		}

		/// <summary>
		/// A whole number, or empty.
		/// </summary>
		public static CompareValidator Integer(TextBox tb, string message)
		{
			return DataType(tb, ValidationDataType.Integer, message);
		}

		/// <summary>
		/// A whole number not less than minimum, or empty.
		/// </summary>
		public static RangeValidator Integer(TextBox tb, int minimum, string message)
		{
			RangeValidator rv = Create<RangeValidator>(tb, message);
			rv.Type = ValidationDataType.Integer;
			rv.MinimumValue = minimum.ToString();
			rv.MaximumValue = int.MaxValue.ToString();
			return rv;
		}

		/// <summary>
		/// A number in the current culture, or empty. Mono's validation script reads it with a point
		/// only: the page gets a ToDouble that takes the culture's decimal separator instead.
		/// </summary>
		public static CompareValidator Double(TextBox tb, string message)
		{
			string point = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			if (point != ".") tb.Page.ClientScript.RegisterStartupScript(typeof(Validation), "ToDouble", "if (window.ToDouble) { var toDouble = ToDouble; ToDouble = function (s, v) { return toDouble(s.replace('.', 'x').replace('" + point + "', '.'), v); }; }", true);
			return DataType(tb, ValidationDataType.Double, message);
		}

		/// <summary>
		/// A date in the current culture (the pages set Parser.DateCulture), or empty.
		/// </summary>
		public static CompareValidator Date(TextBox tb, string message)
		{
			return DataType(tb, ValidationDataType.Date, message);
		}

		private static RegularExpressionValidator Expression(TextBox tb, string expression, string message)
		{
			RegularExpressionValidator rev = Create<RegularExpressionValidator>(tb, message);
			rev.ValidationExpression = expression;
			return rev;
		}

		/// <summary>
		/// A time H:mm or H:mm:ss, or empty.
		/// </summary>
		public static RegularExpressionValidator Time(TextBox tb, string message)
		{
			return Expression(tb, @"\s*([01]?\d|2[0-3]):[0-5]\d(:[0-5]\d)?\s*", message);
		}

		/// <summary>
		/// An e-mail address, or empty.
		/// </summary>
		public static RegularExpressionValidator Email(TextBox tb, string message)
		{
			return Expression(tb, @"\s*[\w.'+-]+@[\w-]+(\.[\w-]+)+\s*", message);
		}
	}
}

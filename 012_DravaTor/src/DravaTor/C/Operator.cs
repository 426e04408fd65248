/*
 * Defines the numeric operator codes used in condition rows and turns a code into a drop-down
 * ListItem. li_Equals maps codes 1 to 12 to comparison labels in four languages, with the code as
 * the item value. li_Operator maps codes 1 to 4 to arithmetic symbols. Any other code gives an
 * empty item with value "0", so 0 serves as "no operator".
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Management;
using ICSharpCode.SharpZipLib.Zip;
using System.Data.OleDb;

namespace DravaTor.C
{
    public class Operator
    {
        /// <summary>
        /// Codes 1 to 8 compare against a typed value, and the Multiselect grid shows the value box
        /// only for this range.
        /// </summary>
        public const int Equals = 1;
        public const int DoesNotEqual = 2;
        public const int Contains = 3;
        public const int DoesNotContain = 4;
        public const int MoreThan = 5;
        public const int MoreOrEqual = 6;
        public const int LessThan = 7;
        public const int LessOrEqual = 8;
        /// <summary>
        /// Codes 9 to 12 need no typed value, so the grid hides the value box for them.
        /// </summary>
        public const int IsDefined = 9;
        public const int IsNotDefined = 10;
        public const int IsInQuery = 11;
        public const int IsNotInQuery = 12;

        /// <summary>
        /// The arithmetic codes 1 to 4 share numbers with Equals through DoesNotContain, but the
        /// two sets are read by different methods. A stored 3 therefore becomes "*" here and
        /// "contains" in li_Equals.
        /// </summary>
        public static ListItem li_Operator (int ope)
        {
            switch (ope)
            {
            case 1:
                return new ListItem ("+", "1");
            case 2:
                return new ListItem ("-", "2");
            case 3:
                return new ListItem ("*", "3");
            case 4:
                return new ListItem ("/", "4");
            default:
                return new ListItem ("", "0");
            }
        }

        /// <summary>
        /// Each label comes from Dictionary.Get with four language variants, and the value is the
        /// code as a string. For example, MoreThan gives the value "5", which SaveGrid turns back
        /// into 5 with Parser.ToInt32.
        /// </summary>
        public static ListItem li_Equals (int ope)
        {
            switch (ope)
            {
            case Equals:
                return new ListItem (Dictionary.Get ("rovná se", "equals", "gleich", "égal"), Equals.ToString ());
            case DoesNotEqual:
                return new ListItem (Dictionary.Get ("nerovná se", "does not equal", "ungleich", "non égal"), DoesNotEqual.ToString ());

            case Contains:
                return new ListItem (Dictionary.Get ("obsahuje", "contains", "enthält", "contient"), Contains.ToString ());
            case DoesNotContain:
                return new ListItem (Dictionary.Get ("neobsahuje", "does not contain", "enthält nicht", "ne contient pas"), DoesNotContain.ToString ());

            case MoreThan:
                return new ListItem (Dictionary.Get ("větší", "more than", "größer als", "supérieur"), MoreThan.ToString ());
            case MoreOrEqual:
                return new ListItem (Dictionary.Get ("větší nebo rovno", "more or equal", "größer gleich", "supérieur ou égal"), MoreOrEqual.ToString ());

            case LessThan:
                return new ListItem (Dictionary.Get ("menší", "less than", "kleiner als", "inférieur"), LessThan.ToString ());
            case LessOrEqual:
                return new ListItem (Dictionary.Get ("menší nebo rovno", "less or equal", "kleiner gleich", "inférieur ou égal"), LessOrEqual.ToString ());

            case IsDefined:
                return new ListItem (Dictionary.Get ("je definováno", "is defined", "ist definiert", "est défini"), IsDefined.ToString ());
            case IsNotDefined:
                return new ListItem (Dictionary.Get ("není definováno", "is not defined", "ist undefiniert", "n'est pas défini"), IsNotDefined.ToString ());

            case IsInQuery:
                return new ListItem (Dictionary.Get ("je v dotazu", "is in query", "ist in Abfrage", "est dans la demande"), IsInQuery.ToString ());
            case IsNotInQuery:
                return new ListItem (Dictionary.Get ("není v dotazu", "is not in query", "ist nicht in Abfrage", "n'est pas dans la demande"), IsNotInQuery.ToString ());

            default:
                return new ListItem ("", "0");
            }
        }
    }
}

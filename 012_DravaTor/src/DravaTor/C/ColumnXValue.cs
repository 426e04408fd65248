/*
 * Holds a column number and its string value, defaulting to 0 and empty.
 */
namespace DravaTor.C
{
    public class ColumnXValue
    {
        public int Column = 0;
        public string Value = "";
    }
}

using DravaTor.C;

namespace DravaTor.ScriptDesigner
{
	/// <summary>
	/// The condition operators after which the condition rows (T2, T25, T27) hide their third cell:
	/// the last two entries of Script2.FillOperator1's list (index 10 and 11, the client rule's
	/// "selectedIndex &lt; 10"), i.e. C.Operator's 9 and 10, which take no right-hand value.
	/// </summary>
	internal enum Ope
	{
		IsDefined = Operator.IsDefined,
		IsNotDefined = Operator.IsNotDefined
	}
}

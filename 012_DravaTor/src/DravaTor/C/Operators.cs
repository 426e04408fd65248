namespace DravaTor.C
{
    /// <summary>
    /// The comparison operators of script conditions, grouped by the column types they apply
    /// to (C.Script). The numbers are those of C.Operator and Script2.li_EqualTo; 13 and 14 are
    /// "begins" and "does not begin".
    /// </summary>
    public enum OperatorsCommon
    {
        EqualTo = Operator.Equals,
        NotEqualTo = Operator.DoesNotEqual
    }

    public enum OperatorsForStrings
    {
        EqualTo = Operator.Equals,
        NotEqualTo = Operator.DoesNotEqual,
        Contains = Operator.Contains,
        DoesNotContain = Operator.DoesNotContain,
        Begins = 13,
        DoesNotBegin = 14
    }

    public enum OperatorsOnlyForIntegers
    {
        EqualTo = Operator.Equals,
        NotEqualTo = Operator.DoesNotEqual,
        Bigger = Operator.MoreThan,
        BiggerOrEqual = Operator.MoreOrEqual,
        Smaller = Operator.LessThan,
        SmallerOrEqual = Operator.LessOrEqual
    }

    public enum OperatorsOnlyForDates
    {
        EqualTo = Operator.Equals,
        NotEqualTo = Operator.DoesNotEqual,
        Bigger = Operator.MoreThan,
        BiggerOrEqual = Operator.MoreOrEqual,
        Smaller = Operator.LessThan,
        SmallerOrEqual = Operator.LessOrEqual,
        NotBlank = Operator.IsDefined,
        Blank = Operator.IsNotDefined
    }
}

/*
 * Token kinds as an enum; Null is first, so it is the default value.
 */
namespace DravaTor.C
{
    public enum Token
    {
        Null, Error, Add, Sub, Mul, Div, Mod, LP, RP, Double, String
    }
}

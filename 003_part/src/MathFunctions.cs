using System;

namespace SQLMath
{
    public class MathFunctions
    {
        // function included to catch calls to functions removed for expired license
        internal static void ValidateKey()
        {
        }
    }
}

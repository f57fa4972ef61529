/*
 * Exposes special mathematical functions and confidence-interval helpers as SQL Server CLR scalar
 * functions. Every function except SQLStatisticsExpires calls ValidateKey, returns SQL NULL if any
 * argument is NULL, and otherwise unwraps the values. It then computes the result, mostly by
 * delegating to CSBoost.XMath or CSBoost.Distributions, and wraps it in a new SqlDouble. No method
 * reads or writes a shared field, so calls are independent and their order does not matter.
 * SqlDouble rejects infinite and NaN values, so a non-finite result becomes an OverflowException
 * in the query, not a NULL.
 */
using System;
using System.Data.Sql;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Collections.Generic;

public class Scalars
{
    private static readonly List<bool> license = new List<bool>();

    // function included to catch calls to functions removed for expired license
    internal static void ValidateKey()
    {
        // do nothing here
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDateTime SQLStatisticsExpires()
    {
       // Takes no arguments and skips ValidateKey, returning the largest value SqlDateTime can
       // hold so that no storable date is later than the reported expiry.
       return SqlDateTime.MaxValue;
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble Fisher(SqlDouble x)
    {
        // Computes the Fisher transformation,
        // z=.5*(Log((1+x)/(1-x))), of x.
        // Used for the Fisher Confidence Interval
        // on a correlation coefficient.
        ValidateKey();
        // A NULL input gives NULL output, the same null propagation every function below uses
        // before touching .Value.
        if (x.IsNull) return SqlDouble.Null;
        // atanh(x) equals 0.5*ln((1+x)/(1-x)), so the library call yields the Fisher z directly;
        // for x = 0.5, z = 0.5*ln(3) ≈ 0.5493.
        return new SqlDouble(CSBoost.XMath.atanh(x.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble FisherInv(SqlDouble z)
    {
        // Computes x where
        //    z=.5*(Log((1+x)/(1-x)))
        // Used for the Inv_Fisher Confidence Interval
        // on a correlation coefficient.
        ValidateKey();
        if (z.IsNull) return SqlDouble.Null;

        // Computes e^(2z) once so that both the numerator and the denominator can reuse it.
        double e = Math.Exp(2.0 * z.Value);
        // (e^(2z)-1)/(e^(2z)+1) is tanh(z), the inverse of Fisher's atanh; for z = 0.5, e ≈
        // 2.71828 and x ≈ 1.71828/3.71828 ≈ 0.4621.
        double x = (e - 1.0) / (e + 1.0);
        return new SqlDouble(x);
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble LogGamma(SqlDouble x)
    {
        // Returns Log_Base_e of gamma(x).
        ValidateKey();
        if (x.IsNull) return SqlDouble.Null;
        // No domain check happens here, so whatever the library does with x at or below zero is
        // what the caller sees.
        return new SqlDouble(CSBoost.XMath.lgamma(x.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble Gamma(SqlDouble z)
    {
        ValidateKey();
        if (z.IsNull) return SqlDouble.Null;
        // Gamma, LogGamma and DiGamma differ only in the library routine they forward to; the
        // argument is passed through unchanged.
        return new SqlDouble(CSBoost.XMath.gamma(z.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble DiGamma(SqlDouble z)
    {
        ValidateKey();
        if (z.IsNull) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.digamma(z.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble GammaRatio(SqlDouble a, SqlDouble b)
    {
        ValidateKey();
        // Both arguments must be non-NULL; if either is NULL, the library is never called.
        if (a.IsNull || b.IsNull) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.gamma_ratio(a.Value, b.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IGammaP(SqlDouble a, SqlDouble z)
    {
        ValidateKey();
        if (a.IsNull || z.IsNull) return SqlDouble.Null;
        // The incomplete-gamma wrappers below all pass their two values to the library in
        // declaration order and add no range checks of their own.
        return new SqlDouble(CSBoost.XMath.gamma_p(a.Value, z.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IGammaQ(SqlDouble a, SqlDouble x)
    {
        ValidateKey();
        if (a.IsNull || x.IsNull) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.gamma_q(a.Value, x.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IGammaLower(SqlDouble a, SqlDouble z)
    {
        // Returns lower incomplete gamma function g(a,z).
        ValidateKey();
        if (a.IsNull || z.IsNull) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.gamma_lower(a.Value, z.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IGammaUpper(SqlDouble a, SqlDouble x)
    {
        // Returns Upper incomplete gamma function G(a,x).
        ValidateKey();
        if (a.IsNull || x.IsNull) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.gamma_upper(a.Value, x.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IGammaPInv(SqlDouble a, SqlDouble p)
    {
        ValidateKey();
        if (a.IsNull || p.IsNull) return SqlDouble.Null;
        // The inverse forms take a probability as their second argument and pass it straight
        // through, so any range rule for p comes from the library.
        return new SqlDouble(CSBoost.XMath.gamma_p_inv(a.Value, p.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IGammaQInv(SqlDouble a, SqlDouble q)
    {
        ValidateKey();
        if (a.IsNull || q.IsNull) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.gamma_q_inv(a.Value, q.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IGammaPInvA(SqlDouble x, SqlDouble p)
    {
        ValidateKey();
        if (x.IsNull || p.IsNull) return SqlDouble.Null;
        // Here x is the first library argument, unlike the forward functions, where a comes first.
        return new SqlDouble(CSBoost.XMath.gamma_p_inva(x.Value, p.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IGammaQInvA(SqlDouble x, SqlDouble q)
    {
        ValidateKey();
        if (x.IsNull || q.IsNull) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.gamma_q_inva(x.Value, q.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IGammaPDeriv(SqlDouble a, SqlDouble x)
    {
        // Returns the derivative of Incomplete Gamma Function with respect to x.
        ValidateKey();
        if (a.IsNull || x.IsNull) return SqlDouble.Null;
        // Forwarded as (a, x), matching the parameter order of IGammaP.
        return new SqlDouble(CSBoost.XMath.gamma_p_derivative(a.Value, x.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble Beta(SqlDouble a, SqlDouble b)
    {
        ValidateKey();
        if ((a.IsNull) || (b.IsNull)) return SqlDouble.Null;
        // The complete beta function takes two arguments; the three-argument overload used by
        // IBetaF selects the incomplete form.
        return new SqlDouble(CSBoost.XMath.beta(a.Value, b.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IBetaN(SqlDouble a, SqlDouble b, SqlDouble x)
    {
        ValidateKey();
        if ((a.IsNull) || (b.IsNull) || (x.IsNull)) return SqlDouble.Null;
        // All three values are forwarded as (a, b, x); a NULL in any of them short-circuits to
        // NULL.
        return new SqlDouble(CSBoost.XMath.ibeta(a.Value, b.Value, x.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IBetaCN(SqlDouble a, SqlDouble b, SqlDouble x)
    {
        ValidateKey();
        if ((a.IsNull) || (b.IsNull) || (x.IsNull)) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.ibetac(a.Value, b.Value, x.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IBetaF(SqlDouble a, SqlDouble b, SqlDouble x)
    {
        // Returns the full, unnormalised Incomplete Beta Function
        ValidateKey();
        if ((a.IsNull) || (b.IsNull) || (x.IsNull)) return SqlDouble.Null;
        // Calls the same beta name as Beta but with x added, which selects the unnormalised
        // incomplete overload described above.
        return new SqlDouble(CSBoost.XMath.beta(a.Value, b.Value, x.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IBetaCF(SqlDouble a, SqlDouble b, SqlDouble x)
    {
        ValidateKey();
        if ((a.IsNull) || (b.IsNull) || (x.IsNull)) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.betac(a.Value, b.Value, x.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IBetaInv(SqlDouble a, SqlDouble b, SqlDouble p)
    {
        ValidateKey();
        if ((a.IsNull) || (b.IsNull) || p.IsNull) return SqlDouble.Null;
        // The third argument is a probability, and the call solves for x, given a and b.
        return new SqlDouble(CSBoost.XMath.ibeta_inv(a.Value, b.Value, p.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IBetaCInv(SqlDouble a, SqlDouble b, SqlDouble q)
    {
        ValidateKey();
        if ((a.IsNull) || (b.IsNull) || (q.IsNull)) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.ibetac_inv(a.Value, b.Value, q.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IBetaInvA(SqlDouble x, SqlDouble b, SqlDouble p)
    {
        ValidateKey();
        if ((x.IsNull) || (b.IsNull) || p.IsNull) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.ibeta_inva(b.Value, x.Value, p.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IBetaCInvA(SqlDouble x, SqlDouble b, SqlDouble q)
    {
        ValidateKey();
        if ((x.IsNull) || (b.IsNull) || q.IsNull) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.ibetac_inva(b.Value, x.Value, q.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IBetaInvB(SqlDouble a, SqlDouble x, SqlDouble p)
    {
        ValidateKey();
        if ((a.IsNull) || (x.IsNull) || p.IsNull) return SqlDouble.Null;
        // Forwarded in declaration order (a, x, p).
        return new SqlDouble(CSBoost.XMath.ibeta_invb(a.Value, x.Value, p.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IBetaCInvB(SqlDouble a, SqlDouble x, SqlDouble q)
    {
        ValidateKey();
        if ((a.IsNull) || (x.IsNull) || q.IsNull) return SqlDouble.Null;
        return new SqlDouble(CSBoost.XMath.ibetac_invb(a.Value, x.Value, q.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble IBetaDeriv(SqlDouble a, SqlDouble b, SqlDouble x)
    {
        ValidateKey();
        if ((a.IsNull) || (b.IsNull) || (x.IsNull)) return SqlDouble.Null;
        // Uses the same (a, b, x) order as IBetaN, so the result pairs with that function for the
        // same inputs.
        return new SqlDouble(CSBoost.XMath.ibeta_derivative(a.Value, b.Value, x.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble Zeta(SqlDouble s, SqlDouble sc)
    {
        ValidateKey();
        if ((s.IsNull) || (sc.IsNull)) return SqlDouble.Null;
        // Both s and sc go to the library unchanged.
        return new SqlDouble(CSBoost.XMath.zeta(s.Value, sc.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble Permut(SqlInt32 n, SqlInt32 k) {
        ValidateKey();
        // SqlInt32.Null converts implicitly to a null SqlDouble, so the declared return type still
        // yields SQL NULL.
        if ((n.IsNull) || (k.IsNull)) return SqlInt32.Null;
        // Negative inputs raise an error instead of NULL; the check must come after the null test,
        // because comparing a null SqlInt32 gives an unknown SqlBoolean.
        if ( (n < 0) || (k < 0) ) throw new ArgumentException("Permut: Both arguments must be >= 0");
        // The uint cast on k is reached only after k >= 0 has been checked, so its value is kept;
        // n stays a signed int. The result is the falling factorial, e.g. n = 5, k = 2 gives 5×4 =
        // 20.
        double x = CSBoost.XMath.falling_factorial(n.Value,(uint)k.Value);
        return new SqlDouble(x);
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble Combin(SqlInt32 n, SqlInt32 k)
    {
        ValidateKey();
        // Same null conversion as in Permut: the SqlInt32 NULL becomes a null SqlDouble.
        if ((n.IsNull) || (k.IsNull)) return SqlInt32.Null;
        if ((n < 0) || (k < 0)) throw new ArgumentException("Combin: Both arguments must be >= 0");
        // Both casts follow the non-negative check, so neither wraps; for example, n = 5, k = 2
        // gives 10.
        double x = CSBoost.XMath.binomial_coefficient((uint)n.Value, (uint)k.Value);
        return new SqlDouble(x);
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble ConfidenceNorm(SqlDouble a, SqlDouble sd, SqlInt32 n)
    {
        ValidateKey();
        // The null check comes before the alpha range check, so a NULL alpha yields NULL rather
        // than an error.
        if ((a.IsNull) || (sd.IsNull) || (n.IsNull)) return SqlDouble.Null;
        // Alpha must lie strictly between 0 and 1, because its half is used as a quantile
        // probability; 0 or 1 would ask for an infinite quantile.
        if ((a.Value <= 0) || (a.Value >= 1)) throw new Exception(string.Format("Confidence.Norm: alpha must be > 0 and < 1 (got {0}).", a.Value));
        CSBoost.Distributions.normal_distribution Temp = new CSBoost.Distributions.normal_distribution(0, sd.Value);
        // The lower-tail quantile at alpha/2 is negative for any alpha below 1, which is why the
        // next line negates it.
        double x = Temp.quantile(a.Value / 2);
        // The result is the half-width of the interval; for alpha = 0.05, sd = 1 and n = 25, the
        // quantile is ≈ -1.96, giving 1.96/5 = 0.392.
        return new SqlDouble(-x / (double)Math.Sqrt(n.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble ConfidenceT(SqlDouble a, SqlDouble sd, SqlInt32 n)
    {
        ValidateKey();
        if ((a.IsNull) || (sd.IsNull) || (n.IsNull)) return SqlDouble.Null;
        if ((a.Value <= 0) || (a.Value >= 1)) throw new Exception(string.Format("Confidence.T: alpha must be > 0 and < 1 (got {0}).", a.Value));
        // Uses n-1 degrees of freedom with unit scale, so sd is applied afterwards rather than
        // inside the distribution as in ConfidenceNorm.
        CSBoost.Distributions.Students_T_Distribution Temp = new CSBoost.Distributions.Students_T_Distribution(n.Value - 1);
        double x = Temp.quantile(a.Value / 2);
        // For alpha = 0.05, sd = 2 and n = 10, the t quantile with 9 degrees of freedom is ≈
        // -2.262, giving 2.262×2/3.162 ≈ 1.431.
        return new SqlDouble(-x * sd.Value / (double)Math.Sqrt(n.Value));
    }

    [Microsoft.SqlServer.Server.SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble Standardize(SqlDouble X, SqlDouble mean, SqlDouble sd){
        ValidateKey();
        if ( (X.IsNull) || (mean.IsNull) || (sd.IsNull) ) return SqlDouble.Null;
        // The z-score (X-mean)/sd; for X = 12, mean = 10 and sd = 4, the result is 0.5. If sd is
        // 0, the quotient is infinite or NaN, and the SqlDouble constructor raises an
        // OverflowException.
        return new SqlDouble((X.Value - mean.Value)/sd.Value);
    }

}

/*
 * Wraps a CSBoost.Complex number as a SQL Server CLR user-defined type, so queries can store,
 * parse and compute with complex values. A separate boolean flag carries SQL NULL, because the
 * wrapped number has no null state of its own; Null and IsNull set and read that flag, and both
 * explicit constructors clear it. Text enters through Parse. The mutators Assign and
 * AssignFromPolar change a value in place after calling UserDefinedFunctions.ValidateKey, and the
 * property setters also write in place. Most operations exist twice: as an instance method on the
 * receiver, and as a method prefixed with an underscore that takes the operand as its first
 * argument. NULL checks appear in Parse and in some arithmetic methods; the other methods do not
 * look at the flag.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

/// <summary>
/// SQL Server serializes this struct in native format straight from its fields, so m_Null and cplx
/// together are the stored form of every value.
/// </summary>
[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Format.Native)]
public struct SqlComplex : INullable
{
    /// <summary>
    /// SQL NULL marker. It is false in a default-constructed struct, so new SqlComplex() is a
    /// non-null value holding the default of cplx; only the Null property sets it to true.
    /// </summary>
    private bool m_Null;
    /// <summary>
    /// The wrapped number. When m_Null is true this field still holds a number, and IsNull is the
    /// only signal that the value is NULL.
    /// </summary>
    private CSBoost.Complex cplx;

    /// <summary>
    /// Formats only the wrapped number through CSBoost.Complex.ToString; the null flag is not
    /// consulted here.
    /// </summary>
    public override string ToString()
    {
        return cplx.ToString();
    }

    /// <summary>
    /// Builds a non-null value from rectangular parts, e.g. (3, 4) for 3 + 4i.
    /// </summary>
    public SqlComplex(double r, double i)
    {
        m_Null = false;
        cplx = new CSBoost.Complex(r, i);
    }

    public SqlComplex(CSBoost.Complex c)
    {
        m_Null = false;
        // Copies the real and imaginary parts into a fresh CSBoost.Complex instead of storing c
        // itself, so the result depends only on those two components; all the operation methods
        // below build their results through this constructor.
        cplx = new CSBoost.Complex(c.Real, c.Imaginary);
    }

    /// <summary>
    /// IsMutator lets SQL call this on a column or variable to change it in place, for example in
    /// an UPDATE SET clause; SystemDataAccess Read declares that the method may read system data.
    /// </summary>
    [SqlMethod(IsMutator = true, SystemDataAccess = SystemDataAccessKind.Read)]
    public void Assign(double r, double i)
    {
        // The check runs before any field changes, so if it throws, the value is left as it was.
        UserDefinedFunctions.ValidateKey();
        // Clearing the flag turns a NULL value into a real number, so Assign also works on a value
        // that started as Null.
        m_Null = false;
        cplx.Real = r;
        cplx.Imaginary = i;
    }

    /// <summary>
    /// Sets the value from polar form, magnitude r and angle phi, with the same key check and null
    /// clearing as Assign.
    /// </summary>
    [SqlMethod(IsMutator = true, SystemDataAccess = SystemDataAccessKind.Read)]
    public void AssignFromPolar(double r, double phi)
    {
        UserDefinedFunctions.ValidateKey();
        m_Null = false;
        // Magnitude is set before Phase, and each setter works on the number left by the one
        // before it, so swapping these two lines changes which component each setter sees.
        cplx.Magnitude = r;
        cplx.Phase = phi;
    }

    /// <summary>
    /// Reports only the flag; the wrapped number is not inspected.
    /// </summary>
    public bool IsNull
    {
        get { return m_Null; }
    }

    /// <summary>
    /// Builds a fresh NULL instance on every read.
    /// </summary>
    public static SqlComplex Null
    {
        get
        {
            var h = new SqlComplex();
            // The flag is raised after construction, since both explicit constructors clear it.
            h.m_Null = true;
            return h;
        }
    }

    /// <summary>
    /// Converts SQL text in one of four accepted shapes into a value; SQL NULL text yields Null
    /// without an error.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex Parse(SqlString s)
    {
        // The key check runs before the input is read, even when the input is NULL.
        UserDefinedFunctions.ValidateKey();
        if (s.IsNull)
            return Null;
        // The text is split into two tokens, real then imaginary. A '+' takes priority over ','; a
        // lone value ending in 'i' becomes the imaginary part with real 0; anything else becomes
        // the real part with imaginary 0. Examples: "3 + 4i" gives ["3 ", " 4i"], "1, 2" gives
        // ["1", " 2"], "5i" gives ["0", "5i"], and "7" gives ["7", "0"].
        string[] tokens;
        string st = s.Value;
        if (st.Contains("+"))
            tokens = st.Split('+');
        else if (st.Contains(","))
            tokens = st.Split(',');
        else if (st.EndsWith("i"))
            tokens = new string[] { "0", st };
        else
            tokens = new string[] { st, "0" };

        // Text with more than one separator splits into more than two tokens and stops here, e.g.
        // "1 + 2 + 3i" gives three tokens.
        if (tokens.Length != 2)
            throw new ArgumentException(string.Format("SqlComplex: could not parse input string '{0:G}' as one of {{'a + bi', 'a, b', 'a', 'bi'}} where a and b are floats", s.Value));

        // Every lowercase 'i' is removed from the second token before trimming, so " 4i" becomes
        // "4" and a "0" filler is unchanged. The first token is only trimmed, so an 'i' left in it
        // reaches TryParse and fails.
        tokens[1] = tokens[1].Replace("i", "").Trim();
        tokens[0] = tokens[0].Trim();

        double rel, img;
        // TryParse uses the current culture's number format, and text that splits but does not
        // parse throws the same message. "3 - 4i" takes the 'bi' branch and leaves "3 - 4" to
        // parse, so a negative imaginary part has to be written as "3 + -4i". An exponent such as
        // "1e+5" is split at its '+', which leaves "1e" as the real token.
        if (!double.TryParse(tokens[0], out rel) ||
            !double.TryParse(tokens[1], out img))
            throw new ArgumentException(string.Format("SqlComplex: could not parse input string '{0:G}' as one of {{'a + bi', 'a, b', 'a', 'bi'}} where a and b are floats", s.Value));

        // e.g. "3 + -4i" arrives here with rel = 3 and img = -4.
        var reval = new SqlComplex(rel, img);
        return reval;
    }

    /// <summary>
    /// Exposes the wrapped number; the static methods below read their operands through it.
    /// </summary>
    public CSBoost.Complex Value { get { return cplx; } }

    /// <summary>
    /// Getters convert the double to SqlDouble. Setters read value.Value, which throws
    /// SqlNullValueException when given SQL NULL, and they leave m_Null unchanged.
    /// </summary>
    public SqlDouble Real { get { return cplx.Real; } set { cplx.Real = value.Value; } }
    public SqlDouble Imaginary { get { return cplx.Imaginary; } set { cplx.Imaginary = value.Value; } }
    /// <summary>
    /// Magnitude and Phase read and write the polar view of the same number through
    /// CSBoost.Complex, so setting one is done against the current value of the other.
    /// </summary>
    public SqlDouble Magnitude { get { return cplx.Magnitude; } set { cplx.Magnitude = value.Value; } }
    public SqlDouble Phase { get { return cplx.Phase; } set { cplx.Phase = value.Value; } }

    /// <summary>
    /// The result comes from CSBoost.Complex.Conjugate and is copied into a new non-null value; the
    /// receiver is not changed.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Conjugate()
    {
        return new SqlComplex(cplx.Conjugate());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Complement()
    {
        // Negates only the real part, e.g. 3 + 4i gives -3 + 4i; Negation below negates both
        // parts.
        return new SqlComplex(-cplx.Real, cplx.Imaginary);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Negation()
    {
        // e.g. 3 + 4i gives -3 - 4i.
        return new SqlComplex(-cplx.Real, -cplx.Imaginary);
    }

    /// <summary>
    /// Returns SqlBoolean, so this is an overload beside object.Equals rather than an override. It
    /// compares the wrapped numbers with the CSBoost.Complex == operator and does not look at
    /// either null flag; NotEqualTo does the same with !=.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlBoolean Equals(SqlComplex c)
    {
        return new SqlBoolean(c.cplx == cplx);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlBoolean NotEqualTo(SqlComplex c)
    {
        return new SqlBoolean(c.cplx != cplx);
    }

    /// <summary>
    /// A NULL argument gives Null; otherwise the result uses the + operator of CSBoost.Complex.
    /// Sub, Mul and Div follow the same pattern with their own operators.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Add(SqlComplex a)
    {
        if (a.IsNull)
            return Null;
        return new SqlComplex(cplx + a.cplx);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Sub(SqlComplex a)
    {
        if (a.IsNull)
            return Null;
        return new SqlComplex(cplx - a.cplx);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Mul(SqlComplex a)
    {
        if (a.IsNull)
            return Null;
        return new SqlComplex(cplx * a.cplx);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Div(SqlComplex a)
    {
        if (a.IsNull)
            return Null;
        return new SqlComplex(cplx / a.cplx);
    }

    /// <summary>
    /// Adds a real number through a CSBoost.Complex operator that takes a double. There is no null
    /// test, so a.Value throws SqlNullValueException for SQL NULL. SubR, MulR and DivR behave the
    /// same way.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex AddR(SqlDouble a)
    {
        return new SqlComplex(cplx + a.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex SubR(SqlDouble a)
    {
        return new SqlComplex(cplx - a.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex MulR(SqlDouble a)
    {
        return new SqlComplex(cplx * a.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex DivR(SqlDouble a)
    {
        return new SqlComplex(cplx / a.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex AddI(SqlDouble a)
    {
        // The argument becomes the purely imaginary number 0 + a·i before adding, e.g. 3 + 4i with
        // a = 2 gives 3 + 6i. SubI and DivI build the same operand.
        return new SqlComplex(cplx + new CSBoost.Complex(0, a.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex SubI(SqlDouble a)
    {
        return new SqlComplex(cplx - new CSBoost.Complex(0, a.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex MulI(SqlDouble a)
    {
        // e.g. (3 + 4i) with a = 2 multiplies by 0 + 2i: 3·2i = 6i and 4i·2i = -8, giving -8 + 6i.
        return new SqlComplex(cplx * new CSBoost.Complex(0, a.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex DivI(SqlDouble a)
    {
        return new SqlComplex(cplx / new CSBoost.Complex(0, a.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlDouble Abs()
    {
        // Returns the Magnitude property, so Abs and Magnitude give the same number; Arg relates
        // to Phase in the same way.
        return Magnitude;
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlDouble Arg()
    {
        return Phase;
    }

    /// <summary>
    /// Each one-operand function from here down to Tanh passes the number to a CSBoost.Complex
    /// static function and wraps the result in a new non-null value; none of them test the null
    /// flag.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Acos()
    {
        return new SqlComplex(CSBoost.Complex.Acos(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Acosh()
    {
        return new SqlComplex(CSBoost.Complex.Acosh(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Acot()
    {
        return new SqlComplex(CSBoost.Complex.Acot(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Acoth()
    {
        return new SqlComplex(CSBoost.Complex.Acoth(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Acsc()
    {
        return new SqlComplex(CSBoost.Complex.Acsc(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Acsch()
    {
        return new SqlComplex(CSBoost.Complex.Acsch(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Asec()
    {
        return new SqlComplex(CSBoost.Complex.Asec(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Asech()
    {
        return new SqlComplex(CSBoost.Complex.Asech(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Asin()
    {
        return new SqlComplex(CSBoost.Complex.Asin(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Asinh()
    {
        return new SqlComplex(CSBoost.Complex.Asinh(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Atan()
    {
        return new SqlComplex(CSBoost.Complex.Atan(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Atanh()
    {
        return new SqlComplex(CSBoost.Complex.Atanh(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Cos()
    {
        return new SqlComplex(CSBoost.Complex.Cos(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Cosh()
    {
        return new SqlComplex(CSBoost.Complex.Cosh(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Cot()
    {
        return new SqlComplex(CSBoost.Complex.Cot(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Coth()
    {
        return new SqlComplex(CSBoost.Complex.Coth(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Csc()
    {
        return new SqlComplex(CSBoost.Complex.Csc(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Csch()
    {
        return new SqlComplex(CSBoost.Complex.Csch(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Exp()
    {
        return new SqlComplex(CSBoost.Complex.Exp(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Ln()
    {
        // The natural logarithm maps to the one-argument CSBoost.Complex.Log, which keeps it apart
        // from the two-argument Log below.
        return new SqlComplex(CSBoost.Complex.Log(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Log(SqlComplex N)
    {
        // Passes N first and this value second to the two-argument CSBoost.Complex.Log. LogR, LogI
        // and the static _Log, _LogR and _LogI keep that same order.
        return new SqlComplex(CSBoost.Complex.Log(N.Value, cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex LogI(SqlDouble N)
    {
        // N becomes 0 + N·i before it is passed, in the same first position that Log uses.
        return new SqlComplex(CSBoost.Complex.Log(new CSBoost.Complex(0, N.Value), cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex LogR(SqlDouble N)
    {
        // Passes N as a plain double to a CSBoost.Complex.Log overload.
        return new SqlComplex(CSBoost.Complex.Log(N.Value, cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Log10()
    {
        return new SqlComplex(CSBoost.Complex.Log10(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Pow(SqlComplex b)
    {
        // This value is the first argument and b the second; PowR passes b as a double and PowI
        // passes it as 0 + b·i.
        return new SqlComplex(CSBoost.Complex.Pow(cplx, b.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex PowR(SqlDouble b)
    {
        return new SqlComplex(CSBoost.Complex.Pow(cplx, b.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex PowI(SqlDouble b)
    {
        return new SqlComplex(CSBoost.Complex.Pow(cplx, new CSBoost.Complex(0, b.Value)));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Sec()
    {
        return new SqlComplex(CSBoost.Complex.Sec(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Sech()
    {
        return new SqlComplex(CSBoost.Complex.Sech(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Sin()
    {
        return new SqlComplex(CSBoost.Complex.Sin(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Sinh()
    {
        return new SqlComplex(CSBoost.Complex.Sinh(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Sqrt()
    {
        return new SqlComplex(CSBoost.Complex.Sqrt(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Tan()
    {
        return new SqlComplex(CSBoost.Complex.Tan(cplx));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex Tanh()
    {
        return new SqlComplex(CSBoost.Complex.Tanh(cplx));
    }

    // static versions of each function


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlBoolean _Equals(SqlComplex a, SqlComplex b)
    {
        // Like Equals, this compares only the wrapped numbers; the null flags of a and b are not
        // compared.
        return new SqlBoolean(a.Value == b.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlBoolean _NotEqualTo(SqlComplex a, SqlComplex b)
    {
        return new SqlBoolean(a.Value != b.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Conjugate(SqlComplex c)
    {
        // The one-operand static forms either delegate to the instance method or call the same
        // CSBoost.Complex function on c.Value, so both forms give equal results.
        return c.Conjugate();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Complement(SqlComplex c)
    {
        return c.Complement();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Negation(SqlComplex c)
    {
        return c.Negation();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Add(SqlComplex a, SqlComplex b)
    {
        // If either operand is NULL the result is Null. _Sub, _Mul and _Div use the same two-sided
        // test, whereas the instance forms test only the argument.
        if (a.IsNull || b.IsNull)
            return Null;
        return new SqlComplex(a.Value + b.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _AddR(SqlComplex a, SqlDouble b)
    {
        if (a.IsNull)
            return Null;
        return new SqlComplex(a.Value + b.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _AddI(SqlComplex a, SqlDouble b)
    {
        if (a.IsNull)
            return Null;
        // b becomes 0 + b·i, as in AddI.
        return new SqlComplex(a.Value + new CSBoost.Complex(0, b.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Sub(SqlComplex a, SqlComplex b)
    {
        if (a.IsNull || b.IsNull)
            return Null;
        return new SqlComplex(a.Value - b.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _SubR(SqlComplex a, SqlDouble b)
    {
        if (a.IsNull)
            return Null;
        return new SqlComplex(a.Value - b.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _SubI(SqlComplex a, SqlDouble b)
    {
        if (a.IsNull)
            return Null;
        return new SqlComplex(a.Value - new CSBoost.Complex(0, b.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Mul(SqlComplex a, SqlComplex b)
    {
        if (a.IsNull || b.IsNull)
            return Null;
        return new SqlComplex(a.Value * b.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _MulR(SqlComplex a, SqlDouble b)
    {
        if (a.IsNull)
            return Null;
        return new SqlComplex(a.Value * b.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _MulI(SqlComplex a, SqlDouble b)
    {
        if (a.IsNull)
            return Null;
        return new SqlComplex(a.Value * new CSBoost.Complex(0, b.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Div(SqlComplex a, SqlComplex b)
    {
        if (a.IsNull || b.IsNull)
            return Null;
        // Division, including by zero, is left to the CSBoost.Complex / operator.
        return new SqlComplex(a.Value / b.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _DivR(SqlComplex a, SqlDouble b)
    {
        if (a.IsNull)
            return Null;
        return new SqlComplex(a.Value / b.Value);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _DivI(SqlComplex a, SqlDouble b)
    {
        if (a.IsNull)
            return Null;
        return new SqlComplex(a.Value / new CSBoost.Complex(0, b.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _Abs(SqlComplex c)
    {
        // Reads c.Magnitude without a null test, matching Abs.
        return c.Magnitude;
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _Arg(SqlComplex c)
    {
        return c.Phase;
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Acos(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Acos(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Acosh(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Acosh(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Acot(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Acot(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Acoth(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Acoth(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Acsc(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Acsc(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Acsch(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Acsch(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Asec(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Asec(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Asech(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Asech(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Asin(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Asin(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Asinh(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Asinh(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Atan(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Atan(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Atanh(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Atanh(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Cos(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Cos(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Cosh(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Cosh(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Cot(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Cot(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Coth(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Coth(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Csc(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Csc(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Csch(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Csch(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Exp(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Exp(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Ln(SqlComplex c)
    {
        // Uses the one-argument Log, as Ln does.
        return new SqlComplex(CSBoost.Complex.Log(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Log(SqlComplex c, SqlComplex N)
    {
        // Takes the value first and N second, then passes them to Log in the opposite order, so
        // the call matches the instance Log.
        return new SqlComplex(CSBoost.Complex.Log(N.Value, c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _LogR(SqlComplex c, SqlDouble N)
    {
        return new SqlComplex(CSBoost.Complex.Log(N.Value, c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _LogI(SqlComplex c, SqlDouble N)
    {
        return new SqlComplex(CSBoost.Complex.Log(new CSBoost.Complex(0, N.Value), c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Log10(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Log10(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex _Pow(SqlComplex a, SqlComplex b)
    {
        // Declared without static, unlike the other underscore methods, so SQL must call it on an
        // existing value; the result depends only on a and b. _PowR and _PowI are declared the
        // same way.
        return new SqlComplex(CSBoost.Complex.Pow(a.Value,b.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex _PowR(SqlComplex a, SqlDouble b)
    {
        return new SqlComplex(CSBoost.Complex.Pow(a.Value, b.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public SqlComplex _PowI(SqlComplex a, SqlDouble b)
    {
        return new SqlComplex(CSBoost.Complex.Pow(a.Value, new CSBoost.Complex(0, b.Value)));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Sec(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Sec(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Sech(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Sech(c.Value));
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Sin(SqlComplex c)
    {
        // The remaining static forms, _Sin through _Tanh, mirror their instance counterparts with
        // c in place of the receiver.
        return new SqlComplex(CSBoost.Complex.Sin(c.Value));
    }
      
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Sinh(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Sinh(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Sqrt(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Sqrt(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Tan(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Tan(c.Value));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlComplex _Tanh(SqlComplex c)
    {
        return new SqlComplex(CSBoost.Complex.Tanh(c.Value));
    }
}

// Stand-in for CSBoost (available nowhere): its complex number, with the members SqlComplex and
// UserDefinedFunctions call. The arithmetic and functions are handed on to System.Numerics.Complex
// and MathNet.Numerics.Trig. See README.md.
using System;
using System.Globalization;
using MathNet.Numerics;
using Numeric = System.Numerics.Complex;

namespace CSBoost
{
#pragma warning disable 660, 661
    /// <summary>A complex number held as two doubles; the default value is 0 + 0i.</summary>
    [Serializable]
    public struct Complex
    {
        double re, im;

        public Complex(double real, double imaginary)
        {
            re = real;
            im = imaginary;
        }

        Complex(Numeric z) : this(z.Real, z.Imaginary) { }

        Numeric N { get { return new Numeric(re, im); } }

        public double Real { get { return re; } set { re = value; } }
        public double Imaginary { get { return im; } set { im = value; } }

        /// <summary>Setting the magnitude keeps the phase.</summary>
        public double Magnitude
        {
            get { return N.Magnitude; }
            set { double phase = Phase; re = value * System.Math.Cos(phase); im = value * System.Math.Sin(phase); }
        }

        /// <summary>Setting the phase keeps the magnitude.</summary>
        public double Phase
        {
            get { return N.Phase; }
            set { double magnitude = Magnitude; re = magnitude * System.Math.Cos(value); im = magnitude * System.Math.Sin(value); }
        }

        public Complex Conjugate() { return new Complex(re, -im); }

        /// <summary>
        /// Written as 'a + bi' (a negative b as 'a + -bi'), which SqlComplex.Parse reads back: the
        /// only '+' is the separator, so an exponent is written without its sign ('1E20').
        /// </summary>
        public override string ToString()
        {
            return Part(re) + " + " + Part(im) + "i";
        }

        static string Part(double value) { return value.ToString(CultureInfo.CurrentCulture).Replace("E+", "E"); }

        public static bool operator ==(Complex a, Complex b) { return a.re == b.re && a.im == b.im; }
        public static bool operator !=(Complex a, Complex b) { return !(a == b); }
        public static Complex operator +(Complex a, Complex b) { return new Complex(a.N + b.N); }
        public static Complex operator -(Complex a, Complex b) { return new Complex(a.N - b.N); }
        public static Complex operator *(Complex a, Complex b) { return new Complex(a.N * b.N); }
        public static Complex operator /(Complex a, Complex b) { return new Complex(a.N / b.N); }
        public static Complex operator +(Complex a, double b) { return new Complex(a.N + b); }
        public static Complex operator -(Complex a, double b) { return new Complex(a.N - b); }
        public static Complex operator *(Complex a, double b) { return new Complex(a.N * b); }
        public static Complex operator /(Complex a, double b) { return new Complex(a.N / b); }

        public static Complex Acos(Complex z) { return new Complex(Numeric.Acos(z.N)); }
        public static Complex Acosh(Complex z) { return new Complex(Trig.Acosh(z.N)); }
        public static Complex Acot(Complex z) { return new Complex(Trig.Acot(z.N)); }
        public static Complex Acoth(Complex z) { return new Complex(Trig.Acoth(z.N)); }
        public static Complex Acsc(Complex z) { return new Complex(Trig.Acsc(z.N)); }
        public static Complex Acsch(Complex z) { return new Complex(Trig.Acsch(z.N)); }
        public static Complex Asec(Complex z) { return new Complex(Trig.Asec(z.N)); }
        public static Complex Asech(Complex z) { return new Complex(Trig.Asech(z.N)); }
        public static Complex Asin(Complex z) { return new Complex(Numeric.Asin(z.N)); }
        public static Complex Asinh(Complex z) { return new Complex(Trig.Asinh(z.N)); }
        public static Complex Atan(Complex z) { return new Complex(Numeric.Atan(z.N)); }
        public static Complex Atanh(Complex z) { return new Complex(Trig.Atanh(z.N)); }
        public static Complex Cos(Complex z) { return new Complex(Numeric.Cos(z.N)); }
        public static Complex Cosh(Complex z) { return new Complex(Numeric.Cosh(z.N)); }
        public static Complex Cot(Complex z) { return new Complex(Trig.Cot(z.N)); }
        public static Complex Coth(Complex z) { return new Complex(Trig.Coth(z.N)); }
        public static Complex Csc(Complex z) { return new Complex(Trig.Csc(z.N)); }
        public static Complex Csch(Complex z) { return new Complex(Trig.Csch(z.N)); }
        public static Complex Exp(Complex z) { return new Complex(Numeric.Exp(z.N)); }
        public static Complex Log(Complex z) { return new Complex(Numeric.Log(z.N)); }

        /// <summary>The logarithm of z to the given base (the base comes first).</summary>
        public static Complex Log(Complex newBase, Complex z) { return new Complex(Numeric.Log(z.N) / Numeric.Log(newBase.N)); }
        public static Complex Log(double newBase, Complex z) { return new Complex(Numeric.Log(z.N, newBase)); }
        public static Complex Log10(Complex z) { return new Complex(Numeric.Log10(z.N)); }
        public static Complex Pow(Complex z, Complex power) { return new Complex(Numeric.Pow(z.N, power.N)); }
        public static Complex Pow(Complex z, double power) { return new Complex(Numeric.Pow(z.N, power)); }
        public static Complex Sec(Complex z) { return new Complex(Trig.Sec(z.N)); }
        public static Complex Sech(Complex z) { return new Complex(Trig.Sech(z.N)); }
        public static Complex Sin(Complex z) { return new Complex(Numeric.Sin(z.N)); }
        public static Complex Sinh(Complex z) { return new Complex(Numeric.Sinh(z.N)); }
        public static Complex Sqrt(Complex z) { return new Complex(Numeric.Sqrt(z.N)); }
        public static Complex Tan(Complex z) { return new Complex(Numeric.Tan(z.N)); }
        public static Complex Tanh(Complex z) { return new Complex(Numeric.Tanh(z.N)); }
    }
}

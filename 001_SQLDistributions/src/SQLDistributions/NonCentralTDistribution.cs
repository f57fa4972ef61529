	/*
	 * Exposes a non-central T distribution to SQL Server, both as a user-defined type and as
	 * static scalar functions. Each instance stores two parameters, the value passed as k and
	 * lambda. The constructor, Parse and Read build a CSBoost non_central_T_distribution from
	 * them, and the inherited Distribution members do the numeric work on it. Instance methods
	 * that return a number call SQLDistributions.ValidateKey and then defer to the base class. The
	 * underscore-prefixed static methods build a fresh instance from their arguments and call the
	 * matching instance method. Serialization writes the two parameters ahead of the base state,
	 * and NonCentralTDistRands returns random draws as a one-column table.
	 */
	using System;
	using System.Data.SqlClient;
	using System.Data.SqlTypes;
	using Microsoft.SqlServer.Server;
	using System.IO;
	
	/// <summary>
	/// With Format.UserDefined, SQL Server stores the type through the Read and Write methods
	/// below, and the bytes they produce together with the base state must fit in 8000. The two
	/// doubles here take 16 of those bytes.
	/// </summary>
	[Serializable()]
	[SqlUserDefinedType(Format.UserDefined, MaxByteSize=8000)]
	public class NonCentralTDistribution : Distribution, INullable, IBinarySerialize {
		/// <summary>
		/// Holds the value passed as k, which the Parse error message calls degrees of freedom. It
		/// is written first in Write and read first in Read.
		/// </summary>
		double m_nu;
		/// <summary>
		/// The second distribution parameter, lambda. Parse and ToString treat it as the second of
		/// the pair.
		/// </summary>
		double m_lambda;

		/// <summary>
		/// Builds a ready-to-use instance by storing both parameters and creating the backing
		/// distribution in dist from them. The static functions and NonCentralTDistRands all go
		/// through this constructor.
		/// </summary>
		public NonCentralTDistribution(double k, double lambda) : base() {
			m_nu = k;
			m_lambda = lambda;

			this.dist = new CSBoost.Distributions.non_central_T_distribution(m_nu, m_lambda);
		}

		/// <summary>
		/// Leaves both parameters at 0 and dist unset. Parse and Null use it and then fill the
		/// instance themselves. SQL Server also needs a parameterless constructor for this format,
		/// since it creates the object empty and fills it through Read.
		/// </summary>
		public NonCentralTDistribution() {}

		/// <summary>
		/// IsMutator marks randomize as a method that changes the instance, so SQL Server allows it
		/// only where the value can be updated. The work is left to the base class.
		/// </summary>
		[SqlMethod(IsMutator = true)]
		public override void randomize() {
			base.randomize();
		}

		#region Methods

		/// <summary>
		/// Each numeric instance method from here on has the same shape. It declares read access to
		/// system data, calls SQLDistributions.ValidateKey, and only then returns the base-class
		/// result for the distribution in dist.
		/// </summary>
		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble pdf(SqlDouble x) {
			SQLDistributions.ValidateKey();
			return base.pdf(x);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble cdf(SqlDouble x) {
			SQLDistributions.ValidateKey();
			return base.cdf(x);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble cdfc(SqlDouble x) {
            SQLDistributions.ValidateKey();
            return base.cdfc(x);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble quantile(SqlDouble p) {
			SQLDistributions.ValidateKey();
			return base.quantile(p);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble quantilec(SqlDouble q) {
			SQLDistributions.ValidateKey();
			return base.quantilec(q);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble hazard(SqlDouble x) {
			SQLDistributions.ValidateKey();
			return base.hazard(x);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble chf(SqlDouble x) {
			SQLDistributions.ValidateKey();
			return base.chf(x);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble mean() {
			SQLDistributions.ValidateKey();
			return base.mean();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble mode() {
			SQLDistributions.ValidateKey();
			return base.mode();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble median() {
			SQLDistributions.ValidateKey();
			return base.median();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble var() {
			SQLDistributions.ValidateKey();
			return base.var();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble stdev() {
			SQLDistributions.ValidateKey();
			return base.stdev();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble skew() {
			SQLDistributions.ValidateKey();
			return base.skew();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble kurt() {
			SQLDistributions.ValidateKey();
			return base.kurt();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble kurt_xs() {
			SQLDistributions.ValidateKey();
			return base.kurt_xs();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble rand() {
			SQLDistributions.ValidateKey();
			return base.rand();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble range_from() {
			SQLDistributions.ValidateKey();
			return base.range_from();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble range_to() {
			SQLDistributions.ValidateKey();
			return base.range_to();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble support_from() {
			SQLDistributions.ValidateKey();
			return base.support_from();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble support_to() {
			SQLDistributions.ValidateKey();
			return base.support_to();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble pdf_max() {
			SQLDistributions.ValidateKey();
			return base.pdf_max();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble pdf_min() {
			SQLDistributions.ValidateKey();
			return base.pdf_min();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS) {
			SQLDistributions.ValidateKey();
			return base.pdf_inv(p, RHS);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble percentile(SqlDouble p) {
			SQLDistributions.ValidateKey();
			return base.percentile(p);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public override SqlDouble percentilerank(SqlDouble x) {
			SQLDistributions.ValidateKey();
			return base.percentilerank(x);
		}

		/// <summary>
		/// Unlike the numeric methods above, these boolean shape queries carry no SqlMethod
		/// attribute and call the base class without ValidateKey.
		/// </summary>
		public override SqlBoolean symmetric() {
			return base.symmetric();
		}

		public override SqlBoolean unimodal() {
			return base.unimodal();
		}

		public override SqlBoolean discrete() {
			return base.discrete();
		}
		
		public override SqlBoolean inverted() {
			return base.inverted();
		}
		
		public override SqlBoolean strictly_increasing() {
			return base.strictly_increasing();
		}
		
		public override SqlBoolean strictly_decreasing() {
			return base.strictly_decreasing();
		}
		
		public override SqlBoolean discontinuous_on_left() {
			return base.discontinuous_on_left();
		}
		
		public override SqlBoolean discontinuous_on_right() {
			return base.discontinuous_on_right();
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Each static function builds a new instance from k and lambda on every call and delegates
		/// to the matching instance method, so ValidateKey runs inside that call. Reading .Value on
		/// a SQL NULL k or lambda throws SqlNullValueException before any distribution is built.
		/// </summary>
		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _pdf(SqlDouble x, SqlDouble k, SqlDouble lambda) {
			// For example, _cdf(1.5, 10, 0.5) builds the distribution with k = 10 and lambda =
			// 0.5, then returns its cdf at 1.5.
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.pdf(x);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _cdf(SqlDouble x, SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.cdf(x);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _cdfc(SqlDouble x, SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.cdfc(x);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _quantile(SqlDouble p, SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.quantile(p);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _quantilec(SqlDouble q, SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.quantilec(q);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _hazard(SqlDouble x, SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.hazard(x);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _chf(SqlDouble x, SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.chf(x);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _mean(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.mean();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _mode(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.mode();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _median(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.median();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _var(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.var();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _stdev(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.stdev();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _skew(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.skew();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _kurt(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.kurt();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _kurt_xs(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.kurt_xs();
		}

		/// <summary>
		/// A fresh instance is created per call, so the draw comes from whatever state a newly
		/// built instance starts in, not from a stored value.
		/// </summary>
		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _rand(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.rand();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _range_from(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.range_from();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _range_to(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.range_to();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _support_from(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.support_from();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _support_to(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.support_to();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _pdf_max(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.pdf_max();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _pdf_min(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.pdf_min();
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.pdf_inv(p, RHS);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _percentile(SqlDouble p, SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.percentile(p);
		}

		[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
		public static SqlDouble _percentilerank(SqlDouble x, SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.percentilerank(x);
		}

		/// <summary>
		/// These boolean static variants also build a full instance, but the instance methods they
		/// call skip ValidateKey.
		/// </summary>
		public static SqlBoolean _symmetric(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.symmetric();
		}

		public static SqlBoolean _unimodal(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.unimodal();
		}

		public static SqlBoolean _discrete(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.discrete();
		}
		
		public static SqlBoolean _inverted(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.inverted();
		}
		
		public static SqlBoolean _strictly_increasing(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.strictly_increasing();
		}
		
		public static SqlBoolean _strictly_decreasing(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.strictly_decreasing();
		}
		
		public static SqlBoolean _discontinuous_on_left(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.discontinuous_on_left();
		}
		
		public static SqlBoolean _discontinuous_on_right(SqlDouble k, SqlDouble lambda) {
			NonCentralTDistribution d = new NonCentralTDistribution(k.Value, lambda.Value);
			return d.discontinuous_on_right();
		}

		#endregion

		#region ISerializable Members

		/// <summary>
		/// With the G format, k = 10 and lambda = 0.5 give "Non-Central T Distribution: k = 10,
		/// lambda = 0.5".
		/// </summary>
		public override String ToString() {
			return String.Format("Non-Central T Distribution: k = {0:G}, lambda = {1:G}", m_nu, m_lambda);
		}

		/// <summary>
		/// Returns an instance whose m_Null flag is set and whose parameters stay at 0. No backing
		/// distribution is created for it.
		/// </summary>
		public static NonCentralTDistribution Null {
			get {
				NonCentralTDistribution h = new NonCentralTDistribution();
				h.m_Null = true;
				return h;
			}
		}

		/// <summary>
		/// Turns text such as "10,0.5" into an instance with m_nu = 10 and m_lambda = 0.5. A SQL
		/// NULL or empty string instead gives both parameters the value 1. Any other text must
		/// split on commas into exactly two pieces, or an ArgumentException is thrown.
		/// </summary>
		public static NonCentralTDistribution Parse(SqlString s) {
			NonCentralTDistribution u = new NonCentralTDistribution();

			if (s.IsNull || s.Value == "")
				u.m_lambda = u.m_nu = 1;
			else {
				// Splitting happens before number parsing, so a decimal comma inside a number adds
				// a piece. For example, "10,5,0,5" yields four pieces and is rejected by the
				// length check.
				String[] parts = s.Value.Split(',');

				if (parts.Length != 2) {
					throw new ArgumentException("Non-Central T distribution requires two arguments (degrees of freedom, lambda)");
				}

				// Double.TryParse uses the current culture and its default number style, which
				// allows surrounding spaces, so "10, 0.5" is accepted. If the first value fails,
				// the second is not attempted, and both failures lead to the same exception.
				if (!Double.TryParse(parts[0], out u.m_nu) ||
				    !Double.TryParse(parts[1], out u.m_lambda)) {
					throw new ArgumentException("Could not parse arguments as (float, float)");
				}
			}

			// The backing distribution is created only after both parameters are settled, whether
			// they came from the defaults or from the text, so every parsed instance has dist set.
			u.dist = new CSBoost.Distributions.non_central_T_distribution(u.m_nu, u.m_lambda);

			// The flag is cleared explicitly, so even the default 1,1 result from NULL or empty
			// input is a non-null value.
			u.m_Null = false;
			return u;
		}

		/// <summary>
		/// Reads the two doubles in the same order Write emits them, then rebuilds dist before the
		/// base class reads its own part of the stream. Changing this order in only one of Read or
		/// Write would misread stored values.
		/// </summary>
		public override void Read(BinaryReader r) {
			m_nu = r.ReadDouble();
			m_lambda = r.ReadDouble();

			this.dist = new CSBoost.Distributions.non_central_T_distribution(m_nu, m_lambda);

			base.Read(r);
		}

		/// <summary>
		/// Emits the parameters first and then the base state. Read consumes them in exactly this
		/// sequence.
		/// </summary>
		public override void Write(BinaryWriter w) {
			w.Write(m_nu);
			w.Write(m_lambda);
			base.Write(w);
		}

		/// <summary>
		/// Acts as the fill-row method named in the SqlFunction attribute below. It unboxes each
		/// enumerated item into the single FLOAT column, so every item must be a boxed double, or
		/// the cast throws InvalidCastException.
		/// </summary>
		public static void ParseDataRow(object item, out double value) {
			value = (double)item;
		}
		#endregion

		/// <summary>
		/// Declares a table-valued function with one FLOAT column named value. SQL Server
		/// enumerates the returned IEnumerable and calls ParseDataRow once per item.
		/// </summary>
		[SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
		public static System.Collections.IEnumerable NonCentralTDistRands(double k, double lambda, int n) {
			// Builds the distribution from plain doubles rather than SqlDouble, so the function
			// takes no SQL NULL handling here. It then hands the backing distribution and the
			// requested count n to pseudolist, which supplies the items.
			NonCentralTDistribution D = new NonCentralTDistribution(k, lambda);
			return new pseudolist(D.dist, n);
		}
	}

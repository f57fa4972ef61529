/*
 * Exposes SQL Server CLR table-valued functions that each return a lazily enumerated series. Every
 * entry point first calls SQLMath.MathFunctions.ValidateKey, then wraps its arguments in a series
 * object whose enumerator SQL Server walks row by row. For each element, SQL Server calls the
 * static method named in FillRowMethodName, which unboxes the element into the single output
 * column declared by TableDefinition. The floating-point series go through ParseDataRow into a
 * FLOAT column. The prime series yields boxed long values and goes through ParseDataRowLong into a
 * BIGINT column.
 */
using System;
using System.Collections;
using Microsoft.SqlServer.Server;

	public class Sequences
	{
        [Microsoft.SqlServer.Server.SqlFunction(     
            FillRowMethodName = "ParseDataRow",
            TableDefinition = "value FLOAT",
            SystemDataAccess = SystemDataAccessKind.Read)]
         public static IEnumerable ArithmeticSeries(double start, double interval, long terms)
         {
            // Each entry point makes this call before building its series, so it runs once per
            // invocation, not once per row.
            SQLMath.MathFunctions.ValidateKey (  );
             
            sumserieslist s = new sumserieslist(start, interval, terms);
            return (IEnumerable)s;
            
             
         }

         [Microsoft.SqlServer.Server.SqlFunction(
            FillRowMethodName = "ParseDataRow",
         TableDefinition = "value FLOAT",
            SystemDataAccess = SystemDataAccessKind.Read)]
         public static IEnumerable GeometricSeries(double start, double factor, long terms)
         {
             SQLMath.MathFunctions.ValidateKey(  );

             geoserieslist s = new geoserieslist(start, factor, terms);
             return (IEnumerable)s;
            
	   
         }

         [Microsoft.SqlServer.Server.SqlFunction(
             FillRowMethodName = "ParseDataRow",
         TableDefinition = "value FLOAT",
             SystemDataAccess = SystemDataAccessKind.Read)]
         public static IEnumerable HarmonicSeries(double a, double b, long terms)
         {
             SQLMath.MathFunctions.ValidateKey(  );

             harmoserieslist s = new harmoserieslist(a, b, terms);
             return (IEnumerable)s;
         }

         [Microsoft.SqlServer.Server.SqlFunction(
             FillRowMethodName = "ParseDataRow",
         TableDefinition = "value FLOAT",
             SystemDataAccess = SystemDataAccessKind.Read)]
         public static IEnumerable HarmonicAltSeries(double a, double b, long terms)
         {
             SQLMath.MathFunctions.ValidateKey(  );

             altharmoserieslist s = new altharmoserieslist(a, b, terms);
             return (IEnumerable)s;
         }
         
         [Microsoft.SqlServer.Server.SqlFunction(
             FillRowMethodName = "ParseDataRow",
         TableDefinition = "value FLOAT",
             SystemDataAccess = SystemDataAccessKind.Read)]
         public static IEnumerable PSeries(double p, long terms)
         {
             SQLMath.MathFunctions.ValidateKey(  );
             
             pserieslist s = new pserieslist(p, terms);
             return (IEnumerable)s;

         }

         [Microsoft.SqlServer.Server.SqlFunction(
             FillRowMethodName = "ParseDataRow",
         TableDefinition = "value FLOAT",
             SystemDataAccess = SystemDataAccessKind.Read)]
         public static IEnumerable FiboSeries(int start, int terms)
         {
             SQLMath.MathFunctions.ValidateKey(  );

             // The fiboserieslist constructor rejects start + terms above 1477, so that exception
             // is raised here before any row is returned.
             fiboserieslist s = new fiboserieslist(start, terms);
             return (IEnumerable)s;
         }


         [Microsoft.SqlServer.Server.SqlFunction(
             FillRowMethodName = "ParseDataRowLong",
         TableDefinition = "value BIGINT",
             SystemDataAccess = SystemDataAccessKind.Read)]
         public static IEnumerable PrimeSeries(long start, long terms)
         {
             SQLMath.MathFunctions.ValidateKey(  );

             // Negative arguments are rejected because the casts below reinterpret long as ulong;
             // for example, -1 would become 18446744073709551615.
             if ( start < 0 || terms < 0)
                 throw new Exception("Prime Series: both start and terms must be >= 0");
                 
             ulong l1 = (ulong)start;       
             ulong l2 = (ulong)terms;
             primeslist s = new primeslist(l1, l2);
             return (IEnumerable)s;
         }

         

        /// <summary>
        /// Each element is a boxed double from the floating-point enumerators, so unboxing an
        /// element of any other type throws InvalidCastException.
        /// </summary>
        public static void ParseDataRow(Object item, out double value)
        {
            value = (double)item;
             

        }

		/// <summary>
		/// This is paired only with PrimeSeries, whose enumerator returns its value cast to long.
		/// </summary>
		public static void ParseDataRowLong(Object item, out long value)
		{
			value = (long)item;
		}
	
		 

	}

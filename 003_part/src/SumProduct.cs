using System; using System.Data; using System.Data.SqlTypes; using Microsoft.SqlServer.Server; namespace SQLMath { [Serializable()][SqlUserDefinedAggregate(Format.Native)]public struct SumProduct {private double x, y, result;public void Init(){result = double.NaN;}
public void Accumulate(SqlDouble X, SqlDouble Y) {
	 if (X.IsNull || Y.IsNull) {
            throw new ArgumentException("SumProduct: null value encountered: null values are not allowed");
        } if (double.IsNaN(result)) {
    result = 0.0;
} result += X.Value * Y.Value;
}
public void Merge(SumProduct group){
if (double.IsNaN(result)) {
    result = group.result;
} else if(!double.IsNaN(group.result)) {
    result += group.result;
}}
            public SqlDouble Terminate() { return double.IsNaN(result) ? SqlDouble.Null : (SqlDouble)result; }} }

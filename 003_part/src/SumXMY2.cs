using System; using System.Data; using System.Data.SqlTypes; using Microsoft.SqlServer.Server; namespace SQLMath { [Serializable()][SqlUserDefinedAggregate(Format.Native)]public struct SumXMY2 {private double x, y, result;
public void Init(){MathFunctions.ValidateKey();result = double.NaN;}
public void Accumulate(SqlDouble X, SqlDouble Y) {
     if (X.IsNull || Y.IsNull) {
            throw new ArgumentException("SumXMY2: null value encountered: null values are not allowed");
        } if (double.IsNaN(result)) {
    result = 0.0;
} x = X.Value;
        y = Y.Value;
        result += (x - y) * (x - y);
}
public void Merge(SumXMY2 group){
if (double.IsNaN(result)) {
    result = group.result;
} else if(!double.IsNaN(group.result)) {
    result += group.result;
}}
            public SqlDouble Terminate() { return double.IsNaN(result) ? SqlDouble.Null : (SqlDouble)result; }} }

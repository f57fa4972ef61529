using System; using System.Data; using System.Data.SqlTypes; using Microsoft.SqlServer.Server; namespace SQLMath { [Serializable()][SqlUserDefinedAggregate(Format.Native)]
public struct SumSq {
            private double sum;
            public void Init() { MathFunctions.ValidateKey(); sum = 0.0; }
            public void Accumulate(SqlDouble a) { sum += a.Value * a.Value; }
            public void Merge(SumSq  group) { sum += group.sum; }
            public SqlDouble Terminate() { return (SqlDouble)sum; }
        }
}

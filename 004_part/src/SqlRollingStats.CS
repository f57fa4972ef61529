using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.SqlServer.Server;
using System.Security.Cryptography;
using SQLCore;

internal class cumulant<T>
    {
        public RTType type;
        public double CValue;
        public double CWeight;
        public double S;
        public int window;
        public int row;
        public List<T> values;
        public List<T> weights;
        public List<int> counts;
        public T lastresult;
        public cumulant(RTType _type, int window)
        {
            type = _type;
            if (_type == RTType.RollingProd) { CValue = 1; } else { CValue = 0; }
            CWeight = 0;
            S = 0;
            //a negative window means all the rows so far, the same as 0
            if (window < 0) { window = 0; }
            this.window = window;
            row = 0;
            //order statistics without a window hang on to all the data seen with this function and keep it sorted
            if (window == 0 && (_type == RTType.RollingTruncatedMean || _type == RTType.RollingInterquartileMean ||
                    _type == RTType.RollingQuartile || _type == RTType.RollingPercentile ||
                    _type == RTType.RollingPercentileRank || _type == RTType.RollingInterQuartileRange ||
                    _type == RTType.RollingMedian || _type == RTType.RollingTriMean))
            {
                values = new List<T>();
                counts = new List<int>();
                weights = new List<T>();
            }
            else if (_type == RTType.RollingMode)
            {
                //pairs for mode since we don't know the number of uniques
                values = new List<T>(window == 0 ? 1000 : window);
                counts = new List<int>();
                if (window > 0) { weights = new List<T>(window); } else { weights = null; }
            }
            else if (window != 0)
            {
                //with a window the values array is a FIFO buffer to keep track of the rolling value at window cliff
                //this algorithm assumes no NaNs !
                values = new List<T>(window);
                weights = new List<T>(window);
                counts = null;
            }
            else
            {
                values = null;
                weights = null;
                counts = null;
            }
            lastresult = default(T);
        }
        public void reset()
        {
            if (type == RTType.RollingProd) { CValue = 1; } else { CValue = 0; }
            CWeight = 0;
            S = 0;
            row = 0;
            if (values != null) { values.Clear(); }
            if (weights != null) { weights.Clear(); }
            if (counts != null) { counts.Clear(); }
        }
        //Needed for the order statistics in order to ensure that the list is always sorted
        //we do an insert sort and therefore return the index at which newv should be inserted at
        //preserving the order of elements and having duplicates right after each other
        public static int QuickIndex(List<double> lst, double v)
        {
            int count = lst.Count;
            if (count == 0) { return -1; } 
            if (v <= lst[0]) { return 0; } 
            if (v >= lst[count-1]) { return -1; }
            int left = 0;
            int right = count - 1;
            while((right - left) > 1)
            {
                int mid = (right + left)/2;
                if(v > lst[mid]) { left = mid; }
                else if(v < lst[mid]) { right = mid; }
                else { return mid; }
            }
            return right;
        }

        /// <summary>
        /// Searches the given list for the supplied value using it's sorted order.
        /// </summary>
        /// <param name="lst">list of doubles sysch that list[i] <= list[i+1]</param>
        /// <param name="v">the value of the element to find</param>
        /// <returns>the first index of the value in the list</returns>
        public static int QuickFind(List<double> lst, double v)
        {
            int count = lst.Count;
            if (count == 0) { return -1; }
            if (v == lst[0]) { return 0; }
            if (v == lst[count-1]) { return count - 1; }
            int left = 0;
            int right = count - 1;
            while ((right - left) > 1)
            {
                int mid = (right + left) / 2;
                if (v > lst[mid]) { left = mid; }
                else if (v < lst[mid]) { right = mid; }
                else { return mid; }
            }
            return -1;
        }
        public static void Accumulate(ref cumulant<double> c, double input, long row)
        {
            if (row == 1 || c.row == 1)
            {
                c.values.Clear();
                c.weights.Clear();
                c.values.Add(input);
                c.weights.Add(input);
                return;
            }
            //if the window is specified and we reached it, discard the oldest value
            //the list is sorted, so we need to first find the index
            if (c.row > c.window && c.window > 0)
            {
                c.weights.RemoveAt(QuickFind(c.weights, c.values[0]));
                c.values.RemoveAt(0);
            }
            int idx = QuickIndex(c.weights, input);
            if (idx < 0) { idx = c.weights.Count; }
            c.weights.Insert(idx, input);
            if(c.window > 0) { c.values.Add(input); }
        }
        public static double GetMedian(List<double> l, int offset) //offset is the truncated mean
        {
            if(l.Count == 0) { return 0; }
            if(l.Count == 1) { return l[0]; }
            int indexA = (((l.Count + offset) + 1) / 2) - 1;
            int indexB = (((l.Count + offset) + 2) / 2) - 1;
            if (indexA < 0) { indexA = 0; }
            if (indexA >= l.Count) { indexA = l.Count - 1; }
            if (indexB < 0) { indexB = 0; }
            if (indexB >= l.Count) { indexB = l.Count - 1; }
            return (l[indexA] + l[indexB])/2.0;
        }
        //p = {0,..,100}
        public static double GetPercentile(ref cumulant<double> c, double p)
        {
            int indU = c.weights.Count - 1;
            if(indU == 0 || p == 0) { return c.weights[0]; }
            if(p == 100) { return c.weights[indU]; }
            int indL;
            double perc = (p*(double)indU/100.0 + 1);
            indL = (int)Math.Floor(perc);
            perc -= indL;//mod 1 
            double result = (1.0 - perc)*c.weights[indL - 1] + perc*c.weights[indL];
            return result;
        }
    }

public class SqlRollingStats
{
    private static readonly List<bool> license = new List<bool>();
    internal static void ValidateKey()
    {
        return;
    }

    //Expires() is just a perpetuity function for as long as this custom type .NET dll is used.
    //These functions are written as extensions to the science user defined types for SQL Server.
    //These are all constructed to cache the data between invocations of the UDTs.
    //The SQL parameters must always be order by the first parameter (by must) - OrderBy.Asc to make any sense
    //Invocations of the UDTs will frequently happen for tables with over million rows of data - hence speed and caching of input data is required
    //RollingSum(@columnA, -1) for instance would make use of all the previous data - so it is another window variant.

    [SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDateTime SQLRollingStatsExpires()
    {
        return SqlDateTime.MaxValue;
    }
}

/// <summary>
/// Sum function for an indexed collection of elements with a window
/// Window=0 is the normal window size which means to include all values starting at the left
/// The current row index is required to be incrementally increasing, row 1 restarts the window
/// </summary>
[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
public class RollingSum : INullable, IBinarySerialize
{
        private static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();

        public override string ToString()
        {
            return c.CValue.ToString();
        }

        private bool m_Null;
        cumulant<double> c;
        Guid id;
        public bool IsNull
        {
            get
            {
                return (m_Null);
            }
        }

        public static RollingSum Null
        {
            get
            {
                RollingSum h = new RollingSum();
                h.m_Null = true;
                return h;
            }
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingSum Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull)
                return Null;
            else
            {
                int win = 0;
                if (!Int32.TryParse(s.Value, out win)) { throw new Exception(string.Format("RollingSum: could not parse window argument '{0:G}' as an integer", s.Value)); }
                RollingSum result = new RollingSum();
                result.c = new cumulant<double>(RTType.RollingSum, win);
                result.id = Guid.NewGuid();
                result.m_Null = false;
                return result;
            }
        }
        //This is just the function that performs the operation is invoked through reflection by the .NET wrapper
        //Value is the value of the current element and row is it's position in the data
        public double Result(double Value, long Row)
        {
            //if this is not the addGroup call, we may not have had a null element
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1) { throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));  }
            if (Row == 1)
            {
                c.CValue = Value;
                c.row = 1;
                if (c.window > 0) 
                {
                    c.values.Clear();
                    c.values.Add(Value);
                }
            }
            else
            {
                //if the window is specified and we reached it, discard the oldest value
                if (c.row > c.window && c.window > 0) 
                {
                    c.CValue -= c.values[0];
                    c.values.RemoveAt(0);
                }
                c.CValue += Value;
                if (c.window > 0) { c.values.Add(Value);}
            }
 
            return c.CValue;
        }
        //We are expected to be able to read any data encoding we wrote
        public void Read(System.IO.BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id))
            {
                c = stack[id];
            }
            else
            {
                throw new Exception("RollingSum: Internal error - stored values cannot be located");
            }
        }
        //If the object is stale, we encode the cache id in the UDT itself. The UDT allows for size 16 bytes of memory to be stored so we use the whole id slot
        public void Write(System.IO.BinaryWriter w)
        {
            if (c != null)
            {
                stack[id] = c;
            }
            w.Write(id.ToByteArray());
        }
        //Check when the SQL Server decides to delete the data - has this UDT instance been asked in crossapply / subquery mode
        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) { stack.Remove(id); }
            c = null;
        }

        //Check for a group change (Reset call)
        //The Reset or Null call is not well documented in the Microsoft documentation
        //But it is used to distinguish GROUP BY calls
        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            //clear here does not appear order to be called as one would expect, but it is necessary for proper XApply usage
            if (c == null) { return; }
            c.reset();
            m_Null = false;
        }
}

[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
public class RollingProd : INullable, IBinarySerialize
{
        private static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();

        public override string ToString()
        {
            return c.CValue.ToString();
        }

        private bool m_Null;
        cumulant<double> c;
        Guid id;
        public bool IsNull
        {
            get
            {
                return (m_Null);
            }
        }

        public static RollingProd Null
        {
            get
            {
                RollingProd h = new RollingProd();
                h.m_Null = true;
                return h;
            }
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingProd Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull)
                return Null;
            else
            {
                int win = 0;
                if (!Int32.TryParse(s.Value, out win)) { throw new Exception(string.Format("RollingProd: could not parse window argument '{0:G}' as an integer", s.Value)); }
                RollingProd result = new RollingProd();
                result.c = new cumulant<double>(RTType.RollingProd, win);
                result.id = Guid.NewGuid();
                result.m_Null = false;
                return result;
            }
        }
        //This is just the function that performs the operation is invoked through reflection by the .NET wrapper
        //Value is the value of the current element and row is it's position in the data
        public double Result(double Value, long Row)
        {
            //if this is not the addGroup call, we may not have had a null element
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1) { throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));  }
            if (Row == 1)
            {
                c.CValue = Value;
                if (c.window > 0) 
                {
                    c.values.Clear();
                    c.values.Add(Value);
                }
                c.row = 1;
            }
            else
            {
                //without a window a 0 keeps the product at 0
                if(c.CValue == 0 && c.window == 0) { return 0; }
                //if the window is specified and we reached it, discard the oldest value
                //(a 0 leaving the window cannot be divided out, so the product is taken again)
                if (c.row > c.window && c.window > 0) 
                {
                    if (c.values[0] == 0) { c.CValue = 1; for (int j = 1; j < c.values.Count; j++) { c.CValue *= c.values[j]; } }
                    else { c.CValue /= c.values[0]; }
                    c.values.RemoveAt(0);
                }
                c.CValue *= Value;
                if (c.window > 0) { c.values.Add(Value); }
            }
            return c.CValue;
        }
        //We are expected to be able to read any data encoding we wrote
        public void Read(System.IO.BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id))
            {
                c = stack[id];
            }
            else
            {
                throw new Exception("RollingProd: Internal error - stored values cannot be located");
            }
        }
        //If the object is stale, we encode the cache id in the UDT itself. The UDT allows for size 16 bytes of memory to be stored so we use the whole id slot
        public void Write(System.IO.BinaryWriter w)
        {
            if (c != null)
            {
                stack[id] = c;
            }
            w.Write(id.ToByteArray());
        }
        //Check when the SQL Server decides to delete the data - has this UDT instance been asked in crossapply / subquery mode
        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) { stack.Remove(id); }
            c = null;
        }

        //Check for a group change (Reset call)
        //The Reset or Null call is not well documented in the Microsoft documentation
        //But it is used to distinguish GROUP BY calls
        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            //clear here does not appear order to be called as one would expect, but it is necessary for proper XApply usage
            if (c == null) { return; }
            c.reset();
            m_Null = false;
        }
}

[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
public class RollingMax : INullable, IBinarySerialize
{
        private static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();

        public override string ToString()
        {
            return c.CValue.ToString();
        }

        private bool m_Null;
        cumulant<double> c;
        Guid id;
        public bool IsNull
        {
            get
            {
                return (m_Null);
            }
        }

        public static RollingMax Null
        {
            get
            {
                RollingMax h = new RollingMax();
                h.m_Null = true;
                return h;
            }
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingMax Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull)
                return Null;
            else
            {
                int win = 0;
                if (!Int32.TryParse(s.Value, out win)) { throw new Exception(string.Format("RollingMax: could not parse window argument '{0:G}' as an integer", s.Value)); }
                RollingMax result = new RollingMax();
                result.c = new cumulant<double>(RTType.RollingMax, win);
                result.c.CValue = double.NegativeInfinity;
                result.id = Guid.NewGuid();
                result.m_Null = false;
                return result;
            }
        }
        //This is just the function that performs the operation is invoked through reflection by the .NET wrapper
        //Value is the value of the current element and row is it's position in the data
        public double Result(double Value, long Row)
        {
            //if this is not the addGroup call, we may not have had a null element
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1) { throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));  }
            if (Row == 1)
            {
                c.CValue = Value;
                if (c.window > 0) 
                {
                    c.values.Clear();
                    c.values.Add(Value);
                }
                c.row = 1;
            }
            else
            {
                //compute the new max seen
                if (Value > c.CValue) { c.CValue = Value; }
                if (c.window > 0) { c.values.Add(Value); }
                //if the window is specified and we reached it, discard the oldest value
                if (c.row > c.window && c.window > 0) 
                {
                    //it is actually more efficient to search here if the value is at the cliff
                    //otherwise no searching is needed
                    if (c.CValue <= c.values[0])
                    {
                        if (c.window > 1) 
                        {
                            c.CValue = c.values[1];
                            for (int ix = 1; ix < c.values.Count; ix++) 
                            {
                                if (c.values[ix] > c.CValue) { c.CValue = c.values[ix]; }
                            }
                        }
                        else { c.CValue = Value; }
                    }
                    c.values.RemoveAt(0);
                }
            }
            return c.CValue;
        }
        //We are expected to be able to read any data encoding we wrote
        public void Read(System.IO.BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id))
            {
                c = stack[id];
            }
            else
            {
                throw new Exception("RollingMax: Internal error - stored values cannot be located");
            }
        }
        //If the object is stale, we encode the cache id in the UDT itself. The UDT allows for size 16 bytes of memory to be stored so we use the whole id slot
        public void Write(System.IO.BinaryWriter w)
        {
            if (c != null)
            {
                stack[id] = c;
            }
            w.Write(id.ToByteArray());
        }
        //Check when the SQL Server decides to delete the data - has this UDT instance been asked in crossapply / subquery mode
        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) { stack.Remove(id); }
            c = null;
        }

        //Check for a group change (Reset call)
        //The Reset or Null call is not well documented in the Microsoft documentation
        //But it is used to distinguish GROUP BY calls
        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            //clear here does not appear order to be called as one would expect, but it is necessary for proper XApply usage
            if (c == null) { return; }
            c.reset();
            m_Null = false;
        }
}

[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
public class RollingMin : INullable, IBinarySerialize
{
        private static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();

        public override string ToString()
        {
            return c.CValue.ToString();
        }

        private bool m_Null;
        cumulant<double> c;
        Guid id;
        public bool IsNull
        {
            get
            {
                return (m_Null);
            }
        }

        public static RollingMin Null
        {
            get
            {
                RollingMin h = new RollingMin();
                h.m_Null = true;
                return h;
            }
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingMin Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull)
                return Null;
            else
            {
                int win = 0;
                if (!Int32.TryParse(s.Value, out win)) { throw new Exception(string.Format("RollingMin: could not parse window argument '{0:G}' as an integer", s.Value)); }
                RollingMin result = new RollingMin();
                result.c = new cumulant<double>(RTType.RollingMin, win);
                result.c.CValue = double.PositiveInfinity;
                result.id = Guid.NewGuid();
                result.m_Null = false;
                return result;
            }
        }
        //This is just the function that performs the operation is invoked through reflection by the .NET wrapper
        //Value is the value of the current element and row is it's position in the data
        public double Result(double Value, long Row)
        {
            //if this is not the addGroup call, we may not have had a null element
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1) { throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));  }
            if (Row == 1)
            {
                c.CValue = Value;
                if (c.window > 0)
                {
                    c.values.Clear();
                    c.values.Add(Value);
                }
                c.row = 1;
            }
            else
            {
                //compute the new min seen
                if (Value < c.CValue) { c.CValue = Value; }
                if (c.window > 0) { c.values.Add(Value); }
                //if the window is specified and we reached it, discard the oldest value
                if (c.row > c.window && c.window > 0) 
                {
                    //it is actually more efficient to search here if the value is at the cliff
                    //otherwise no searching is needed
                    if (c.values[0] <= c.CValue)
                    {
                        if (c.window > 1)
                        {
                            c.CValue = c.values[1];
                            for (int ix = 1; ix < c.values.Count; ix++)
                            {
                                if (c.values[ix] < c.CValue) { c.CValue = c.values[ix]; }
                            }
                        }
                        else { c.CValue = Value; }
                    }
                    c.values.RemoveAt(0);
                }
            }
            return c.CValue;
        }
        //We are expected to be able to read any data encoding we wrote
        public void Read(System.IO.BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id))
            {
                c = stack[id];
            }
            else
            {
                throw new Exception("RollingMin: Internal error - stored values cannot be located");
            }
        }
        //If the object is stale, we encode the cache id in the UDT itself. The UDT allows for size 16 bytes of memory to be stored so we use the whole id slot
        public void Write(System.IO.BinaryWriter w)
        {
            if (c != null)
            {
                stack[id] = c;
            }
            w.Write(id.ToByteArray());
        }
        //Check when the SQL Server decides to delete the data - has this UDT instance been asked in crossapply / subquery mode
        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) { stack.Remove(id); }
            c = null;
        }

        //Check for a group change (Reset call)
        //The Reset or Null call is not well documented in the Microsoft documentation
        //But it is used to distinguish GROUP BY calls
        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            //clear here does not appear order to be called as one would expect, but it is necessary for proper XApply usage
            if (c == null) { return; }
            c.reset();
            m_Null = false;
        }
}
[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
public class RollingFirst : INullable, IBinarySerialize
{
        private static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();

        public override string ToString()
        {
            return c.CValue.ToString();
        }

        private bool m_Null;
        cumulant<double> c;
        Guid id;
        public bool IsNull
        {
            get
            {
                return (m_Null);
            }
        }

        public static RollingFirst Null
        {
            get
            {
                RollingFirst h = new RollingFirst();
                h.m_Null = true;
                return h;
            }
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingFirst Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull)
                return Null;
            else
            {
                int win = 0;
                if (!Int32.TryParse(s.Value, out win)) { throw new Exception(string.Format("RollingFirst: could not parse window argument '{0:G}' as an integer", s.Value)); }
                RollingFirst result = new RollingFirst();
                result.c = new cumulant<double>(RTType.RollingFirst, win);
                result.c.CValue = double.NaN;
                result.id = Guid.NewGuid();
                result.m_Null = false;
                return result;
            }
        }
        //This is just the function that performs the operation is invoked through reflection by the .NET wrapper
        //Value is the value of the current element and row is it's position in the data
        public double Result(double Value, long Row)
        {
            //if this is not the addGroup call, we may not have had a null element
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1) { throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));  }
            if (Row == 1)
            {
                c.CValue = Value;
                if (c.window > 0)
                {
                    c.values.Clear();
                    c.values.Add(Value);
                }
                c.row = 1;
            }
            else
            {
                //return the running first
                if (double.IsNaN(c.CValue)) { c.CValue = Value; }
                if (c.row > c.window && c.window > 0) 
                {
                    if (c.window > 1) { c.CValue = c.values[1]; }
                    else { c.CValue = Value; }
                    c.values.RemoveAt(0);
                }
                if (c.window > 0) { c.values.Add(Value); }
            }
            return c.CValue;
        }
        //We are expected to be able to read any data encoding we wrote
        public void Read(System.IO.BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id))
            {
                c = stack[id];
            }
            else
            {
                throw new Exception("RollingFirst: Internal error - stored values cannot be located");
            }
        }
        //If the object is stale, we encode the cache id in the UDT itself. The UDT allows for size 16 bytes of memory to be stored so we use the whole id slot
        public void Write(System.IO.BinaryWriter w)
        {
            if (c != null)
            {
                stack[id] = c;
            }
            w.Write(id.ToByteArray());
        }
        //Check when the SQL Server decides to delete the data - has this UDT instance been asked in crossapply / subquery mode
        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) { stack.Remove(id); }
            c = null;
        }

        //Check for a group change (Reset call)
        //The Reset or Null call is not well documented in the Microsoft documentation
        //But it is used to distinguish GROUP BY calls
        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            //clear here does not appear order to be called as one would expect, but it is necessary for proper XApply usage
            if (c == null) { return; }
            c.reset();
            m_Null = false;
        }
}

[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
public class RollingPrevious : INullable, IBinarySerialize
{
        private static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();

        public override string ToString()
        {
            return c.CValue.ToString();
        }

        private bool m_Null;
        cumulant<double> c;
        Guid id;
        public bool IsNull
        {
            get
            {
                return (m_Null);
            }
        }

        public static RollingPrevious Null
        {
            get
            {
                RollingPrevious h = new RollingPrevious();
                h.m_Null = true;
                return h;
            }
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingPrevious Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull)
                return Null;
            else
            {
                int win = 0;
                RollingPrevious result = new RollingPrevious();
                result.c = new cumulant<double>(RTType.RollingPrevious, win);
                result.c.CValue = double.NaN;
                result.id = Guid.NewGuid();
                result.m_Null = false;
                return result;
            }
        }
        //This is just the function that performs the operation is invoked through reflection by the .NET wrapper
        //Value is the value of the current element and row is it's position in the data
        public SqlDouble Result(double Value, long Row)
        {
            //if this is not the addGroup call, we may not have had a null element
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1) { throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));  }
            if (Row == 1)
            {
                c.CValue = Value;
                c.row = 1;
                c.lastresult = double.NaN;
            }
            else
            {
                //return the previous
                c.lastresult = c.CValue;
                c.CValue = Value;
            }
            if(double.IsNaN(c.lastresult)) { return SqlDouble.Null; }
            return new SqlDouble(c.lastresult);
        }
        //We are expected to be able to read any data encoding we wrote
        public void Read(System.IO.BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id))
            {
                c = stack[id];
            }
            else
            {
                throw new Exception("RollingPrevious: Internal error - stored values cannot be located");
            }
        }
        //If the object is stale, we encode the cache id in the UDT itself. The UDT allows for size 16 bytes of memory to be stored so we use the whole id slot
        public void Write(System.IO.BinaryWriter w)
        {
            if (c != null)
            {
                stack[id] = c;
            }
            w.Write(id.ToByteArray());
        }
        //Check when the SQL Server decides to delete the data - has this UDT instance been asked in crossapply / subquery mode
        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) { stack.Remove(id); }
            c = null;
        }

        //Check for a group change (Reset call)
        //The Reset or Null call is not well documented in the Microsoft documentation
        //But it is used to distinguish GROUP BY calls
        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            //clear here does not appear order to be called as one would expect, but it is necessary for proper XApply usage
            if (c == null) { return; }
            c.reset();
            m_Null = false;
        }
}

[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
public class RollingAvg : INullable, IBinarySerialize
{
        private static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();

        public override string ToString()
        {
            return c.CValue.ToString();
        }

        private bool m_Null;
        cumulant<double> c;
        Guid id;
        public bool IsNull
        {
            get
            {
                return (m_Null);
            }
        }

        public static RollingAvg Null
        {
            get
            {
                RollingAvg h = new RollingAvg();
                h.m_Null = true;
                return h;
            }
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingAvg Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull)
                return Null;
            else
            {
                int win = 0;
                if (!Int32.TryParse(s.Value, out win)) { throw new Exception(string.Format("RollingAvg: could not parse window argument '{0:G}' as an integer", s.Value)); }
                RollingAvg result = new RollingAvg();
                result.c = new cumulant<double>(RTType.RollingAvg, win);
                result.id = Guid.NewGuid();
                result.m_Null = false;
                return result;
            }
        }
        //This is just the function that performs the operation is invoked through reflection by the .NET wrapper
        //Value is the value of the current element and row is it's position in the data
        public double Result(double Value, long Row)
        {
            //if this is not the addGroup call, we may not have had a null element
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1) { throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));  }
            if (Row == 1)
            {
                c.CValue = Value;
                if (c.window > 0)
                {
                    c.values.Clear();
                    c.values.Add(Value);
                }
                c.row = 1;
            }
            else
            {
                //if the window is specified and we reached it, discard the oldest value
                if (c.row > c.window && c.window > 0) 
                {
                    c.CValue -= c.values[0]/c.window;
                    c.values.RemoveAt(0);
                    c.CValue += Value/c.window;
                }
                else 
                { 
                    //running mean over all rows seen so far
                    c.CValue += (Value - c.CValue)/c.row;
                }
                if (c.window > 0) { c.values.Add(Value); }
            }
            return c.CValue;
        }
        //We are expected to be able to read any data encoding we wrote
        public void Read(System.IO.BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id))
            {
                c = stack[id];
            }
            else
            {
                throw new Exception("RollingAvg: Internal error - stored values cannot be located");
            }
        }
        //If the object is stale, we encode the cache id in the UDT itself. The UDT allows for size 16 bytes of memory to be stored so we use the whole id slot
        public void Write(System.IO.BinaryWriter w)
        {
            if (c != null)
            {
                stack[id] = c;
            }
            w.Write(id.ToByteArray());
        }
        //Check when the SQL Server decides to delete the data - has this UDT instance been asked in crossapply / subquery mode
        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) { stack.Remove(id); }
            c = null;
        }

        //Check for a group change (Reset call)
        //The Reset or Null call is not well documented in the Microsoft documentation
        //But it is used to distinguish GROUP BY calls
        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            //clear here does not appear order to be called as one would expect, but it is necessary for proper XApply usage
            if (c == null) { return; }
            c.reset();
            m_Null = false;
        }
}

[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
public class RollingVarP : INullable, IBinarySerialize
{
        private static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();

        public override string ToString()
        {
            return c.CValue.ToString();
        }

        private bool m_Null;
        cumulant<double> c;
        Guid id;
        public bool IsNull
        {
            get
            {
                return (m_Null);
            }
        }

        public static RollingVarP Null
        {
            get
            {
                RollingVarP h = new RollingVarP();
                h.m_Null = true;
                return h;
            }
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingVarP Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull)
                return Null;
            else
            {
                int win = 0;
                if (!Int32.TryParse(s.Value, out win)) { throw new Exception(string.Format("RollingVarP: could not parse window argument '{0:G}' as an integer", s.Value)); }
                RollingVarP result = new RollingVarP();
                result.c = new cumulant<double>(RTType.RollingVarP, win);
                result.id = Guid.NewGuid();
                result.m_Null = false;
                return result;
            }
        }
        //This is just the function that performs the operation is invoked through reflection by the .NET wrapper
        //Value is the value of the current element and row is it's position in the data
        public double Result(double Value, long Row)
        {
            //if this is not the addGroup call, we may not have had a null element
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1) { throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));  }
            double d, r;
            if (Row == 1)
            {
                c.CValue = Value;
                c.CWeight = 0; 
                if (c.window > 0)
                {
                    c.values.Clear();
                    c.values.Add(Value);
                }

                c.row = 1;
                r = 1;
            }
            else
            {
                //if the window is specified and we reached it, discard the oldest value
                if (c.row > c.window && c.window > 0) 
                {
                    if(c.window == 1) { return 0; }
                    //first we modify the variance by deleting the contribution of the current first value in the window
                    d = c.values[0] - c.CValue;
                    c.CValue -= c.values[0]/c.window;
                    c.CValue *= c.window/(c.window-1.0);
                    c.CWeight -= d*(c.values[0] - c.CValue);
                    c.values.RemoveAt(0);
                    //then we add the new element by increasing the weight in the same way
                    d = Value - c.CValue;
                    c.CValue += d/c.window;
                    c.CWeight += d*(Value - c.CValue);
                    r = c.window;
                }
                else 
                {
                    //unpadded calculation used while the window is not yet filled or when there is no window
                    d = Value - c.CValue;
                    c.CValue += d/c.row;
                    c.CWeight += d*(Value - c.CValue);
                    r = c.row;
                }
                if (c.window > 0) { c.values.Add(Value); }
            }
            return c.CWeight/r;
        }
        //We are expected to be able to read any data encoding we wrote
        public void Read(System.IO.BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id))
            {
                c = stack[id];
            }
            else
            {
                throw new Exception("RollingVarP: Internal error - stored values cannot be located");
            }
        }
        //If the object is stale, we encode the cache id in the UDT itself. The UDT allows for size 16 bytes of memory to be stored so we use the whole id slot
        public void Write(System.IO.BinaryWriter w)
        {
            if (c != null)
            {
                stack[id] = c;
            }
            w.Write(id.ToByteArray());
        }
        //Check when the SQL Server decides to delete the data - has this UDT instance been asked in crossapply / subquery mode
        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) { stack.Remove(id); }
            c = null;
        }

        //Check for a group change (Reset call)
        //The Reset or Null call is not well documented in the Microsoft documentation
        //But it is used to distinguish GROUP BY calls
        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            //clear here does not appear order to be called as one would expect, but it is necessary for proper XApply usage
            if (c == null) { return; }
            c.reset();
            m_Null = false;
        }
}

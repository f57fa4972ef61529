/*
 * Stores six arbitrary values as one SQL Server user-defined type, so a single column or variable
 * can carry a six-element tuple. Every write path (the constructor, Assign, the property setters
 * and Read) routes values through the Tuples helper, and every property read returns them through
 * Tuples.GetSqlValue, so conversion between stored form and SQL form happens in one place. Text
 * input enters through Parse, which builds an empty tuple and fills it with assign_s. Persistence
 * uses Write and Read, which must handle the six fields in the same order.
 */
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlTypes;
using System.IO;

/// <summary>
/// With the UserDefined format, SQL Server calls Write and Read for storage, and the six serialized
/// values together must fit in 8000 bytes.
/// </summary>
[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public struct SqlSixTuple : INullable, IBinarySerialize
{
    /// <summary>
    /// Each field holds whatever Tuples.GetValue or Tuples.ReadValue returned, and a null field
    /// marks that element as missing.
    /// </summary>
    private object value1, value2, value3, value4, value5, value6;

    public SqlSixTuple(object v1, object v2, 
                   object v3, object v4,
                   object v5, object v6)
    {
        value1 = Tuples.GetValue(v1); 
        value2 = Tuples.GetValue(v2); 
        value3 = Tuples.GetValue(v3); 
        value4 = Tuples.GetValue(v4); 
        value5 = Tuples.GetValue(v5); 
        value6 = Tuples.GetValue(v6); 
    }

    /// <summary>
    /// Replaces all six elements at once; because OnNullCall is false, SQL Server skips the call
    /// when any argument is SQL NULL.
    /// </summary>
    [SqlMethod(OnNullCall = false, IsMutator = true)]
    public void Assign(object v1, object v2, 
                       object v3, object v4,
                       object v5, object v6)
    {
        value1 = Tuples.GetValue(v1);
        value2 = Tuples.GetValue(v2); 
        value3 = Tuples.GetValue(v3); 
        value4 = Tuples.GetValue(v4); 
        value5 = Tuples.GetValue(v5);
        value6 = Tuples.GetValue(v6);
    }


    /// <summary>
    /// Expects exactly six comma-separated parts, so an element whose text contains a comma cannot
    /// be given this way. Each part is parsed against that element's current value.
    /// </summary>
    [SqlMethod(OnNullCall = false, IsMutator = true)]
    public void assign_s(string s)
    {
        try
        {
            string[] ss = s.Split(',');

            // A count mismatch, such as "1,2" splitting into two parts, is thrown here only so
            // that it reaches the catch below.
            if (ss.Length != 6) throw new Exception();

            value1 = Tuples.parse(ss[0], value1);
            value2 = Tuples.parse(ss[1], value2);
            value3 = Tuples.parse(ss[2], value3);
            value4 = Tuples.parse(ss[3], value4);
            value5 = Tuples.parse(ss[4], value5);
            value6 = Tuples.parse(ss[5], value6);
        }
        catch (Exception)
        {
            // Any failure, whether from the part count or from Tuples.parse, surfaces as a single
            // ArgumentException that quotes the whole input.
            throw new ArgumentException("Cannot parse supplied argument " +
                                        "'" + s + "'" +
                                        " as six valid Sql types");
        }
    }
 

    public object First
    {
        get
        {
            return Tuples.GetSqlValue(value1);
        }

        set
        {
            value1 = Tuples.GetValue(value); 
        }
    }
    public object Second
    {
        get
        {
            return Tuples.GetSqlValue(value2);
        }

        set
        {
            value2 = Tuples.GetValue(value); 
        }
    }
    public object Third
    {
        get
        {
            return Tuples.GetSqlValue(value3);
        }

        set
        {
            value3 = Tuples.GetValue(value); 
        }
    }
    public object Fourth
    {
        get
        {
            return Tuples.GetSqlValue(value4);
        }

        set
        {
            value4 = Tuples.GetValue(value); 
        }
    }
    public object Fifth
    {
        get
        {
            return Tuples.GetSqlValue(value5);
        }

        set
        {
            value5 = Tuples.GetValue(value); 
        }
    }
    public object Sixth
    {
        get
        {
            return Tuples.GetSqlValue(value6);
        }

        set
        {
            value6 = Tuples.GetValue(value); 
        }
    }
      
    /// <summary>
    /// Joins the elements with ", "; a null field adds nothing between its separators.
    /// </summary>
    public override string ToString()
    {
        return value1 + ", " + value2 + ", " + value3 + ", " + value4 + ", " + value5 + ", " + value6;
    }

    /// <summary>
    /// True only when all six elements are null, so a tuple with just some null elements is not SQL
    /// NULL. The per-element flags below report each element on its own.
    /// </summary>
    public bool IsNull
    {
        get
        {
            return (value1 == null && value2 == null && value3 == null && value4 == null && value5 == null && value6 == null);
        }
    }

    public bool v1IsNull
    {
        get
        {
            return value1 == null;
        }
    }
    public bool v2IsNull
    {
        get
        {
            return value2 == null;
        }
    }
    public bool v3IsNull
    {
        get
        {
            return value3 == null;
        }
    }
    public bool v4IsNull
    {
        get
        {
            return value4 == null;
        }
    }
    public bool v5IsNull
    {
        get
        {
            return value5 == null;
        }
    }
    public bool v6IsNull
    {
        get
        {
            return value6 == null;
        }
    }
   
    /// <summary>
    /// Builds the tuple from six SqlByte.Null values, each passed through Tuples.GetValue like any
    /// other input.
    /// </summary>
    public static SqlSixTuple Null
    {
        get
        {
            SqlSixTuple tuple = new SqlSixTuple(
                    SqlByte.Null, 
                    SqlByte.Null, 
                    SqlByte.Null, 
                    SqlByte.Null, 
                    SqlByte.Null, 
                    SqlByte.Null);
            return tuple;
        }
    }

    /// <summary>
    /// A non-null string goes into a default tuple whose fields are all null, so Tuples.parse sees
    /// null as each previous value.
    /// </summary>
    [SqlMethod(OnNullCall = false)]
    public static SqlSixTuple Parse(SqlString s)
    {
        if (s.IsNull)
            return Null;
        else
        {
            SqlSixTuple tuple = new SqlSixTuple();
            tuple.assign_s(s.Value);

            return tuple;
        }
    }

    /// <summary>
    /// The field order here defines the stored layout; Read must consume the values in the same
    /// order, or the elements would shift.
    /// </summary>
    public void Write(BinaryWriter w)
    {
        Tuples.write(w, value1);
        Tuples.write(w, value2); 
        Tuples.write(w, value3); 
        Tuples.write(w, value4); 
        Tuples.write(w, value5); 
        Tuples.write(w, value6); 
    }

    public void Read(BinaryReader r)
    {
        value1 = Tuples.ReadValue(r);
        value2 = Tuples.ReadValue(r); 
        value3 = Tuples.ReadValue(r); 
        value4 = Tuples.ReadValue(r); 
        value5 = Tuples.ReadValue(r); 
        value6 = Tuples.ReadValue(r); 
    }

};

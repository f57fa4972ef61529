/*
 * Stores two to five values as SQL Server CLR user-defined types and moves them between SqlTypes
 * values, plain .NET values, comma-separated text and a binary form. Factory functions,
 * constructors, Assign and the slot setters unwrap SqlTypes values into plain values through
 * GetValue, so the fields hold plain .NET values or null. The slot getters rewrap them through
 * GetSqlValue. Write and Read store each slot as its type name followed by its data, so Read must
 * take the slots in the same order Write emitted them. Parse and assign_s split text on commas and
 * convert each piece to the type its slot already holds, so a freshly created tuple keeps every
 * piece as a string.
 */
using System;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.SqlServer.Server;

/// <summary>
/// Static helpers shared by every tuple struct. Every switch here dispatches on Type.Name, so a
/// case label must match the short type name exactly, e.g. "Int32" for int and "Byte[]" for a byte
/// array.
/// </summary>
public class Tuples
{
    // methods to handle data type conversions to strings, serialzation etc

    // conversions 

    public static object parse(string s, object o)
    {
        // The target type comes from the runtime type of the value the slot already holds. Text is
        // converted to that type, not to a type guessed from the text; an empty (null) slot keeps
        // the text as it is.
        if (o == null) return s;

        // Example: if the slot holds Int32 5, the text "42" yields Int32 42; if it holds a string,
        // "42" stays the string "42". FormatException and OverflowException from the Parse calls
        // propagate, and assign_s turns them into an ArgumentException.
        switch (o.GetType().Name)
        {
            case "Boolean": return bool.Parse(s);
            case "Byte": return byte.Parse(s);
            case "DateTime": return DateTime.Parse(s);
            case "Decimal": return Decimal.Parse(s);
            case "Double": return double.Parse(s);
            case "Guid": return new Guid(s);
            case "Int16": return short.Parse(s);
            case "Int32": return int.Parse(s);
            case "Int64": return long.Parse(s);
            case "Single": return float.Parse(s);
            case "String": return s;
            // A slot holding a type outside this list, such as a byte or char array, is set to
            // null and the text is discarded.
            default:
                {
                    return null;
                }
        }
    }

    // serialisation

    public static object ReadValue(BinaryReader r)
    {
        // The type tag is the name string that write put first. BinaryWriter stores it
        // length-prefixed, so ReadString knows how many characters to take.
        string type = r.ReadString();

        switch (type)
        {
            // write emits the tag "null" for an empty slot, so this case restores null and reads
            // no payload.
            case "null": return null;
            case "Boolean": return r.ReadBoolean();
            case "Byte": return r.ReadByte();
            // The value is rebuilt from the tick count alone, so DateTimeKind comes back as
            // Unspecified whatever it was when written.
            case "DateTime": return new DateTime(r.ReadInt64());
            case "Decimal": return r.ReadDecimal();
            case "Double": return r.ReadDouble();
            // ToByteArray always yields 16 bytes, which is why a fixed count is read here.
            case "Guid": return new Guid(r.ReadBytes(16));
            case "Int16": return r.ReadInt16();
            case "Int32": return r.ReadInt32();
            case "Int64": return r.ReadInt64();
            case "Single": return r.ReadSingle();
            case "String": return r.ReadString();
            // The Int32 length written ahead of the items says how many to read. For Char[] it
            // counts characters, decoded with the reader's encoding, which has to match the
            // writer's.
            case "Byte[]": return r.ReadBytes(r.ReadInt32());
            case "Char[]": return r.ReadChars(r.ReadInt32());
            // write emits only a tag, with no payload, for an unlisted type, so returning null
            // here leaves the stream positioned at the next slot.
            default: return null;
        }
    }

    /// <summary>
    /// Writes one slot as a type-name tag followed by its data. Example: Int32 7 becomes a 1-byte
    /// length, the five characters "Int32", then 4 bytes, 10 bytes in all; a null slot costs 5
    /// bytes for "null".
    /// </summary>
    public static void write(BinaryWriter w, object o)
    {
        if (o == null)
        {
            w.Write("null");
        }
        else
        {
            // The tag uses Type.Name, the same short names that ReadValue and parse switch on.
            // Renaming a case label in one switch without the others breaks round trips.
            string type = o.GetType().Name;

            w.Write(type);

            switch (type)
            {
                case "Boolean": w.Write((bool)o); break;
                case "Byte": w.Write((byte)o); break;
                case "DateTime": w.Write(((DateTime)o).Ticks); break;
                case "Decimal": w.Write((decimal)o); break;
                case "Double": w.Write((double)o); break;
                case "Guid": w.Write(((Guid)o).ToByteArray()); break;
                case "Int16": w.Write((Int16)o); break;
                case "Int32": w.Write((Int32)o); break;
                case "Int64": w.Write((Int64)o); break;
                case "Single": w.Write((Single)o); break;
                // BinaryWriter length-prefixes the string, which ReadString relies on when the
                // slot is read back.
                case "String": w.Write((String)o); break;
                // An array is written as its length, then its items.
                case "Byte[]": w.Write(((byte[])o).Length); w.Write((byte[])o); break;
                case "Char[]": w.Write(((char[])o).Length); w.Write((char[])o); break;
                // Any other type writes its name but no data, and ReadValue maps that name to
                // null.
                default:
                    {
                        break;
                    }
            }
        }
    }



    // ----------------------------------------
    // assignment functions



    [SqlFunction]
    public static SqlPair CreatePair(object v1, object v2)
    {
        // Each argument must be a SqlTypes value or DBNull. GetValue unwraps it, a DBNull or null
        // SqlTypes value becomes an empty slot, and any other type throws.
        return new SqlPair(v1, v2);
    }

    [SqlFunction]
    public static SqlTriple CreateTriple(object v1, object v2, object v3)
    {
        return new SqlTriple(v1, v2, v3);
    }

    [SqlFunction]
    public static SqlQuad CreateQuad(object v1, object v2, object v3, object v4)
    {
        return new SqlQuad(v1, v2, v3, v4);
    }

    [SqlFunction]
    public static SqlQuintuple CreateQuintuple(object v1, object v2, object v3, object v4, object v5)
    {
        return new SqlQuintuple(v1, v2, v3, v4, v5);
    }

    [SqlFunction]
    public static SqlSixTuple CreateSextuple(object v1, object v2, object v3, object v4, object v5, object v6)
    {
        return new SqlSixTuple(v1, v2, v3, v4, v5, v6);
    }


    // ----------------------------------------

    // convenience functions for checking and extracting sql basic types

    internal static bool IsNull(object o)
    {
        // Every SqlTypes case returns that value's own IsNull flag. The argument must be non-null,
        // since GetType is called on it first.
        switch (o.GetType().Name)
        {
            case "SqlBinary": return ((SqlBinary)o).IsNull;
            case "SqlBoolean": return ((SqlBoolean)o).IsNull;
            case "SqlByte": return ((SqlByte)o).IsNull;
            case "SqlBytes": return ((SqlBytes)o).IsNull;
            case "SqlChars": return ((SqlChars)o).IsNull;
            case "SqlDateTime": return ((SqlDateTime)o).IsNull;
            case "SqlDecimal": return ((SqlDecimal)o).IsNull;
            case "SqlDouble": return ((SqlDouble)o).IsNull;
            case "SqlGuid": return ((SqlGuid)o).IsNull;
            case "SqlInt16": return ((SqlInt16)o).IsNull;
            case "SqlInt32": return ((SqlInt32)o).IsNull;
            case "SqlInt64": return ((SqlInt64)o).IsNull;
            case "SqlMoney": return ((SqlMoney)o).IsNull;
            case "SqlSingle": return ((SqlSingle)o).IsNull;
            case "SqlString": return ((SqlString)o).IsNull;
            case "SqlXml": return ((SqlXml)o).IsNull;
            // DBNull has no value at all, so it always counts as null.
            case "DBNull": return true;
            default:
                {
                    // Any type outside this set, including plain .NET values such as Int32, lands
                    // here and throws.
                    throw new Exception(String.Format("Object of type {0:G} is not a recognised SQL type", o.GetType().Name));
                }
        }
    }


    // convenience function for converting object types to equivalent sql types
    // if input is a .NET type, return equivalent Sql type

    internal static object GetSqlValue(object o)
    {
        // in C# 'null' not always cast correctly, so do this explicitly

        if (o == null) return SqlByte.Null;

        // A null slot has already returned SqlByte.Null above, so every empty slot reads back as a
        // null SqlByte. Example: Int32 12 comes back as SqlInt32 12, and a decimal that came in as
        // SqlMoney comes back as SqlDecimal, because only the plain value was kept.
        switch (o.GetType().Name)
        {
            case "Boolean": return new SqlBoolean((bool)o);
            case "Byte": return new SqlByte((byte)o);
            case "DateTime": return new SqlDateTime((DateTime)o);
            case "Decimal": return new SqlDecimal((decimal)o);
            case "Double": return new SqlDouble((double)o);
            case "Guid": return new SqlGuid((Guid)o);
            case "Int16": return new SqlInt16((Int16)o);
            case "Int32": return new SqlInt32((Int32)o);
            case "Int64": return new SqlInt64((Int64)o);
            case "Single": return new SqlSingle((Single)o);
            case "String": return new SqlString((String)o);
            case "Byte[]": return new SqlBinary((byte[])o);
            case "Char[]": return new SqlChars((char[])o);
            default:
                {
                    // Only the types that write can store are mapped. Any other type held in a
                    // slot throws here.
                    throw new Exception(String.Format("Object of type {0:G} has no equivalent SQL type", o.GetType().Name));
                }
        }
    }


    // ----------------------------------------

    // convenience function for converting sql basic types to equivalent object types

    public static object GetValue(object o)
    {
        // IsNull runs first, so a null SqlTypes value never reaches a .Value getter, which would
        // throw SqlNullValueException. It also rejects unrecognised types before the switch.
        if (IsNull(o)) return null;

        switch (o.GetType().Name)
        {
            case "SqlBinary": return ((SqlBinary)o).Value;
            case "SqlBoolean": return ((SqlBoolean)o).Value;
            case "SqlByte": return ((SqlByte)o).Value;
            // SqlBinary, SqlBytes and SqlChars yield arrays, which come back as SqlBinary and
            // SqlChars.
            case "SqlBytes": return ((SqlBytes)o).Value;
            case "SqlChars": return ((SqlChars)o).Value;
            // Plain DateTime, decimal, double, Guid and integer values come out of these cases,
            // matching the type names that write, parse and GetSqlValue handle.
            case "SqlDateTime": return ((SqlDateTime)o).Value;
            case "SqlDecimal": return ((SqlDecimal)o).Value;
            case "SqlDouble": return ((SqlDouble)o).Value;
            case "SqlGuid": return ((SqlGuid)o).Value;
            case "SqlInt16": return ((SqlInt16)o).Value;
            case "SqlInt32": return ((SqlInt32)o).Value;
            case "SqlInt64": return ((SqlInt64)o).Value;
            // SqlMoney yields a decimal, so afterwards the slot holds Decimal and reads back as
            // SqlDecimal.
            case "SqlMoney": return ((SqlMoney)o).Value;
            case "SqlSingle": return ((SqlSingle)o).Value;
            case "SqlString": return ((SqlString)o).Value;
            // SqlXml yields its XML as a string, so the slot holds String.
            case "SqlXml": return ((SqlXml)o).Value;
            case "DBNull": return null;
            default:
                {
                    throw new Exception(String.Format("Object of type {0:G} is not a recognised SQL type", o.GetType().Name));
                }
        }
    }


    // convenience functions for converting an input Sql object
    // to a specific Sql type

    public static SqlDouble GetDouble(object o)
    {
        // Converts any listed type with the SqlTypes conversion methods, and a null input gives
        // SqlDouble.Null. A SqlString is parsed, and it throws if the text is not a number.
        switch (o.GetType().Name)
        {
            case "SqlBoolean": return ((SqlBoolean)o).ToSqlDouble();
            case "SqlByte": return ((SqlByte)o).ToSqlDouble();
            case "SqlDecimal": return ((SqlDecimal)o).ToSqlDouble();
            case "SqlDouble": return (SqlDouble)o;
            case "SqlInt16": return ((SqlInt16)o).ToSqlDouble();
            case "SqlInt32": return ((SqlInt32)o).ToSqlDouble();
            case "SqlInt64": return ((SqlInt64)o).ToSqlDouble();
            case "SqlMoney": return ((SqlMoney)o).ToSqlDouble();
            case "SqlSingle": return ((SqlSingle)o).ToSqlDouble();
            case "SqlString": return ((SqlString)o).ToSqlDouble();
            default:
                {
                    throw new Exception(String.Format("Numeric SQL type expected - got {0:G}", o.GetType().Name));
                }
        }
    }


    /// <summary>
    /// Conversions from the wider types (SqlInt64, SqlDecimal, SqlDouble, SqlSingle, SqlMoney)
    /// throw OverflowException when the value lies outside the Int32 range.
    /// </summary>
    public static SqlInt32 GetInt(object o)
    {
        switch (o.GetType().Name)
        {
            case "SqlBoolean": return ((SqlBoolean)o).ToSqlInt32();
            case "SqlByte": return ((SqlByte)o).ToSqlInt32();
            case "SqlDecimal": return ((SqlDecimal)o).ToSqlInt32();
            case "SqlDouble": return ((SqlDouble)o).ToSqlInt32();
            case "SqlInt16": return ((SqlInt16)o).ToSqlInt32();
            case "SqlInt32": return (SqlInt32)o;
            case "SqlInt64": return ((SqlInt64)o).ToSqlInt32();
            case "SqlMoney": return ((SqlMoney)o).ToSqlInt32();
            case "SqlSingle": return ((SqlSingle)o).ToSqlInt32();
            case "SqlString": return ((SqlString)o).ToSqlInt32();
            default:
                {
                    throw new Exception(String.Format("Numeric SQL type expected - got {0:G}", o.GetType().Name));
                }
        }
    }


    /// <summary>
    /// Numeric inputs convert to true when nonzero and to false when zero. A SqlString is parsed
    /// and throws if it does not hold a valid boolean form.
    /// </summary>
    public static SqlBoolean GetBoolean(object o)
    {
        switch (o.GetType().Name)
        {
            case "SqlBoolean": return (SqlBoolean)o;
            case "SqlByte": return ((SqlByte)o).ToSqlBoolean();
            case "SqlDecimal": return ((SqlDecimal)o).ToSqlBoolean();
            case "SqlDouble": return ((SqlDouble)o).ToSqlBoolean();
            case "SqlInt16": return ((SqlInt16)o).ToSqlBoolean();
            case "SqlInt32": return ((SqlInt32)o).ToSqlBoolean();
            case "SqlInt64": return ((SqlInt64)o).ToSqlBoolean();
            case "SqlMoney": return ((SqlMoney)o).ToSqlBoolean();
            case "SqlSingle": return ((SqlSingle)o).ToSqlBoolean();
            case "SqlString": return ((SqlString)o).ToSqlBoolean();
            default:
                {
                    throw new Exception(String.Format("Boolean or numeric SQL type expected - got {0:G}", o.GetType().Name));
                }
        }
    }

    /// <summary>
    /// Accepts only SqlDateTime. No other type, not even SqlString, is converted.
    /// </summary>
    public static SqlDateTime GetDateTime(object o)
    {
        switch (o.GetType().Name)
        {
            case "SqlDateTime": return (SqlDateTime)o;
            default:
                {
                    throw new Exception(String.Format("SqlDateTime type expected - got {0:G}", o.GetType().Name));
                }
        }
    }
}


/// <summary>
/// Format.UserDefined makes SQL Server store the value through Write and Read. MaxByteSize caps
/// that serialized form at 8000 bytes, and all slot tags and data together must fit within it.
/// </summary>
[Microsoft.SqlServer.Server.SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public struct SqlPair : INullable, IBinarySerialize
{
    /// <summary>
    /// Holds a plain .NET value, never a SqlTypes wrapper, or null for an empty slot. Its runtime
    /// type also decides how assign_s parses text into it.
    /// </summary>
    private Object value1;
    private Object value2;

    /// <summary>
    /// Each argument must be a SqlTypes value or DBNull, since GetValue throws for anything else.
    /// </summary>
    public SqlPair(object v1, object v2)
    {
        value1 = Tuples.GetValue(v1);
        value2 = Tuples.GetValue(v2);
    }

    /// <summary>
    /// With OnNullCall false, SQL Server does not invoke the method when an argument is NULL. Both
    /// slots are replaced, and their new types guide later text parsing.
    /// </summary>
    [SqlMethod(IsMutator = true, OnNullCall = false)]
    public void Assign(object v1, object v2)
    {
        value1 = Tuples.GetValue(v1);
        value2 = Tuples.GetValue(v2);
    }

    // used for constructors, and for changing existing values (e.g. hashtable)

    [SqlMethod(IsMutator = true, OnNullCall = false)]
    public void assign_s(string s)
    {
        // Example: with slots holding Int32 and String, "5,abc" sets Int32 5 and "abc". Both "5"
        // and "5,a,b" have the wrong piece count and fail.
        try
        {
            // There is no quoting or escaping, so a string value that contains a comma cannot be
            // expressed in this text form.
            String[] components = s.Split(',');

            // The bare exception only routes control to the catch below, which reports the input.
            if (components.Length != 2) throw new Exception();

            // Each piece is converted to the type its slot currently holds. If the second piece
            // fails, the first slot keeps its new value.
            value1 = Tuples.parse(components[0], value1);
            value2 = Tuples.parse(components[1], value2);
        }
        catch (Exception)
        {
            // Any failure, whether a wrong piece count, FormatException or OverflowException, is
            // reported as this one ArgumentException naming the whole input.
            throw new ArgumentException("Cannot parse supplied argument '" + s + "' as two valid Sql types");
        }
    }

    // this is overloaded so that all supplied Values are cast into SqlTypes

    public object FirstValue
    {
        // The getter rewraps the stored value as a SqlTypes value, and an empty slot reads as
        // SqlByte.Null.
        get { return Tuples.GetSqlValue(value1); }
        // The setter expects a SqlTypes value or DBNull and stores the unwrapped plain value.
        set { this.value1 = Tuples.GetValue(value); }
    }

    public object SecondValue
    {
        get { return Tuples.GetSqlValue(value2); }
        set { this.value2 = Tuples.GetValue(value); }
    }

    // necessary for output of http queries

    public override string ToString()
    {
        // A null slot prints as nothing, so a pair with an empty first slot and Int32 5 prints as
        // ", 5". Other values use their own ToString, so dates and decimals follow the current
        // culture.
        return value1 + ", " + value2;
    }

    /// <summary>
    /// True only when every slot is empty. A pair with one empty slot is not null.
    /// </summary>
    public bool IsNull
    {
        get { return ((value1 == null) && (value2 == null)); }
    }

    public bool v1IsNull
    {
        get { return value1 == null; }
    }

    public bool v2IsNull
    {
        get { return value2 == null; }
    }

    /// <summary>
    /// SqlByte.Null passes through GetValue as null, so every slot of the result is empty and
    /// IsNull is true.
    /// </summary>
    public static SqlPair Null
    {
        get { return new SqlPair(SqlByte.Null, SqlByte.Null); }
    }

    /// <summary>
    /// SQL Server calls this to convert text to the type. The new struct starts with null slots, so
    /// assign_s keeps each piece as a string: "1,2" gives the strings "1" and "2", not integers.
    /// </summary>
    [SqlMethod(OnNullCall = false)]
    public static SqlPair Parse(SqlString s)
    {
        if (s.IsNull)
            return Null;

        SqlPair u = new SqlPair();
        u.assign_s(s.Value);
        return u;
    }

    /// <summary>
    /// The slot order here fixes the binary layout, and Read must take the slots in the same order.
    /// </summary>
    public void Write(System.IO.BinaryWriter w)
    {
        Tuples.write(w, value1);
        Tuples.write(w, value2);
    }

    public void Read(System.IO.BinaryReader r)
    {
        value1 = Tuples.ReadValue(r);
        value2 = Tuples.ReadValue(r);
    }
}



/// <summary>
/// Same design as SqlPair with three slots. Text input needs exactly three comma-separated pieces.
/// </summary>
[Microsoft.SqlServer.Server.SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public struct SqlTriple : INullable, IBinarySerialize
{
    private Object value1;
    private Object value2;
    private Object value3;

    public SqlTriple(object v1, object v2, object v3)
    {
        value1 = Tuples.GetValue(v1);
        value2 = Tuples.GetValue(v2);
        value3 = Tuples.GetValue(v3);
    }

    [SqlMethod(IsMutator = true, OnNullCall = false)]
    public void Assign(object v1, object v2, object v3)
    {
        value1 = Tuples.GetValue(v1);
        value2 = Tuples.GetValue(v2);
        value3 = Tuples.GetValue(v3);
    }

    // used for constructors, and for changing existing values (e.g. hashtable)

    [SqlMethod(IsMutator = true, OnNullCall = false)]
    public void assign_s(string s)
    {
        try
        {
            String[] components = s.Split(',');

            // Example: "1,2" splits into two pieces and "1,2,3,4" into four, so both fail here.
            if (components.Length != 3) throw new Exception();

            value1 = Tuples.parse(components[0], value1);
            value2 = Tuples.parse(components[1], value2);
            value3 = Tuples.parse(components[2], value3);
        }
        catch (Exception)
        {
            throw new ArgumentException("Cannot parse supplied argument '" + s + "' as three valid Sql types");
        }
    }

    // this is overloaded so that all supplied Values are cast into SqlTypes

    public object FirstValue
    {
        get { return Tuples.GetSqlValue(value1); }
        set { this.value1 = Tuples.GetValue(value); }
    }

    public object SecondValue
    {
        get { return Tuples.GetSqlValue(value2); }
        set { this.value2 = Tuples.GetValue(value); }
    }

    public object ThirdValue
    {
        get { return Tuples.GetSqlValue(value3); }
        set { this.value3 = Tuples.GetValue(value); }
    }

    // necessary for output of http queries

    public override string ToString()
    {
        // Empty slots print as nothing, so slots null, Int32 2, null print as ", 2, ".
        return value1 + ", " + value2 + ", " + value3;
    }

    public bool IsNull
    {
        // Null only when all three slots are empty.
        get { return ((value1 == null) && (value2 == null) && (value3 == null)); }
    }

    public bool v1IsNull
    {
        get { return value1 == null; }
    }

    public bool v2IsNull
    {
        get { return value2 == null; }
    }
    public bool v3IsNull
    {
        get { return value3 == null; }
    }

    public static SqlTriple Null
    {
        get { return new SqlTriple(SqlByte.Null, SqlByte.Null, SqlByte.Null); }
    }

    [SqlMethod(OnNullCall = false)]
    public static SqlTriple Parse(SqlString s)
    {
        if (s.IsNull)
            return Null;

        // Default struct slots are null, so every parsed piece stays a string.
        SqlTriple u = new SqlTriple();
        u.assign_s(s.Value);
        return u;
    }

    /// <summary>
    /// Three tagged slots in a row, so three Int32 values take 30 bytes.
    /// </summary>
    public void Write(System.IO.BinaryWriter w)
    {
        Tuples.write(w, value1);
        Tuples.write(w, value2);
        Tuples.write(w, value3);
    }

    public void Read(System.IO.BinaryReader r)
    {
        value1 = Tuples.ReadValue(r);
        value2 = Tuples.ReadValue(r);
        value3 = Tuples.ReadValue(r);
    }
}



/// <summary>
/// SqlPair's design with four slots.
/// </summary>
[Microsoft.SqlServer.Server.SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public struct SqlQuad : INullable, IBinarySerialize
{
    private Object value1;
    private Object value2;
    private Object value3;
    private Object value4;

    public SqlQuad(object v1, object v2, object v3, object v4)
    {
        value1 = Tuples.GetValue(v1);
        value2 = Tuples.GetValue(v2);
        value3 = Tuples.GetValue(v3);
        value4 = Tuples.GetValue(v4);
    }

    [SqlMethod(IsMutator = true, OnNullCall = false)]
    public void Assign(object v1, object v2, object v3, object v4)
    {
        value1 = Tuples.GetValue(v1);
        value2 = Tuples.GetValue(v2);
        value3 = Tuples.GetValue(v3);
        value4 = Tuples.GetValue(v4);

    }

    // used for constructors, and for changing existing values (e.g. hashtable)

    [SqlMethod(IsMutator = true, OnNullCall = false)]
    public void assign_s(string s)
    {
        try
        {
            String[] components = s.Split(',');

            // The count check runs before any slot changes, so a wrong count leaves the tuple as
            // it was.
            if (components.Length != 4) throw new Exception();

            value1 = Tuples.parse(components[0], value1);
            value2 = Tuples.parse(components[1], value2);
            value3 = Tuples.parse(components[2], value3);
            value4 = Tuples.parse(components[3], value4);
        }
        catch (Exception)
        {
            throw new ArgumentException("Cannot parse supplied argument '" + s + "' as four valid Sql types");
        }
    }

    // this is overloaded so that all supplied Values are cast into SqlTypes

    public object FirstValue
    {
        get { return Tuples.GetSqlValue(value1); }
        set { this.value1 = Tuples.GetValue(value); }
    }

    public object SecondValue
    {
        get { return Tuples.GetSqlValue(value2); }
        set { this.value2 = Tuples.GetValue(value); }
    }

    public object ThirdValue
    {
        get { return Tuples.GetSqlValue(value3); }
        set { this.value3 = Tuples.GetValue(value); }
    }

    public object FourthValue
    {
        get { return Tuples.GetSqlValue(value4); }
        set { this.value4 = Tuples.GetValue(value); }
    }

    // necessary for output of http queries

    public override string ToString()
    {
        return value1 + ", " + value2 + ", " + value3 + ", " + value4;
    }

    public bool IsNull
    {
        // Null only when all four slots are empty. A single filled slot makes the quad non-null.
        get { return ((value1 == null) && (value2 == null) && (value3 == null) && (value4 == null)); }
    }

    public bool v1IsNull
    {
        get { return value1 == null; }
    }

    public bool v2IsNull
    {
        get { return value2 == null; }
    }
    public bool v3IsNull
    {
        get { return value3 == null; }
    }
    public bool v4IsNull
    {
        get { return value4 == null; }
    }

    public static SqlQuad Null
    {
        get { return new SqlQuad(SqlByte.Null, SqlByte.Null, SqlByte.Null, SqlByte.Null); }
    }

    [SqlMethod(OnNullCall = false)]
    public static SqlQuad Parse(SqlString s)
    {
        if (s.IsNull)
            return Null;

        SqlQuad u = new SqlQuad();
        u.assign_s(s.Value);
        return u;
    }

    /// <summary>
    /// The layout order must match Read below, first slot to fourth.
    /// </summary>
    public void Write(System.IO.BinaryWriter w)
    {
        Tuples.write(w, value1);
        Tuples.write(w, value2);
        Tuples.write(w, value3);
        Tuples.write(w, value4);
    }

    public void Read(System.IO.BinaryReader r)
    {
        value1 = Tuples.ReadValue(r);
        value2 = Tuples.ReadValue(r);
        value3 = Tuples.ReadValue(r);
        value4 = Tuples.ReadValue(r);
    }
}



/// <summary>
/// SqlPair's design with five slots. All five tagged slots share the same 8000-byte cap.
/// </summary>
[Microsoft.SqlServer.Server.SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public struct SqlQuintuple : INullable, IBinarySerialize
{
    private Object value1;
    private Object value2;
    private Object value3;
    private Object value4;
    private Object value5;

    public SqlQuintuple(object v1, object v2, object v3, object v4, object v5)
    {
        value1 = Tuples.GetValue(v1);
        value2 = Tuples.GetValue(v2);
        value3 = Tuples.GetValue(v3);
        value4 = Tuples.GetValue(v4);
        value5 = Tuples.GetValue(v5);
    }

    [SqlMethod(IsMutator = true, OnNullCall = false)]
    public void Assign(object v1, object v2, object v3, object v4, object v5)
    {
        value1 = Tuples.GetValue(v1);
        value2 = Tuples.GetValue(v2);
        value3 = Tuples.GetValue(v3);
        value4 = Tuples.GetValue(v4);
        value5 = Tuples.GetValue(v5);
    }

    // used for constructors, and for changing existing values (e.g. hashtable)

    [SqlMethod(IsMutator = true, OnNullCall = false)]
    public void assign_s(string s)
    {
        try
        {
            String[] components = s.Split(',');

            if (components.Length != 5) throw new Exception();

            value1 = Tuples.parse(components[0], value1);
            value2 = Tuples.parse(components[1], value2);
            value3 = Tuples.parse(components[2], value3);
            value4 = Tuples.parse(components[3], value4);
            // Slots are parsed first to fifth, so a bad fourth piece leaves slots one to three
            // already changed.
            value5 = Tuples.parse(components[4], value5);
        }
        catch (Exception)
        {
            throw new ArgumentException("Cannot parse supplied argument '" + s + "' as five valid Sql types");
        }
    }

    // this is overloaded so that all supplied Values are cast into SqlTypes

    public object FirstValue
    {
        get { return Tuples.GetSqlValue(value1); }
        set { this.value1 = Tuples.GetValue(value); }
    }

    public object SecondValue
    {
        get { return Tuples.GetSqlValue(value2); }
        set { this.value2 = Tuples.GetValue(value); }
    }

    public object ThirdValue
    {
        get { return Tuples.GetSqlValue(value3); }
        set { this.value3 = Tuples.GetValue(value); }
    }

    public object FourthValue
    {
        get { return Tuples.GetSqlValue(value4); }
        set { this.value4 = Tuples.GetValue(value); }
    }

    public object FifthValue
    {
        get { return Tuples.GetSqlValue(value5); }
        set { this.value5 = Tuples.GetValue(value); }
    }

    // necessary for output of http queries

    public override string ToString()
    {
        return value1 + ", " + value2 + ", " + value3 + ", " + value4 + ", " + value5;
    }

    public bool IsNull
    {
        get { return ((value1 == null) && (value2 == null) && (value3 == null) && (value4 == null) && (value5 == null)); }
    }

    public bool v1IsNull
    {
        get { return value1 == null; }
    }

    public bool v2IsNull
    {
        get { return value2 == null; }
    }
    public bool v3IsNull
    {
        get { return value3 == null; }
    }
    public bool v4IsNull
    {
        get { return value4 == null; }
    }
    public bool v5IsNull
    {
        get { return value5 == null; }
    }

    public static SqlQuintuple Null
    {
        // Each SqlByte.Null becomes an empty slot through GetValue, so the result reports IsNull
        // as true.
        get { return new SqlQuintuple(SqlByte.Null, SqlByte.Null, SqlByte.Null, SqlByte.Null, SqlByte.Null); }
    }

    [SqlMethod(OnNullCall = false)]
    public static SqlQuintuple Parse(SqlString s)
    {
        if (s.IsNull)
            return Null;

        SqlQuintuple u = new SqlQuintuple();
        // Starting from null slots, each of the five pieces stays a string.
        u.assign_s(s.Value);
        return u;
    }

    public void Write(System.IO.BinaryWriter w)
    {
        Tuples.write(w, value1);
        Tuples.write(w, value2);
        Tuples.write(w, value3);
        Tuples.write(w, value4);
        Tuples.write(w, value5);
    }

    public void Read(System.IO.BinaryReader r)
    {
        value1 = Tuples.ReadValue(r);
        value2 = Tuples.ReadValue(r);
        value3 = Tuples.ReadValue(r);
        value4 = Tuples.ReadValue(r);
        // Reads five tags in the order Write emitted them. Reading fewer would leave the next
        // slot's tag unread.
        value5 = Tuples.ReadValue(r);
    }
}

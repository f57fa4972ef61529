// SqlHost: does SQL Server's part for the ScientificComputing CLR assembly, so that its types,
// functions, table functions and aggregates can be run from the command line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.SqlServer.Server;

public static class SqlHost
{
    static readonly Assembly Library = Assembly.Load("ScientificComputing");

    public static int Main(string[] args)
    {
        try
        {
            return Run(args, Console.In, Console.Out);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    /// <summary>Runs one verb; an error is thrown with the library's own message.</summary>
    public static int Run(string[] args, TextReader input, TextWriter output)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        if (args.Length < 2)
            throw new ArgumentException("usage: type|static|function|table|aggregate NAME [ARG...]");
        string[] rest = args.Skip(2).ToArray();
        try
        {
            switch (args[0])
            {
                case "type": RunType(FindType(args[1]), rest, input, output); break;
                case "static": output.WriteLine(Text(Call(FindType(args[1]), null, rest[0], rest.Skip(1).ToArray()))); break;
                case "function": output.WriteLine(Text(Invoke(FindFunction(args[1], rest.Length), null, rest))); break;
                case "table": RunTable(FindFunction(args[1], rest.Length), rest, output); break;
                case "aggregate": RunAggregate(FindType(args[1]), input, output); break;
                default: throw new ArgumentException("unknown verb " + args[0]);
            }
        }
        catch (TargetInvocationException e)
        {
            Exception inner = e;
            while (inner is TargetInvocationException && inner.InnerException != null) inner = inner.InnerException;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(inner).Throw();
        }
        return 0;
    }

    static Type FindType(string name)
    {
        Type[] found = Library.GetTypes().Where(t => t.Name == name && t.IsPublic).ToArray();
        if (found.Length == 0) throw new ArgumentException("no type " + name);
        return found[0];
    }

    static MethodInfo FindFunction(string name, int argCount)
    {
        string cls = null;
        int dot = name.LastIndexOf('.');
        if (dot > 0) { cls = name.Substring(0, dot); name = name.Substring(dot + 1); }
        MethodInfo[] found = Library.GetTypes()
            .Where(t => cls == null || t.Name == cls)
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .Where(m => m.Name == name && m.GetCustomAttribute<SqlFunctionAttribute>() != null)
            .Where(m => m.GetParameters().Length == argCount).ToArray();
        if (found.Length == 0) throw new ArgumentException("no function " + name + " taking " + argCount + " arguments");
        if (found.Length > 1) throw new ArgumentException("function " + name + " stands in several classes; name it as Class.Method");
        return found[0];
    }

    // ---- the verbs

    static void RunType(Type type, string[] args, TextReader input, TextWriter output)
    {
        object parsed = Parse(type, args[0]);
        if (IsNull(parsed))
        {
            output.WriteLine("NULL");
            return;
        }
        object stored = Store(parsed);
        if (args.Length == 1)
        {
            output.WriteLine(Text(Load(type, stored)));
            return;
        }
        string member = args[1];
        string[] callArgs = args.Skip(2).ToArray();
        PropertyInfo property = type.GetProperty(member, BindingFlags.Public | BindingFlags.Instance);
        if (property != null && callArgs.Length == 0)
        {
            object value = Load(type, stored);
            output.WriteLine(Text(property.GetValue(value)));
            return;
        }
        MethodInfo rowMethod = Methods(type, member, BindingFlags.Instance).FirstOrDefault(m => m.GetParameters().Length > 0);
        if (callArgs.Length == 0 && rowMethod != null && !Methods(type, member, BindingFlags.Instance).Any(m => m.GetParameters().Length == 0))
        {
            // One call per line of input, each on the value loaded afresh from its stored bytes.
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim() == "") continue;
                object value = Load(type, stored);
                output.WriteLine(Text(CallOn(value, rowMethod, Split(line, rowMethod.GetParameters().Length), out _)));
            }
            return;
        }
        object target = Load(type, stored);
        object result = Call(type, target, member, callArgs, out bool mutated);
        output.WriteLine(Text(mutated ? Load(type, Store(target)) : result));
    }

    static void RunTable(MethodInfo function, string[] args, TextWriter output)
    {
        SqlFunctionAttribute attribute = function.GetCustomAttribute<SqlFunctionAttribute>();
        MethodInfo fill = function.DeclaringType.GetMethod(attribute.FillRowMethodName,
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        IEnumerable rows = (IEnumerable)Invoke(function, null, args);
        if (rows == null) return;
        foreach (object item in rows)
        {
            object[] columns = new object[fill.GetParameters().Length];
            columns[0] = item;
            fill.Invoke(null, columns);
            output.WriteLine(string.Join("\t", columns.Skip(1).Select(Text)));
        }
    }

    static void RunAggregate(Type type, TextReader input, TextWriter output)
    {
        MethodInfo accumulate = type.GetMethod("Accumulate");
        int columns = accumulate.GetParameters().Length;
        List<string> rows = new List<string>();
        string line;
        while ((line = input.ReadLine()) != null)
            if (line.Trim() != "") rows.Add(line);

        // Like a parallel plan: two instances, each with half of the rows, stored, loaded and merged.
        int parts = rows.Count < 2 ? 1 : 2;
        object[] instances = new object[parts];
        for (int i = 0; i < parts; i++)
        {
            instances[i] = Activator.CreateInstance(type);
            type.GetMethod("Init").Invoke(instances[i], null);
        }
        for (int r = 0; r < rows.Count; r++)
        {
            object target = instances[parts == 1 || r < rows.Count / 2 ? 0 : 1];
            Invoke(accumulate, target, Split(rows[r], columns));
        }
        for (int i = 0; i < parts; i++)
            instances[i] = Load(type, Store(instances[i]));
        if (parts == 2)
            type.GetMethod("Merge").Invoke(instances[0], new[] { instances[1] });
        output.WriteLine(Text(type.GetMethod("Terminate").Invoke(instances[0], null)));
    }

    // ---- calls

    static IEnumerable<MethodInfo> Methods(Type type, string name, BindingFlags kind)
    {
        return type.GetMethods(BindingFlags.Public | kind).Where(m => m.Name == name);
    }

    static object Call(Type type, object target, string member, string[] args)
    {
        return Call(type, target, member, args, out _);
    }

    static object Call(Type type, object target, string member, string[] args, out bool mutated)
    {
        BindingFlags kind = target == null ? BindingFlags.Static : BindingFlags.Instance;
        if (args.Length == 0)
        {
            PropertyInfo property = type.GetProperty(member, BindingFlags.Public | kind);
            if (property != null)
            {
                mutated = false;
                return property.GetValue(target);
            }
        }
        MethodInfo method = Methods(type, member, kind).FirstOrDefault(m => m.GetParameters().Length == args.Length);
        if (method == null) throw new ArgumentException("no member " + member + " of " + type.Name + " taking " + args.Length + " arguments");
        return CallOn(target, method, args, out mutated);
    }

    static object CallOn(object target, MethodInfo method, string[] args, out bool mutated)
    {
        SqlMethodAttribute attribute = method.GetCustomAttribute<SqlMethodAttribute>();
        mutated = attribute != null && attribute.IsMutator;
        object[] values = Convert(method.GetParameters(), args);
        // SQL Server gives NULL without a call for a NULL argument where OnNullCall is false.
        if (attribute != null && !attribute.OnNullCall && values.Any(IsNull)) return null;
        return Invoke(method, target, values);
    }

    static object Invoke(MethodInfo method, object target, string[] args)
    {
        return Invoke(method, target, Convert(method.GetParameters(), args));
    }

    /// <summary>As SQL Server does, a NULL for a parameter of a .NET value type is refused.</summary>
    static object Invoke(MethodInfo method, object target, object[] values)
    {
        ParameterInfo refused = method.GetParameters().FirstOrDefault(p => values[p.Position] == null
            && p.ParameterType.IsValueType && Nullable.GetUnderlyingType(p.ParameterType) == null);
        if (refused != null)
            throw new ArgumentException(string.Format("'{0}.{1}' failed because parameter {2} ({3}) is not allowed to be null.",
                method.DeclaringType.Name, method.Name, refused.Position + 1, refused.Name));
        return method.Invoke(target, values);
    }

    // ---- values

    static string[] Split(string line, int columns)
    {
        return line.Split(new[] { ',' }, Math.Max(columns, 1));
    }

    static object[] Convert(ParameterInfo[] parameters, string[] args)
    {
        if (args.Length < parameters.Length)
            throw new ArgumentException("'" + string.Join(",", args) + "' gives " + args.Length + " values where " + parameters.Length + " are taken");
        return parameters.Select((p, i) => ConvertText(p.ParameterType, args[i])).ToArray();
    }

    static object ConvertText(Type type, string text)
    {
        if (type.IsByRef) type = type.GetElementType();
        bool isNull = text == "NULL";
        if (type == typeof(object))
        {
            if (isNull) return DBNull.Value;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int whole)) return new SqlInt32(whole);
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) return new SqlDouble(number);
            return new SqlString(text);
        }
        if (typeof(INullable).IsAssignableFrom(type) && type.Namespace == "System.Data.SqlTypes")
        {
            if (isNull) return type.GetField("Null", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            if (type == typeof(SqlString)) return new SqlString(text);
            return type.GetMethod("Parse", new[] { typeof(string) }).Invoke(null, new object[] { text });
        }
        if (type.GetCustomAttribute<SqlUserDefinedTypeAttribute>() != null)
            return Parse(type, isNull ? null : text);
        if (isNull) return null;
        Type underlying = Nullable.GetUnderlyingType(type) ?? type;
        return System.Convert.ChangeType(text, underlying, CultureInfo.InvariantCulture);
    }

    static object Parse(Type udt, string text)
    {
        if (text == null || text == "NULL")
            return udt.GetProperty("Null", BindingFlags.Public | BindingFlags.Static).GetValue(null);
        return udt.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, new[] { typeof(SqlString) })
            .Invoke(null, new object[] { new SqlString(text) });
    }

    static bool IsNull(object value)
    {
        return value == null || value is DBNull || (value is INullable n && n.IsNull);
    }

    static string Text(object value)
    {
        return IsNull(value) ? "NULL" : System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    // ---- storage: a Format.UserDefined value goes through Write and Read, a Format.Native value is copied

    static bool UserDefined(Type type, out int maxByteSize)
    {
        SqlUserDefinedTypeAttribute udt = type.GetCustomAttribute<SqlUserDefinedTypeAttribute>();
        SqlUserDefinedAggregateAttribute uda = type.GetCustomAttribute<SqlUserDefinedAggregateAttribute>();
        Format format = udt != null ? udt.Format : uda.Format;
        maxByteSize = udt != null ? udt.MaxByteSize : uda.MaxByteSize;
        return format == Format.UserDefined;
    }

    static object Store(object value)
    {
        Type type = value.GetType();
        if (!UserDefined(type, out int maxByteSize))
            return CopyOf(value);
        MemoryStream stream = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(stream))
            ((IBinarySerialize)value).Write(writer);
        byte[] bytes = stream.ToArray();
        if (maxByteSize > 0 && bytes.Length > maxByteSize)
            throw new InvalidOperationException(type.Name + " wrote " + bytes.Length + " bytes, more than its MaxByteSize of " + maxByteSize);
        return bytes;
    }

    static object Load(Type type, object stored)
    {
        if (!UserDefined(type, out _))
            return CopyOf(stored);
        object value = Activator.CreateInstance(type);
        using (BinaryReader reader = new BinaryReader(new MemoryStream((byte[])stored)))
            ((IBinarySerialize)value).Read(reader);
        return value;
    }

    static object CopyOf(object value)
    {
        // A boxed struct is copied by MemberwiseClone, which is what a Native value's bytes hold.
        return typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(value, null);
    }
}

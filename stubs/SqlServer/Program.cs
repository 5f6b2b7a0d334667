// Stand-in for Microsoft SQL Server: listens for TDS (as far as Mono's System.Data.SqlClient speaks it for this project) and
// hands every statement on to MariaDB through MySqlConnector. One MariaDB session per TDS connection, opened with the
// login's user, password and database, in sql_mode MSSQL, strict as SQL Server is. Nothing is answered from here: every result comes from MariaDB.
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

var settings = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "appsettings.txt"))
    .Where(l => l.Contains('=') && !l.StartsWith('#')).ToDictionary(l => l.Split('=', 2)[0].Trim(), l => l.Split('=', 2)[1].Trim());
var listen = IPEndPoint.Parse(Environment.GetEnvironmentVariable("SQLSTANDIN_LISTEN") ?? settings["listen"]);
var mariaDb = (Environment.GetEnvironmentVariable("SQLSTANDIN_MARIADB") ?? settings["mariadb"]).Split(':');
var listener = new TcpListener(listen);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on {listen}, MariaDB at {string.Join(':', mariaDb)}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client.GetStream(), mariaDb[0], int.Parse(mariaDb[1])).Run().ContinueWith(_ => client.Dispose()));
}

class TdsSession(Stream stream, string mariaHost, int mariaPort)
{
    const byte Reply = 0x04;
    MySqlConnection db;
    string database = "";
    /// <summary>SQL Server's SET FMTONLY ON: statements give their columns, no rows, and change nothing.</summary>
    bool formatOnly;
    static readonly Regex SessionOption = new(@"^\s*SET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\s*;", RegexOptions.IgnoreCase);

    public async Task Run()
    {
        try
        {
            while (true)
            {
                var (type, data) = ReadMessage();
                if (type == 0) break;
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: await Login(data); break;
                    case 0x01: await Batch(data); break;
                    case 0x03: await Rpc(data); break;
                    // Only acknowledged: messages are read one at a time, so a batch that was
                    // running has already finished when this arrives, whereas SQL Server stops it.
                    case 0x06: Send(new Tokens().Done(0xFD, 0x0020, 0)); break;
                }
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException) { }
        finally { db?.Dispose(); }
    }

    (byte, byte[]) ReadMessage()
    {
        var body = new MemoryStream();
        byte type = 0;
        while (true)
        {
            var header = new byte[8];
            if (!ReadFull(header)) return (0, null);
            type = header[0];
            var chunk = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFull(chunk)) return (0, null);
            body.Write(chunk);
            if ((header[1] & 0x01) != 0) return (type, body.ToArray());
        }
    }

    bool ReadFull(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
        return true;
    }

    void Send(Tokens tokens)
    {
        var data = tokens.ToArray();
        const int max = 4096 - 8;
        for (int offset = 0, id = 1; offset < data.Length || offset == 0; offset += max, id++)
        {
            int len = Math.Min(max, data.Length - offset);
            bool last = offset + len >= data.Length;
            stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, (byte)id, 0 });
            stream.Write(data, offset, len);
            if (last) break;
        }
        stream.Flush();
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator.
        var options = new (byte token, byte[] value)[]
        {
            (0, new byte[] { 9, 0, 0x05, 0x77, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 })
        };
        var t = new Tokens();
        int offset = options.Length * 5 + 1;
        foreach (var (token, value) in options)
        {
            t.Byte(token).UShortBE(offset).UShortBE(value.Length);
            offset += value.Length;
        }
        t.Byte(0xFF);
        foreach (var (_, value) in options) t.Bytes(value);
        Send(t);
    }

    async Task Login(byte[] d)
    {
        string Field(int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(d, at), length = BitConverter.ToUInt16(d, at + 2) * 2;
            var bytes = d.Skip(offset).Take(length).ToArray();
            if (password)
                for (int i = 0; i < bytes.Length; i++) { byte b = (byte)(bytes[i] ^ 0xA5); bytes[i] = (byte)((b << 4) | (b >> 4)); }
            return Encoding.Unicode.GetString(bytes);
        }
        string user = Field(40), password = Field(44, true);
        database = Field(68);
        var t = new Tokens();
        try
        {
            db = new MySqlConnection(new MySqlConnectionStringBuilder
            {
                Server = mariaHost, Port = (uint)mariaPort, UserID = user, Password = password, Database = database,
                AllowUserVariables = true, Pooling = false
            }.ConnectionString);
            await db.OpenAsync();
            await new MySqlCommand("SET SESSION sql_mode = 'MSSQL,STRICT_ALL_TABLES'", db).ExecuteNonQueryAsync();
            database = db.Database;
        }
        catch (MySqlException e)
        {
            db = null;
            Send(t.Error(18456, $"Login failed for user '{user}'. {e.Message}").Done(0xFD, 0x0002, 0));
            return;
        }
        var envDb = new Tokens().Byte(1).BVarChar(database).BVarChar("master").ToArray();
        t.Byte(0xE3).UShort(envDb.Length).Bytes(envDb);
        t.Byte(0xE3).UShort(8).Byte(7).Byte(5).Bytes(Tokens.Collation).Byte(0);
        var progName = "Microsoft SQL Server";
        t.Byte(0xAD).UShort(1 + 4 + 1 + progName.Length * 2 + 4).Byte(1).Bytes(new byte[] { 0x72, 0x09, 0x00, 0x02 })
            .BVarChar(progName).Bytes(new byte[] { 9, 0, 0x05, 0x77 });
        Send(t.Done(0xFD, 0, 0));
    }

    static int SkipAllHeaders(byte[] d) => BitConverter.ToInt32(d, 0);

    async Task Batch(byte[] d)
    {
        int start = SkipAllHeaders(d);
        string sql = Encoding.Unicode.GetString(d, start, d.Length - start);
        var t = new Tokens();
        // MariaDB has no such session options; SqlClient sends them before and after a procedure call, in batches of their own.
        for (Match m; (m = SessionOption.Match(sql)).Success; sql = sql[m.Length..]) SetOption(m);
        if (sql.Trim().Length > 0)
            await Execute(t, sql, new List<MySqlParameter>(), false);
        else
            t.Done(0xFD, 0, 0);
        Send(t);
    }

    void SetOption(Match option)
    {
        if (option.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase))
            formatOnly = option.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
    }

    async Task Rpc(byte[] d)
    {
        var r = new Reader(d, SkipAllHeaders(d));
        int nameLength = r.UShort();
        string proc = nameLength == 0xFFFF ? "#" + r.UShort() : r.Unicode(nameLength);
        r.UShort(); // option flags
        var parameters = new List<(string name, object value)>();
        while (r.Position < d.Length && d[r.Position] != 0x80 && d[r.Position] != 0xFF)
        {
            string name = r.Unicode(r.Byte());
            r.Byte(); // status flags
            parameters.Add((name, r.TypedValue()));
        }
        var t = new Tokens();
        string bare = proc.Split('.').Last().Trim('[', ']');
        // Of SQL Server's built-in procedures, only sp_executesql and sp_procedure_params_managed
        // are answered. sp_executesql is matched by name or by the numeric id checked beside it.
        // Any other id or name goes to MariaDB as a CALL of that name.
        if (proc == "#10" || bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            await Execute(t, (string)parameters[0].value, parameters.Skip(2).Select(p => Parameter(p.name, p.value)).ToList(), true);
        else if (bare.Equals("sp_procedure_params_managed", StringComparison.OrdinalIgnoreCase))
            await ProcedureParameters(t, (string)parameters.First(p => p.name == "@procedure_name").value);
        else
        {
            var named = parameters.Select((p, i) => Parameter(string.IsNullOrEmpty(p.name) ? "@p" + i : p.name, p.value)).ToList();
            await Execute(t, $"CALL [{bare}]({string.Join(", ", named.Select(p => p.ParameterName))})", named, true);
        }
        // The return status is always 0 and no output parameter values are sent back, unlike SQL
        // Server, which returns the procedure's RETURN value and its OUTPUT parameters.
        Send(t.Byte(0x79).Int(0).Done(0xFE, 0, 0));
    }

    static MySqlParameter Parameter(string name, object value) => new MySqlParameter(name, value ?? DBNull.Value);

    /// <summary>SQL Server's INFORMATION_SCHEMA is read from the stand-in's helper schema of the same views.</summary>
    static string Translate(string sql) => Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.", "mssql_schema.", RegexOptions.IgnoreCase);

    async Task Execute(Tokens t, string sql, List<MySqlParameter> parameters, bool inProc)
    {
        byte done = inProc ? (byte)0xFF : (byte)0xFD;
        try
        {
            // Under FMTONLY the statement runs in a transaction that is rolled back, and its rows are not sent.
            using var formatOnlyTransaction = formatOnly ? await db.BeginTransactionAsync() : null;
            using var cmd = new MySqlCommand(Translate(sql), db, formatOnlyTransaction);
            cmd.Parameters.AddRange(parameters.ToArray());
            using var reader = await cmd.ExecuteReaderAsync();
            bool anyResult = false;
            do
            {
                if (reader.FieldCount == 0) continue;
                anyResult = true;
                var schema = reader.GetColumnSchema();
                // BIT(1) is SQL Server's bit: a Boolean.
                var columns = schema.Select(c => new Column(c.ColumnName,
                    c.DataTypeName == "BIT" && c.ColumnSize == 1 ? typeof(bool) : c.DataType, (byte)(c.NumericScale ?? 0))).ToArray();
                var rows = new List<object[]>();
                while (!formatOnly && await reader.ReadAsync())
                {
                    var values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(values);
                }
                t.ResultSet(columns, rows).Done(done, 0x0011, rows.Count);
            } while (await reader.NextResultAsync());
            await reader.CloseAsync();
            t.Done(done, (ushort)((reader.RecordsAffected >= 0 && !anyResult ? 0x0010 : 0) | (inProc ? 1 : 0)), Math.Max(reader.RecordsAffected, 0));
        }
        catch (MySqlException e)
        {
            // Error numbers are MariaDB's plus 50000, with severity 16 and state 1 every time, not
            // the numbers SQL Server would raise for the same fault.
            t.Error(50000 + e.Number, e.Message).Done(done, 0x0002, 0);
        }
    }

    /// <summary>DeriveParameters: the procedure's parameters from MariaDB's information_schema.PARAMETERS.</summary>
    async Task ProcedureParameters(Tokens t, string procedure)
    {
        var columns = new[]
        {
            new Column("PARAMETER_NAME", typeof(string), 0), new Column("PARAMETER_TYPE", typeof(short), 0),
            new Column("DATA_TYPE", typeof(short), 0), new Column("CHARACTER_MAXIMUM_LENGTH", typeof(int), 0),
            new Column("NUMERIC_PRECISION", typeof(short), 0), new Column("NUMERIC_SCALE", typeof(short), 0),
            new Column("TYPE_NAME", typeof(string), 0)
        };
        var rows = new List<object[]>();
        // Like SQL Server, an existing procedure always lists its return value first.
        using (var exists = new MySqlCommand("SELECT COUNT(*) FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME = @name", db))
        {
            exists.Parameters.AddWithValue("@name", procedure.Trim('[', ']'));
            if (Convert.ToInt64(await exists.ExecuteScalarAsync()) > 0)
                rows.Add(new object[] { "@RETURN_VALUE", (short)4, (short)3, null, (short)10, (short)0, "int" });
        }
        using (var cmd = new MySqlCommand("SELECT PARAMETER_NAME, PARAMETER_MODE, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, " +
            "NUMERIC_SCALE FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name " +
            "AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION", db))
        {
            cmd.Parameters.AddWithValue("@name", procedure.Trim('[', ']'));
            using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                string type = reader.GetString(2).ToLowerInvariant();
                var (oleDb, name) = type switch
                {
                    "int" or "mediumint" => ((short)3, "int"), "bigint" => ((short)20, "bigint"), "smallint" => ((short)2, "smallint"),
                    "tinyint" => ((short)17, "tinyint"), "bit" => ((short)11, "bit"), "decimal" => ((short)131, "decimal"),
                    "double" or "float" => ((short)5, "float"), "datetime" or "date" or "timestamp" => ((short)135, "datetime"),
                    _ => ((short)202, "nvarchar")
                };
                string mode = reader.GetString(1);
                rows.Add(new object[]
                {
                    "@" + reader.GetString(0), (short)(mode == "INOUT" ? 2 : mode == "OUT" ? 3 : 1), oleDb,
                    reader.IsDBNull(3) ? null : (int)Math.Min(reader.GetInt64(3), 4000),
                    reader.IsDBNull(4) ? null : (short)reader.GetInt64(4), reader.IsDBNull(5) ? null : (short)reader.GetInt64(5), name
                });
            }
        }
        t.ResultSet(columns, rows).Done(0xFF, 0x0011, rows.Count);
    }
}

record Column(string Name, Type Type, byte Scale);

/// <summary>Reads RPC parameter values as SqlClient sends them.</summary>
class Reader(byte[] d, int position)
{
    public int Position => position;
    public byte Byte() => d[position++];
    public int UShort() { position += 2; return BitConverter.ToUInt16(d, position - 2); }
    int Int() { position += 4; return BitConverter.ToInt32(d, position - 4); }
    byte[] Take(int n) { position += n; return d[(position - n)..position]; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(Take(8));
        if (total == ulong.MaxValue) return null;
        var data = new MemoryStream();
        for (int chunk; (chunk = Int()) > 0;) data.Write(Take(chunk));
        return data.ToArray();
    }

    /// <summary>SQL Server's datetime: days since 1900-01-01, then 1/300 seconds.</summary>
    static DateTime DateTime8(byte[] v) =>
        new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddTicks(BitConverter.ToUInt32(v, 4) * 100000L / 3);

    public object TypedValue()
    {
        byte type = Byte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
            {
                Byte();
                int len = Byte();
                if (len == 0) return null;
                var v = Take(len);
                return type switch
                {
                    0x26 => len switch { 1 => v[0], 2 => BitConverter.ToInt16(v), 4 => BitConverter.ToInt32(v), _ => (object)BitConverter.ToInt64(v) },
                    0x68 => v[0] != 0,
                    0x6D => len == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v),
                    0x6F => len == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2))
                        : DateTime8(v),
                    0x6E => len == 4 ? BitConverter.ToInt32(v) / 10000m : (((long)BitConverter.ToInt32(v) << 32) | BitConverter.ToUInt32(v, 4)) / 10000m,
                    _ => new Guid(v)
                };
            }
            case 0x6A: case 0x6C:
            {
                Byte(); Byte();
                int scale = Byte(), len = Byte();
                if (len == 0) return null;
                var v = Take(len);
                decimal value = (decimal)new BigInteger(v[1..], isUnsigned: true) / (decimal)BigInteger.Pow(10, scale);
                return v[0] == 1 ? value : -value;
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
            {
                int max = UShort();
                bool text = type != 0xA5 && type != 0xAD;
                // The five collation bytes are skipped, so varchar and text values are read as
                // Latin-1 whatever collation they name, where SQL Server uses that collation's
                // code page.
                if (text) Take(5);
                byte[] v;
                if (max == 0xFFFF) v = Plp();
                else { int len = UShort(); v = len == 0xFFFF ? null : Take(len); }
                if (v == null || !text) return v;
                return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
            }
            case 0x63: case 0x23: case 0x22:
            {
                Int();
                if (type != 0x22) Take(5);
                int len = Int();
                if (len == -1) return null;
                var v = Take(len);
                return type == 0x63 ? Encoding.Unicode.GetString(v) : type == 0x23 ? Encoding.Latin1.GetString(v) : v;
            }
            case 0x62:
            {
                // sql_variant, as SqlClient sends the parameters DeriveParameters typed Variant.
                Int();
                int len = Int();
                if (len == 0) return null;
                byte baseType = Byte();
                int props = Byte(), end = position + len - 2;
                var props_ = Take(props);
                var v = d[position..end];
                position = end;
                return baseType switch
                {
                    0x30 => v[0], 0x34 => BitConverter.ToInt16(v), 0x38 => BitConverter.ToInt32(v), 0x7F => BitConverter.ToInt64(v),
                    0x32 => v[0] != 0, 0x3B => BitConverter.ToSingle(v), 0x3E => BitConverter.ToDouble(v),
                    0x3D => DateTime8(v),
                    0xE7 or 0xEF => Encoding.Unicode.GetString(v), 0xA7 or 0xAF => Encoding.Latin1.GetString(v),
                    0x6A or 0x6C => (v[0] == 1 ? 1 : -1) * (decimal)new BigInteger(v[1..], isUnsigned: true) / (decimal)BigInteger.Pow(10, props_[1]),
                    0x24 => new Guid(v),
                    _ => throw new NotSupportedException($"sql_variant base type 0x{baseType:X2}")
                };
            }
            default:
                // Any other type escapes Run uncaught and the connection is closed. This includes
                // date, time, datetime2 and datetimeoffset, which SQL Server accepts as
                // parameters.
                throw new NotSupportedException($"TDS type 0x{type:X2}");
        }
    }
}

/// <summary>Builds a TDS token stream.</summary>
class Tokens
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream s = new();
    public byte[] ToArray() => s.ToArray();
    public Tokens Byte(byte b) { s.WriteByte(b); return this; }
    public Tokens Bytes(byte[] b) { s.Write(b); return this; }
    public Tokens UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
    public Tokens UShortBE(int v) => Byte((byte)(v >> 8)).Byte((byte)v);
    public Tokens Int(int v) => Bytes(BitConverter.GetBytes(v));
    public Tokens BVarChar(string v) => Byte((byte)v.Length).Bytes(Encoding.Unicode.GetBytes(v));
    public Tokens UsVarChar(string v) => UShort(v.Length).Bytes(Encoding.Unicode.GetBytes(v));

    public Tokens Done(byte token, ushort status, long count) =>
        Byte(token).UShort(status).UShort(0).Bytes(BitConverter.GetBytes(count));

    public Tokens Error(int number, string message)
    {
        var body = new Tokens().Int(number).Byte(1).Byte(16).UsVarChar(message).BVarChar("SQLSTANDIN").BVarChar("").Int(1).ToArray();
        return Byte(0xAA).UShort(body.Length).Bytes(body);
    }

    public Tokens ResultSet(Column[] columns, List<object[]> rows)
    {
        Byte(0x81).UShort(columns.Length);
        foreach (var c in columns)
        {
            // Every column is flagged nullable with user type 0, whatever MariaDB reports, where
            // SQL Server marks NOT NULL columns as such.
            Int(0).UShort(0x0001);
            TypeInfo(c);
            BVarChar(c.Name);
        }
        foreach (var row in rows)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Length; i++) Value(columns[i], row[i]);
        }
        return this;
    }

    static string Kind(Type t) =>
        t == typeof(bool) ? "bit" : t == typeof(short) ? "int2" :
        t == typeof(int) || t == typeof(ushort) || t == typeof(sbyte) || t == typeof(byte) ? "int4" :
        t == typeof(long) || t == typeof(uint) || t == typeof(ulong) ? "int8" :
        t == typeof(float) ? "flt4" : t == typeof(double) ? "flt8" : t == typeof(decimal) ? "decimal" :
        t == typeof(DateTime) ? "datetime" : t == typeof(byte[]) ? "binary" : "string";

    void TypeInfo(Column c)
    {
        switch (Kind(c.Type))
        {
            case "bit": Byte(0x68).Byte(1); break;
            case "int2": Byte(0x26).Byte(2); break;
            case "int4": Byte(0x26).Byte(4); break;
            case "int8": Byte(0x26).Byte(8); break;
            case "flt4": Byte(0x6D).Byte(4); break;
            case "flt8": Byte(0x6D).Byte(8); break;
            case "decimal": Byte(0x6A).Byte(17).Byte(38).Byte(c.Scale); break;
            case "datetime": Byte(0x6F).Byte(8); break;
            case "binary": Byte(0xA5).UShort(0xFFFF); break;
            // Every text column goes out as nvarchar(max), every binary one as varbinary(max) and
            // every decimal with precision 38, where SQL Server gives each column its declared
            // type and length.
            default: Byte(0xE7).UShort(0xFFFF).Bytes(Collation); break;
        }
    }

    void Value(Column c, object v)
    {
        string kind = Kind(c.Type);
        if (kind is "string" or "binary")
        {
            if (v == null) { Bytes(BitConverter.GetBytes(ulong.MaxValue)); return; }
            var data = v as byte[] ?? Encoding.Unicode.GetBytes(v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
            Bytes(BitConverter.GetBytes((ulong)data.Length));
            if (data.Length > 0) Int(data.Length).Bytes(data);
            Int(0);
            return;
        }
        if (v == null) { Byte(0); return; }
        switch (kind)
        {
            case "bit": Byte(1).Byte((byte)(Convert.ToBoolean(v) ? 1 : 0)); break;
            case "int2": Byte(2).Bytes(BitConverter.GetBytes(Convert.ToInt16(v))); break;
            case "int4": Byte(4).Int(Convert.ToInt32(v)); break;
            case "int8": Byte(8).Bytes(BitConverter.GetBytes(Convert.ToInt64(v))); break;
            case "flt4": Byte(4).Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); break;
            case "flt8": Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case "decimal":
            {
                decimal value = Convert.ToDecimal(v);
                var unscaled = new BigInteger(Math.Round(Math.Abs(value) * (decimal)BigInteger.Pow(10, c.Scale)));
                var bytes = new byte[16];
                unscaled.TryWriteBytes(bytes, out _, isUnsigned: true);
                Byte(17).Byte((byte)(value < 0 ? 0 : 1)).Bytes(bytes);
                break;
            }
            case "datetime":
            {
                var d = (DateTime)v;
                var since = d - new DateTime(1900, 1, 1);
                Byte(8).Int((int)Math.Floor(since.TotalDays)).Bytes(BitConverter.GetBytes((uint)Math.Round((d - d.Date).Ticks * 3 / 100000.0)));
                break;
            }
        }
    }
}

/*
 * SQL Server stand-in (a test double, not SQL Server): runs the library's T-SQL, as it is written,
 * on one SQLite database. Schemas are attached in-memory databases. Only the forms that the
 * library's statements use are understood: statements one after another without semicolons, IF
 * with or without BEGIN ... END, DECLARE and SELECT @var = ..., EXEC of a string, CREATE and DROP
 * SCHEMA, TRUNCATE TABLE, DBCC CHECKIDENT RESEED, SELECT TOP n, IDENTITY(1,1) with
 * SCOPE_IDENTITY(), OBJECT_ID, SCHEMA_ID, @@ROWCOUNT, INFORMATION_SCHEMA.TABLES and what SqlBulkCopy
 * sends. Everything else is handed to SQLite unchanged and fails there if SQLite does not know it.
 */
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

sealed class Engine
{
    private static readonly Regex TokenPattern = new Regex(
        @"\s+|--[^\n]*|/\*[\s\S]*?\*/|(?<t>N?'(?:[^']|'')*'|\[[^\]]*\]|@@?\w+|[\w#$]+|\S)", RegexOptions.Compiled);

    private static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "BEGIN", "END", "DECLARE", "EXEC", "EXECUTE",
        "CREATE", "DROP", "TRUNCATE", "DBCC", "SET"
    };

    private readonly SqliteConnection _db = new SqliteConnection("Data Source=:memory:");

    /// <summary>Held for each request, and from BEGIN to COMMIT or ROLLBACK of a session's transaction.</summary>
    private readonly object _gate = new object();

    public Engine()
    {
        _db.Open();
        NonQuery("PRAGMA foreign_keys = ON");
    }

    private abstract record Statement;

    private sealed record Simple(List<string> Tokens) : Statement;

    /// <summary>An IF and its body, or with no condition a BEGIN ... END block.</summary>
    private sealed record Block(List<string> Condition, List<Statement> Body) : Statement;

    /// <summary>What one request carries from statement to statement.</summary>
    private sealed class Context
    {
        public Session Session;
        public Dictionary<string, object> Variables;
        public TdsWriter Writer;
        public bool Rpc;
        public long RowCount;
    }

    private sealed class StandInException : Exception
    {
        public StandInException(string message) : base(message)
        {
        }
    }

    public void Batch(Session session, string sql, Dictionary<string, object> variables, TdsWriter writer, bool rpc)
    {
        var context = new Context { Session = session, Variables = variables, Writer = writer, Rpc = rpc };
        var failed = false;
        lock (_gate)
        {
            try
            {
                Run(Parse(sql), context);
            }
            catch (Exception e)
            {
                // Every failure comes back as error 50000 with SQLite's or this stub's message,
                // and the rest of the batch is skipped. SQL Server sends each error's own number
                // and carries on after many statement-level errors.
                writer.Error(50000, e.Message);
                failed = true;
            }
        }

        if (rpc)
        {
            writer.ReturnStatus();
        }
        writer.Done(rpc ? 0xFE : 0xFD, failed ? 0x02 : 0x00, 0, 0);
    }

    /// <summary>Transaction manager requests: 5 begins, 7 commits, 8 rolls back.</summary>
    public void Transaction(Session session, int request, TdsWriter writer)
    {
        // Every transaction gets the same descriptor, 1, where SQL Server hands each transaction
        // its own.
        var descriptor = BitConverter.GetBytes(1L);
        if (request == 5)
        {
            // The gate stays held until commit or rollback, so while one session has a transaction
            // open, requests from every other session wait. SQL Server locks only what the
            // transaction touches.
            Monitor.Enter(_gate);
            NonQuery("BEGIN");
            session.InTransaction = true;
            writer.EnvChange(8, descriptor, Array.Empty<byte>());
        }
        else if (session.InTransaction && (request == 7 || request == 8))
        {
            NonQuery(request == 7 ? "COMMIT" : "ROLLBACK");
            session.InTransaction = false;
            Monitor.Exit(_gate);
            writer.EnvChange(request == 7 ? 9 : 10, Array.Empty<byte>(), descriptor);
        }
        else
        {
            writer.Error(3902, "The transaction request has no corresponding BEGIN TRANSACTION.");
        }
        writer.Done(0xFD, 0, 0, 0);
    }

    /// <summary>A session that ends inside its transaction loses the transaction's work.</summary>
    public void EndSession(Session session)
    {
        if (session.InTransaction)
        {
            Transaction(session, 8, new TdsWriter());
        }
    }

    /// <summary>Inserts the rows of a bulk load into the table of the INSERT BULK before it, all or none.</summary>
    public void BulkInsert(Session session, List<string> columns, List<object[]> rows, TdsWriter writer)
    {
        lock (_gate)
        {
            try
            {
                NonQuery("SAVEPOINT bulk");
                using var insert = Command(
                    $"INSERT INTO {session.BulkTable} ({string.Join(", ", columns.Select(c => $"[{c}]"))}) " +
                    $"VALUES ({string.Join(", ", columns.Select((_, i) => $"@p{i}"))})");
                foreach (var row in rows)
                {
                    insert.Parameters.Clear();
                    for (var i = 0; i < row.Length; i++)
                    {
                        insert.Parameters.AddWithValue($"@p{i}", row[i] ?? DBNull.Value);
                    }
                    insert.ExecuteNonQuery();
                }
                NonQuery("RELEASE bulk");
                writer.Done(0xFD, 0x10, 0xC3, rows.Count);
            }
            catch (SqliteException e)
            {
                NonQuery("ROLLBACK TO bulk");
                NonQuery("RELEASE bulk");
                writer.Error(50000, e.Message);
                writer.Done(0xFD, 0x02, 0, 0);
            }
        }
    }

    private static List<Statement> Parse(string sql)
    {
        var tokens = TokenPattern.Matches(sql).Where(m => m.Groups["t"].Success).Select(m => m.Groups["t"].Value).ToList();
        var position = 0;
        return ParseList(tokens, ref position, false);
    }

    private static List<Statement> ParseList(List<string> tokens, ref int i, bool untilEnd)
    {
        var list = new List<Statement>();
        while (i < tokens.Count)
        {
            if (tokens[i] == ";")
            {
                i++;
            }
            else if (Is(tokens, i, "END"))
            {
                i++;
                if (untilEnd)
                {
                    return list;
                }
                throw new StandInException("Incorrect syntax near the keyword 'END'.");
            }
            else
            {
                list.Add(ParseOne(tokens, ref i));
            }
        }

        if (untilEnd)
        {
            throw new StandInException("Incorrect syntax: BEGIN without END.");
        }
        return list;
    }

    /// <summary>
    /// A statement runs up to the next keyword that starts one, outside parentheses, or up to a
    /// semicolon; SET belongs to an UPDATE.
    /// </summary>
    private static Statement ParseOne(List<string> tokens, ref int i)
    {
        if (Is(tokens, i, "BEGIN"))
        {
            i++;
            return new Block(null, ParseList(tokens, ref i, true));
        }

        var start = i++;
        var update = Is(tokens, start, "UPDATE");
        for (var depth = 0; i < tokens.Count; i++)
        {
            if (tokens[i] == "(")
            {
                depth++;
            }
            else if (tokens[i] == ")")
            {
                depth--;
            }
            else if (depth == 0 && (tokens[i] == ";" || Starters.Contains(tokens[i]) && !(update && Is(tokens, i, "SET"))))
            {
                break;
            }
        }

        var statement = tokens.GetRange(start, i - start);
        if (!Is(statement, 0, "IF"))
        {
            return new Simple(statement);
        }
        if (i == tokens.Count)
        {
            throw new StandInException("Incorrect syntax: IF without a statement.");
        }
        return new Block(statement.Skip(1).ToList(), new List<Statement> { ParseOne(tokens, ref i) });
    }

    private void Run(List<Statement> statements, Context context)
    {
        foreach (var statement in statements)
        {
            if (statement is Block block)
            {
                if (block.Condition == null || Convert.ToInt64(Scalar($"SELECT CASE WHEN {Rewrite(block.Condition, context)} THEN 1 ELSE 0 END", context)) == 1)
                {
                    Run(block.Body, context);
                }
            }
            else
            {
                Execute(((Simple)statement).Tokens, context);
            }
        }
    }

    private void Execute(List<string> t, Context context)
    {
        switch (t[0].ToUpperInvariant())
        {
            case "DECLARE":
                foreach (var variable in t.Where(x => x.StartsWith('@')))
                {
                    context.Variables[variable.ToLowerInvariant()] = null;
                }
                break;
            case "SET" when Is(t, 1, "FMTONLY"):
                context.Session.FmtOnly = Is(t, 2, "ON");
                break;
            case "EXEC" or "EXECUTE" when t[1] == "(":
                Run(Parse(Literal(t[2])), context);
                break;
            case "EXEC" or "EXECUTE" when t.Any(x => x.Equals("sp_tablecollations_100", StringComparison.OrdinalIgnoreCase)):
                // One row per column; the fourth column names the collation of text columns.
                var (schema, table) = ObjectName(Literal(t[^1]));
                Query(
                    "SELECT cid + 1 AS colid, name, NULL AS tds_collation_100, " +
                    "CASE WHEN type LIKE 'nvarchar%' THEN 'SQL_Latin1_General_CP1_CI_AS' END AS collation_100 " +
                    "FROM pragma_table_info(@table, @schema)",
                    context,
                    new Dictionary<string, object> { ["@table"] = table, ["@schema"] = schema });
                break;
            case "CREATE" when Is(t, 1, "SCHEMA"):
                NonQuery($"ATTACH ':memory:' AS {t[2]}");
                break;
            case "DROP" when Is(t, 1, "SCHEMA"):
                // Detaching drops the schema together with any tables in it. SQL Server refuses to
                // drop a schema that still holds objects.
                NonQuery($"DETACH {t[2]}");
                break;
            case "TRUNCATE":
                var truncated = string.Concat(t.Skip(2));
                // Deleting rows lets this stub empty a table that a foreign key references, as
                // long as no rows point at the deleted ones. SQL Server refuses TRUNCATE on any
                // table that a foreign key references.
                NonQuery($"DELETE FROM {truncated}");
                Reseed(truncated, 0);
                break;
            case "DBCC" when Is(t, 1, "CHECKIDENT") && Is(t, 5, "RESEED"):
                Reseed(Literal(t[3]), long.Parse(t[7]));
                break;
            case "INSERT" when Is(t, 1, "BULK"):
                context.Session.BulkTable = string.Concat(t.Skip(2).TakeWhile(x => x != "("));
                break;
            case "SELECT" when Enumerable.Range(1, 3).Any(i => At(t, i).StartsWith('@') && !At(t, i).StartsWith("@@") && At(t, i + 1) == "="):
                AssignVariables(t, context);
                break;
            case "SELECT":
                Query(Rewrite(t, context), context);
                break;
            case "INSERT" or "UPDATE" or "DELETE":
                context.RowCount = NonQuery(Rewrite(t, context), context);
                StatementDone(context, t[0].ToUpperInvariant() switch { "INSERT" => 0xC3, "DELETE" => 0xC4, _ => 0xC5 });
                break;
            case "CREATE" or "DROP":
                NonQuery(Rewrite(t, context));
                break;
            default:
                throw new StandInException($"Incorrect syntax near '{t[0]}'.");
        }
    }

    /// <summary>SELECT [TOP n] @a = x, @b = y FROM ...: the variables take the last row's values.</summary>
    private void AssignVariables(List<string> t, Context context)
    {
        var names = new List<string>();
        var tokens = new List<string>(t);
        for (var i = 1; i < tokens.Count && !Is(tokens, i, "FROM"); i++)
        {
            if (tokens[i].StartsWith('@') && At(tokens, i + 1) == "=")
            {
                names.Add(tokens[i].ToLowerInvariant());
                tokens.RemoveRange(i, 2);
            }
        }

        context.RowCount = 0;
        using var command = Command(Rewrite(tokens, context), context.Variables);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            context.RowCount++;
            var values = Values(reader);
            for (var i = 0; i < names.Count; i++)
            {
                context.Variables[names[i]] = values[i];
            }
        }
    }

    /// <summary>
    /// Sends a result set. Columns take their declared types; where SQLite has none (expressions),
    /// the type follows the first value that is not null.
    /// </summary>
    private void Query(string sql, Context context, Dictionary<string, object> values = null)
    {
        using var command = Command(sql, values ?? context.Variables);
        using var reader = command.ExecuteReader();
        var rows = new List<object[]>();
        string[] declared = null;
        while (reader.Read())
        {
            declared ??= DeclaredTypes(reader);
            if (!context.Session.FmtOnly)
            {
                rows.Add(Values(reader));
            }
        }
        declared ??= DeclaredTypes(reader);

        // INTEGER is the type that the stand-in gives identity columns; the library declares int.
        var columns = Enumerable.Range(0, reader.FieldCount).Select(i => new Column(
            reader.GetName(i),
            declared[i] switch
            {
                "int" => ColType.Int,
                "bit" => ColType.Bit,
                "float" => ColType.Float,
                "uniqueidentifier" => ColType.Guid,
                "datetime2" or "datetime" => ColType.DateTime2,
                "nvarchar" => ColType.NVarChar,
                _ => rows.Select(row => row[i]).FirstOrDefault(value => value != null) switch
                {
                    string => ColType.NVarChar,
                    double => ColType.Float,
                    _ => ColType.Int
                }
            },
            declared[i] == "integer")).ToList();

        context.RowCount = rows.Count;
        context.Writer.ColumnMetadata(columns);
        foreach (var row in rows)
        {
            context.Writer.Row(columns, row);
        }
        StatementDone(context, 0xC1);
    }

    /// <summary>DONE inside a batch, DONEINPROC inside sp_executesql, with the statement's row count.</summary>
    private static void StatementDone(Context context, int command) =>
        context.Writer.Done(context.Rpc ? 0xFF : 0xFD, 0x11, command, context.RowCount);

    private static object[] Values(SqliteDataReader reader) =>
        Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray();

    private static string[] DeclaredTypes(SqliteDataReader reader) => Enumerable.Range(0, reader.FieldCount).Select(i =>
    {
        try
        {
            return reader.GetDataTypeName(i).Trim('[', ']', ' ').ToLowerInvariant();
        }
        catch (InvalidOperationException)
        {
            return "";
        }
    }).ToArray();

    /// <summary>Rewrites the T-SQL forms that SQLite does not know into SQLite's.</summary>
    private string Rewrite(List<string> statement, Context context)
    {
        var t = new List<string>(statement);
        var create = Is(t, 0, "CREATE");
        var identity = false;
        string limit = null;

        if (Is(t, 0, "INSERT"))
        {
            // INSERT column lists take plain column names.
            for (var i = t.IndexOf("(") + 1; i > 0 && i < t.Count - 1 && t[i] != ")"; i++)
            {
                if (At(t, i + 1) == ".")
                {
                    t.RemoveRange(i--, 2);
                }
            }
        }

        for (var i = 0; i < t.Count; i++)
        {
            var word = t[i].ToUpperInvariant();
            if (t[i].StartsWith("N'"))
            {
                t[i] = t[i][1..];
            }
            else if (word == "@@ROWCOUNT")
            {
                t[i] = context.RowCount.ToString();
            }
            else if (word == "@@TRANCOUNT")
            {
                // Only 0 or 1 is given. SQL Server's count rises with each nested BEGIN
                // TRANSACTION.
                t[i] = context.Session.InTransaction ? "1" : "0";
            }
            else if (t[i].StartsWith('@'))
            {
                t[i] = word.ToLowerInvariant();
            }
            else if ((word == "OBJECT_ID" || word == "SCHEMA_ID") && At(t, i + 1) == "(")
            {
                var name = Literal(t[i + 2]);
                t.RemoveRange(i + 1, Close(t, i + 1) - i);
                // OBJECT_ID and SCHEMA_ID become 1 or NULL, not real ids, and OBJECT_ID finds
                // tables only. SQL Server returns each object's own id and also finds views,
                // procedures and other objects.
                t[i] = (word == "SCHEMA_ID" ? Schemas().Contains(name, StringComparer.OrdinalIgnoreCase) : TableExists(name)) ? "1" : "NULL";
            }
            else if (word == "SCOPE_IDENTITY")
            {
                t[i] = "last_insert_rowid";
            }
            else if (word == "INFORMATION_SCHEMA" && Is(t, i + 2, "TABLES"))
            {
                t.RemoveRange(i + 1, 2);
                t[i] = "(" + string.Join(" UNION ALL ", Schemas().Select(s =>
                    $"SELECT '{(s == "main" ? "dbo" : s)}' AS TABLE_SCHEMA, name AS TABLE_NAME FROM [{s}].sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%'")) + ")";
            }
            else if (word == "TOP" && i == 1)
            {
                limit = t[2];
                t.RemoveRange(1, 2);
                i--;
            }
            else if (word == "IN" && At(t, i + 1) == "(" && At(t, i + 2) == "(")
            {
                // NOT IN ((SELECT ...)) means the subquery's rows, not its first value.
                t.RemoveAt(Close(t, i + 2));
                t.RemoveAt(i + 2);
            }
            else if (create && word == "CLUSTERED")
            {
                t.RemoveAt(i--);
            }
            else if (create && word == "NVARCHAR")
            {
                // Text compares without case, as under SQL Server's default collation.
                if (Is(t, i + 2, "MAX"))
                {
                    t.RemoveRange(i + 1, 3);
                }
                // NOCASE folds only ASCII letters, so 'É' and 'é' still differ here, while SQL
                // Server's case-insensitive collations treat them as equal.
                t.Insert((At(t, i + 1) == "(" ? Close(t, i + 1) : i) + 1, "COLLATE NOCASE");
            }
            else if (create && word == "IDENTITY")
            {
                t.RemoveRange(i, Close(t, i + 1) - i + 1);
                // The seed and increment inside IDENTITY(...) are dropped, so numbering starts at
                // 1 and steps by 1 whatever they were. SQL Server uses the given values.
                t[--i] = "INTEGER PRIMARY KEY AUTOINCREMENT";
                identity = true;
            }
            else if (word == "REFERENCES" && At(t, i + 2) == ".")
            {
                t.RemoveRange(i + 1, 2);
            }
            else if (create && word == "INDEX" && Is(t, i + 2, "ON") && At(t, i + 4) == ".")
            {
                // SQLite names the schema on the index, not on its table.
                t[i + 1] = $"{t[i + 3]}.{t[i + 1]}";
                t.RemoveRange(i + 3, 2);
            }
        }

        var primaryKey = t.FindIndex(x => x.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase));
        if (identity && primaryKey > 2 && Is(t, primaryKey - 2, "CONSTRAINT"))
        {
            // The identity column already is the key.
            t.RemoveRange(primaryKey - 3, Close(t, primaryKey + 2) - primaryKey + 4);
        }

        var sql = string.Join(" ", t);
        return limit == null ? sql : $"{sql} LIMIT {limit}";
    }

    private void Reseed(string name, long value)
    {
        var (schema, table) = ObjectName(name);
        if (Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM [{schema}].sqlite_master WHERE name = 'sqlite_sequence'", null)) > 0)
        {
            using var command = Command($"UPDATE [{schema}].sqlite_sequence SET seq = @seq WHERE name = @name");
            command.Parameters.AddWithValue("@seq", value);
            command.Parameters.AddWithValue("@name", table);
            command.ExecuteNonQuery();
        }
    }

    private bool TableExists(string name)
    {
        var (schema, table) = ObjectName(name);
        if (!Schemas().Contains(schema, StringComparer.OrdinalIgnoreCase))
        {
            return false;
        }

        using var command = Command($"SELECT COUNT(*) FROM [{schema}].sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE");
        command.Parameters.AddWithValue("@name", table);
        return Convert.ToInt64(command.ExecuteScalar()) > 0;
    }

    private List<string> Schemas()
    {
        using var command = Command("PRAGMA database_list");
        using var reader = command.ExecuteReader();
        var names = new List<string>();
        while (reader.Read())
        {
            if (reader.GetString(1) != "temp")
            {
                names.Add(reader.GetString(1));
            }
        }
        return names;
    }

    /// <summary>[schema].[table] or table; dbo is SQLite's main database.</summary>
    private static (string Schema, string Table) ObjectName(string name)
    {
        var parts = name.Split('.').Select(p => p.Trim('[', ']')).ToArray();
        var schema = parts.Length > 1 && !parts[^2].Equals("dbo", StringComparison.OrdinalIgnoreCase) ? parts[^2] : "main";
        return (schema, parts[^1]);
    }

    private static string Literal(string token) => token.TrimStart('N', 'n')[1..^1].Replace("''", "'");

    private static int Close(List<string> t, int open)
    {
        for (int i = open, depth = 0; i < t.Count; i++)
        {
            depth += t[i] == "(" ? 1 : t[i] == ")" ? -1 : 0;
            if (depth == 0)
            {
                return i;
            }
        }
        throw new StandInException("Incorrect syntax: unclosed parenthesis.");
    }

    private static string At(List<string> t, int i) => i >= 0 && i < t.Count ? t[i] : "";

    private static bool Is(List<string> t, int i, string word) => At(t, i).Equals(word, StringComparison.OrdinalIgnoreCase);

    private int NonQuery(string sql, Context context = null)
    {
        using var command = Command(sql, context?.Variables);
        return command.ExecuteNonQuery();
    }

    private object Scalar(string sql, Context context)
    {
        using var command = Command(sql, context?.Variables);
        return command.ExecuteScalar();
    }

    private SqliteCommand Command(string sql, Dictionary<string, object> values = null)
    {
        var command = _db.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in values ?? new Dictionary<string, object>())
        {
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }
        return command;
    }
}

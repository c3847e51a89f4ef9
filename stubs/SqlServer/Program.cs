// Stand-in for SQL Server, which cannot be had on this machine. It listens on 127.0.0.1:1433,
// speaks the part of the TDS protocol that System.Data.SqlClient uses, accepts any login and hands
// every statement to PostgreSQL. Stored procedures are kept here and run statement by statement.
// Arguments: the PostgreSQL connection string, then .sql files to run at start (batches split on GO).
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    public static class Program
    {
        const RegexOptions Text = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static string postgres;
        static readonly ConcurrentDictionary<string, (Match[] Parameters, string Body)> Procedures = new(StringComparer.OrdinalIgnoreCase);

        public static void Main(string[] args)
        {
            postgres = args[0];
            using (var pg = new NpgsqlConnection(postgres))
            {
                pg.Open();
                foreach (var batch in args.Skip(1).SelectMany(f => Regex.Split(File.ReadAllText(f), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)))
                {
                    try { Batch(pg, batch, new(StringComparer.OrdinalIgnoreCase), new Tds(), 0xFD); }
                    catch (Exception e) { Console.Error.WriteLine(e.Message); }
                }
            }
            var listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Task.Factory.StartNew(() => Serve(client), TaskCreationOptions.LongRunning);
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var pg = new NpgsqlConnection(postgres))
            {
                var net = client.GetStream();
                try
                {
                    pg.Open();
                    while (true)
                    {
                        var (type, message) = Read(net);
                        var tds = new Tds();
                        try
                        {
                            if (type == 0x12) tds.Prelogin();
                            else if (type == 0x10) tds.LoginAck();
                            else if (type == 0x03) Rpc(pg, message, tds);
                            else if (type == 0x01)
                            {
                                int headers = BitConverter.ToInt32(message);
                                Batch(pg, Encoding.Unicode.GetString(message, headers, message.Length - headers), new(StringComparer.OrdinalIgnoreCase), tds, 0xFD);
                            }
                            if (type != 0x12) tds.Done(type == 0x03 ? 0xFE : 0xFD, 0, 0, 0, onlyIfNone: type != 0x03);
                        }
                        catch (Exception e)
                        {
                            tds.Error(e.Message);
                            tds.Done(type == 0x03 ? 0xFE : 0xFD, 0x02, 0, 0);
                        }
                        tds.Send(net);
                    }
                }
                catch (IOException) { }
                catch (Exception e) { Console.Error.WriteLine(e); }
            }
        }

        /// <summary>Reads one message: packets up to the one whose status has bit 0x01.</summary>
        static (int Type, byte[] Message) Read(Stream net)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                net.ReadExactly(header);
                var part = new byte[(header[2] << 8 | header[3]) - 8];
                net.ReadExactly(part);
                message.Write(part);
            } while ((header[1] & 0x01) == 0);
            return (header[0], message.ToArray());
        }

        /// <summary>An RPC: sp_executesql (proc id 10) or a kept procedure by name, with its parameters.</summary>
        static void Rpc(NpgsqlConnection pg, byte[] message, Tds tds)
        {
            var r = new BinaryReader(new MemoryStream(message));
            r.ReadBytes(r.ReadInt32() - 4);
            int nameLength = r.ReadUInt16();
            string name = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            r.ReadUInt16();
            var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var values = new List<object>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string parameter = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                values.Add(Value(r));
                if (parameter.Length > 0) args[parameter.TrimStart('@')] = values[^1];
            }
            if (name == "sp_executesql") Batch(pg, (string)values[0], args, tds, 0xFF);
            else Call(pg, name, (i, p) => args.GetValueOrDefault(p), tds, 0xFF);
        }

        /// <summary>Reads a parameter's TYPE_INFO and value.</summary>
        static object Value(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0xE7:
                    int max = r.ReadUInt16();
                    r.ReadBytes(5);
                    if (max != 0xFFFF)
                    {
                        int length = r.ReadUInt16();
                        return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
                    }
                    if (r.ReadUInt64() == ulong.MaxValue) return null;
                    var chunks = new MemoryStream();
                    for (int chunk; (chunk = r.ReadInt32()) != 0;) chunks.Write(r.ReadBytes(chunk));
                    return Encoding.Unicode.GetString(chunks.ToArray());
                case 0x63:
                    r.ReadBytes(9);
                    int size = r.ReadInt32();
                    return size == -1 ? null : Encoding.Unicode.GetString(r.ReadBytes(size));
                case 0x26:
                    r.ReadByte();
                    int n = r.ReadByte();
                    return n == 0 ? null : n == 8 ? r.ReadInt64() : n == 4 ? r.ReadInt32() : n == 2 ? r.ReadInt16() : (object)r.ReadByte();
                case 0x6A:
                case 0x6C:
                    r.ReadBytes(2);
                    byte scale = r.ReadByte();
                    int digits = r.ReadByte();
                    if (digits == 0) return null;
                    bool negative = r.ReadByte() == 0;
                    var magnitude = new byte[16];
                    r.ReadBytes(digits - 1).CopyTo(magnitude, 0);
                    return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), negative, scale);
                case 0x6F:
                    r.ReadByte();
                    if (r.ReadByte() == 0) return null;
                    int days = r.ReadInt32();
                    return new DateTime(1900, 1, 1).AddDays(days).AddTicks(r.ReadUInt32() * 100000L / 3);
                default:
                    // Any parameter type not handled above fails the call here, whereas SQL Server
                    // accepts every TDS parameter type.
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported by the stand-in.");
            }
        }

        /// <summary>
        /// Runs a batch: CREATE PROCEDURE keeps the procedure, EXEC runs a kept one, and each other
        /// statement goes to PostgreSQL with the @parameters that it names.
        /// </summary>
        static void Batch(NpgsqlConnection pg, string sql, Dictionary<string, object> args, Tds tds, byte done)
        {
            var create = Regex.Match(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\S+)(.*?)\bAS\b(.*)$", Text);
            if (create.Success)
            {
                var body = Regex.Replace(create.Groups[3].Value, @"^\s*BEGIN\b(.*)\bEND\s*;?\s*$", "$1", Text);
                Procedures[Name(create.Groups[1].Value)] = (Regex.Matches(create.Groups[2].Value, @"@(\w+)\s+(\w+)").ToArray(), body);
                tds.Done(done, 0, 0, 0);
                return;
            }
            foreach (Match statement in Regex.Matches(sql, @"(?:'(?:[^']|'')*'|[^';])+"))
            {
                if (statement.Value.Trim().Length == 0) continue;
                var exec = Regex.Match(statement.Value, @"^\s*EXEC(?:UTE)?\s+(\S+)(.*)$", Text);
                if (exec.Success)
                {
                    var values = Regex.Matches(exec.Groups[2].Value, @"'(?:[^']|'')*'|[^\s,]+")
                        .Select(m => m.Value.StartsWith('\'') ? m.Value[1..^1].Replace("''", "'") : m.Value.StartsWith('@') ? args.GetValueOrDefault(m.Value[1..]) : m.Value).ToList();
                    Call(pg, exec.Groups[1].Value, (i, p) => values.ElementAtOrDefault(i), tds, done);
                    continue;
                }
                using var command = new NpgsqlCommand(Translate(statement.Value), pg);
                foreach (var arg in args.Where(a => Regex.IsMatch(statement.Value, "@" + a.Key + @"\b", RegexOptions.IgnoreCase)))
                    command.Parameters.AddWithValue(arg.Key, arg.Value ?? DBNull.Value);
                using var reader = command.ExecuteReader();
                if (reader.FieldCount > 0) tds.Result(reader, done);
                else tds.Done(done, reader.RecordsAffected < 0 ? 0 : 0x10, 0, Math.Max(0, reader.RecordsAffected));
            }
        }

        /// <summary>Runs a kept procedure, each parameter taking the argument given for it, in its declared type.</summary>
        static void Call(NpgsqlConnection pg, string name, Func<int, string, object> argument, Tds tds, byte done)
        {
            if (!Procedures.TryGetValue(Name(name), out var procedure)) throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < procedure.Parameters.Length; i++)
            {
                string parameter = procedure.Parameters[i].Groups[1].Value, type = procedure.Parameters[i].Groups[2].Value.ToUpperInvariant();
                // A parameter that gets no argument is set to null here, whereas SQL Server uses
                // its declared default or reports that the parameter is missing.
                var value = argument(i, parameter);
                args[parameter] = value == null ? null : Convert.ChangeType(value, type.StartsWith("INT") ? typeof(int) : type.StartsWith("DEC") || type.StartsWith("NUM") ? typeof(decimal)
                    : type.StartsWith("DATE") ? typeof(DateTime) : typeof(string), CultureInfo.InvariantCulture);
            }
            Batch(pg, procedure.Body, args, tds, done);
        }

        static string Name(string name) => Regex.Replace(name.Replace("[", "").Replace("]", ""), @"^dbo\.", "", RegexOptions.IgnoreCase);

        /// <summary>The T-SQL that the project's statements use, in PostgreSQL's words.</summary>
        static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\[([^\]]*)\]", "$1");
            sql = Regex.Replace(sql, @"\(\s*SELECT\s+TOP\s+(\d+)\s+([^()]*)\)", "(SELECT $2 LIMIT $1)", Text);
            sql = Regex.Replace(sql, @"GETDATE\(\s*\)", "LOCALTIMESTAMP", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bDATETIME\b", "TIMESTAMP", RegexOptions.IgnoreCase);
        }
    }
}

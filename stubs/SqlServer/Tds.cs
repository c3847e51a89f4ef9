// Stand-in for SQL Server (see Program.cs): writes the TDS tokens of one answer and sends them.
using System.Globalization;
using System.Numerics;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
    public class Tds
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly MemoryStream buffer = new MemoryStream();
        readonly BinaryWriter w;
        readonly List<long> doneStatus = new List<long>();

        public Tds()
        {
            w = new BinaryWriter(buffer);
        }

        /// <summary>VERSION, and ENCRYPTION 0x02 (not supported), so the client starts no TLS.</summary>
        public void Prelogin() => w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 0x02 });

        /// <summary>Any login is taken: the collation, LOGINACK, then DONE.</summary>
        public void LoginAck()
        {
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);
            const string program = "SQL Server stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + program.Length * 2));
            w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
            Name(program);
            w.Write(new byte[] { 15, 0, 0, 0 });
            Done(0xFD, 0, 0, 0);
        }

        /// <summary>DONE, DONEINPROC or DONEPROC; with onlyIfNone, only where the answer has none yet.</summary>
        public void Done(int token, int status, int command, long rows, bool onlyIfNone = false)
        {
            if (onlyIfNone && doneStatus.Count > 0) return;
            w.Write((byte)token);
            doneStatus.Add(buffer.Position);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(rows);
        }

        public void Error(string message)
        {
            Console.Error.WriteLine(message);
            var text = new MemoryStream();
            var e = new BinaryWriter(text);
            e.Write(50000);
            e.Write((byte)1);
            e.Write((byte)16);
            e.Write((ushort)message.Length);
            e.Write(Encoding.Unicode.GetBytes(message));
            e.Write((byte)0);
            e.Write((byte)0);
            e.Write(1);
            w.Write((byte)0xAA);
            w.Write((ushort)text.Length);
            w.Write(text.ToArray());
        }

        /// <summary>COLMETADATA, a ROW per row, then the done token with the row count.</summary>
        public void Result(NpgsqlDataReader reader, byte done)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            var types = new Type[reader.FieldCount];
            var scales = new byte[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)reader.FieldCount);
            for (int i = 0; i < types.Length; i++)
            {
                var type = types[i] = reader.GetFieldType(i);
                w.Write(0);
                w.Write((ushort)0x0001);
                if (type == typeof(decimal))
                {
                    scales[i] = rows.Select(row => row[i] is decimal d ? d.Scale : (byte)0).DefaultIfEmpty((byte)0).Max();
                    w.Write(new byte[] { 0x6A, 17, 38, scales[i] });
                }
                else if (type == typeof(short) || type == typeof(int) || type == typeof(long)) w.Write(new byte[] { 0x26, (byte)Size(type) });
                else if (type == typeof(DateTime)) w.Write(new byte[] { 0x2A, 7 });
                else if (type == typeof(bool)) w.Write(new byte[] { 0x68, 1 });
                else if (type == typeof(double) || type == typeof(float)) w.Write(new byte[] { 0x6D, 8 });
                else
                {
                    // Columns of any other PostgreSQL type go out as text, where SQL Server would
                    // send them in their own types.
                    types[i] = typeof(string);
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(Collation);
                }
                Name(reader.GetName(i));
            }
            foreach (var row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++) Value(types[i], scales[i], row[i]);
            }
            Done(done, 0x10, 0xC1, rows.Count);
        }

        void Value(Type type, byte scale, object value)
        {
            if (value is DBNull)
            {
                if (type == typeof(string)) w.Write((ushort)0xFFFF);
                else w.Write((byte)0);
            }
            else if (type == typeof(string))
            {
                var text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                w.Write((ushort)text.Length);
                w.Write(text);
            }
            else if (type == typeof(decimal))
            {
                var d = (decimal)value;
                var bits = decimal.GetBits(d);
                var magnitude = ((new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0]) * BigInteger.Pow(10, scale - d.Scale);
                var digits = new byte[16];
                magnitude.ToByteArray(isUnsigned: true).CopyTo(digits, 0);
                w.Write((byte)17);
                w.Write((byte)(d < 0 ? 0 : 1));
                w.Write(digits);
            }
            else if (type == typeof(DateTime))
            {
                var date = (DateTime)value;
                w.Write((byte)8);
                w.Write(BitConverter.GetBytes(date.TimeOfDay.Ticks), 0, 5);
                w.Write(BitConverter.GetBytes((date.Date - DateTime.MinValue).Days), 0, 3);
            }
            else if (type == typeof(bool))
            {
                w.Write((byte)1);
                w.Write((bool)value);
            }
            else if (type == typeof(double) || type == typeof(float))
            {
                w.Write((byte)8);
                w.Write(Convert.ToDouble(value));
            }
            else
            {
                w.Write((byte)Size(type));
                w.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, Size(type));
            }
        }

        static int Size(Type type) => type == typeof(short) ? 2 : type == typeof(int) ? 4 : 8;

        void Name(string name)
        {
            w.Write((byte)name.Length);
            w.Write(Encoding.Unicode.GetBytes(name));
        }

        /// <summary>
        /// Sends the answer in type 0x04 packets of at most 4096 bytes. Every done token but the
        /// last says that more follows.
        /// </summary>
        public void Send(Stream net)
        {
            var data = buffer.ToArray();
            foreach (var at in doneStatus.Take(doneStatus.Count - 1)) data[at] |= 0x01;
            int offset = 0;
            for (byte id = 1; ; id++)
            {
                int length = Math.Min(4088, data.Length - offset);
                bool last = offset + length == data.Length;
                net.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id, 0 });
                net.Write(data, offset, length);
                offset += length;
                if (last) return;
            }
        }
    }
}

// Stand-in de SQL Server para desarrollo y pruebas: NO es SQL Server.
// Escucha en 127.0.0.1 y habla TDS 7.4 solo hasta donde System.Data.SqlClient lo necesita
// (PRELOGIN sin cifrado, LOGIN7, lotes SQL, RPC de procedimientos y de sp_executesql, ATTENTION).
// Los datos viven en un archivo SQLite; las sentencias T-SQL corren alli sin los calificadores
// [base].[dbo]. ni el (MAX) de los tipos. CREATE PROCEDURE se guarda en la tabla PROCEDIMIENTOS.
// Uso: SqlServer <puerto> <usuario> <clave> <archivo.db> [archivo.sql ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace OBVOLIA.Stubs
{
    class SqlServer
    {
        static string usuario, clave;
        static SqliteConnection db;
        static readonly object bloqueo = new object();
        static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        static void Main(string[] args)
        {
            usuario = args[1];
            clave = args[2];
            db = new SqliteConnection("Data Source=" + args[3]);
            db.Open();
            Ejecutar("CREATE TABLE IF NOT EXISTS PROCEDIMIENTOS (NOMBRE TEXT PRIMARY KEY COLLATE NOCASE, TEXTO TEXT)", null, new BinaryWriter(Stream.Null), false);
            foreach (string archivo in args.Skip(4))
                foreach (string lote in Regex.Split(File.ReadAllText(archivo), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    if (lote.Trim().Length > 0)
                        Ejecutar(lote, null, new BinaryWriter(Stream.Null), false);

            TcpListener servidor = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            servidor.Start();
            Console.WriteLine("SQL Server (stand-in) escuchando en 127.0.0.1," + args[0]);
            while (true)
            {
                TcpClient cliente = servidor.AcceptTcpClient();
                new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
            }
        }

        static void Atender(TcpClient cliente)
        {
            using (cliente)
            using (NetworkStream red = cliente.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte tipo;
                        byte[] msg = Leer(red, out tipo);
                        if (msg == null) return;
                        MemoryStream salida = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(salida, Encoding.Unicode);
                        bool seguir = true;
                        switch (tipo)
                        {
                            case 0x12: // PRELOGIN: version y cifrado no soportado
                                w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                                break;
                            case 0x10:
                                seguir = Login(msg, w);
                                break;
                            case 0x01: // lote SQL
                                int inicio = BitConverter.ToInt32(msg, 0);
                                Lote(Encoding.Unicode.GetString(msg, inicio, msg.Length - inicio), null, w);
                                break;
                            case 0x03:
                                Rpc(msg, w);
                                break;
                            case 0x06: // ATTENTION
                                // Each request is answered in full before the next message is
                                // read, so this acknowledgement cancels nothing. SQL Server, by
                                // contrast, stops the batch that is still running when ATTENTION
                                // arrives.
                                Done(w, 0xFD, 0x20, 0);
                                break;
                            default:
                                return;
                        }
                        Enviar(red, salida.ToArray());
                        if (!seguir) return;
                    }
                }
                catch (IOException) { }
            }
        }

        // Un mensaje TDS completo (uno o varios paquetes); null al cerrarse la conexion.
        static byte[] Leer(Stream red, out byte tipo)
        {
            MemoryStream msg = new MemoryStream();
            byte[] cab = new byte[8];
            tipo = 0;
            do
            {
                if (!Llenar(red, cab)) return null;
                tipo = cab[0];
                byte[] datos = new byte[(cab[2] << 8 | cab[3]) - 8];
                if (!Llenar(red, datos)) return null;
                msg.Write(datos, 0, datos.Length);
            } while ((cab[1] & 1) == 0);
            return msg.ToArray();
        }

        static bool Llenar(Stream red, byte[] buf)
        {
            for (int n = 0, r; n < buf.Length; n += r)
                if ((r = red.Read(buf, n, buf.Length - n)) == 0) return false;
            return true;
        }

        static void Enviar(Stream red, byte[] datos)
        {
            int pos = 0;
            byte numero = 1;
            do
            {
                int n = Math.Min(4088, datos.Length - pos);
                bool fin = pos + n == datos.Length;
                red.Write(new byte[] { 4, (byte)(fin ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, numero++, 0 }, 0, 8);
                red.Write(datos, pos, n);
                pos += n;
            } while (pos < datos.Length);
        }

        static bool Login(byte[] msg, BinaryWriter w)
        {
            string usu = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 40), BitConverter.ToUInt16(msg, 42) * 2);
            byte[] cla = new byte[BitConverter.ToUInt16(msg, 46) * 2];
            for (int i = 0; i < cla.Length; i++)
            {
                int b = msg[BitConverter.ToUInt16(msg, 44) + i] ^ 0xA5;
                cla[i] = (byte)(b << 4 | b >> 4);
            }
            if (usu != usuario || Encoding.Unicode.GetString(cla) != clave)
            {
                Error(w, 18456, 14, "Login failed for user '" + usu + "'.");
                Done(w, 0xFD, 0x02, 0);
                return false;
            }
            // The database named at login is only echoed back in the ENVCHANGE token and is never
            // checked. SQL Server refuses the login when that database does not exist or cannot be
            // opened.
            string bd = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 68), BitConverter.ToUInt16(msg, 70) * 2);
            Token(w, 0xE3, t => { t.Write((byte)1); Texto(t, bd); Texto(t, "master"); });
            Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(collation); t.Write((byte)0); });
            Token(w, 0xAD, t =>
            {
                t.Write(new byte[] { 1, 0x74, 0, 0, 4 });
                Texto(t, "SQL Server stand-in");
                t.Write(new byte[] { 16, 0, 0, 0 });
            });
            Done(w, 0xFD, 0, 0);
            return true;
        }

        // RPC: nombre o ProcID (10 = sp_executesql), opciones y parametros.
        static void Rpc(byte[] msg, BinaryWriter w)
        {
            try
            {
                BinaryReader r = new BinaryReader(new MemoryStream(msg), Encoding.Unicode);
                r.BaseStream.Position = r.ReadInt32();
                int largo = r.ReadUInt16();
                // Only ProcID 10 is recognized. Any other ProcID, such as those SQL Server accepts
                // for sp_prepare or sp_execute, becomes "?" and ends in the
                // stored-procedure-not-found error.
                string nombre = largo == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(r.ReadChars(largo));
                r.ReadUInt16();
                List<KeyValuePair<string, object>> pars = new List<KeyValuePair<string, object>>();
                while (r.BaseStream.Position < msg.Length)
                {
                    string par = new string(r.ReadChars(r.ReadByte()));
                    r.ReadByte();
                    pars.Add(new KeyValuePair<string, object>(par, Valor(r)));
                }
                nombre = Limpiar(nombre).Trim('[', ']');
                if (nombre.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    Lote((string)pars[0].Value, pars.Skip(2).ToDictionary(p => p.Key, p => p.Value), w);
                    return;
                }
                string texto;
                lock (bloqueo)
                    texto = (string)new SqliteCommand("SELECT TEXTO FROM PROCEDIMIENTOS WHERE NOMBRE = @n", db) { Parameters = { new SqliteParameter("@n", nombre) } }.ExecuteScalar();
                if (texto == null) throw new Exception("Could not find stored procedure '" + nombre + "'.");
                Match m = Regex.Match(texto, @"^\s*CREATE\s+PROC(?:EDURE)?\s+\[?\w+\]?(.*?)\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                Dictionary<string, object> valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (Match p in Regex.Matches(m.Groups[1].Value, @"(@\w+)\s+(\w+)(?:\s*\(\s*(\d+)\s*\))?(?:\s*=\s*('[^']*'|[-\w.]+))?"))
                {
                    KeyValuePair<string, object> dado = pars.FirstOrDefault(x => x.Key.Equals(p.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                    object valor = dado.Key != null ? dado.Value
                        : !p.Groups[4].Success || p.Groups[4].Value.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? DBNull.Value
                        : p.Groups[4].Value.StartsWith("'") ? p.Groups[4].Value.Trim('\'') : (object)p.Groups[4].Value;
                    if (valor is string s && p.Groups[3].Success && s.Length > int.Parse(p.Groups[3].Value))
                        valor = s.Substring(0, int.Parse(p.Groups[3].Value));
                    valores[p.Groups[1].Value] = valor;
                }
                Ejecutar(m.Groups[2].Value, valores, w, true);
                // The return status is always 0 and output parameters are never sent back. SQL
                // Server returns the procedure's RETURN value and its OUTPUT parameters.
                w.Write((byte)0x79); // RETURNSTATUS
                w.Write(0);
                Done(w, 0xFE, 0, 0);
            }
            catch (Exception ex)
            {
                // Every failure here is reported as error 50000, class 16, carrying the
                // exception's text, often SQLite's own message. SQL Server uses the specific error
                // number, such as 2812 for a missing stored procedure, so code that branches on
                // SqlException.Number sees different values.
                Error(w, 50000, 16, ex.Message);
                Done(w, 0xFE, 0x02, 0);
            }
        }

        static object Valor(BinaryReader r)
        {
            byte tipo = r.ReadByte();
            switch (tipo)
            {
                case 0x26: // INTN
                    r.ReadByte();
                    switch (r.ReadByte())
                    {
                        case 0: return DBNull.Value;
                        case 1: return (long)r.ReadByte();
                        case 2: return (long)r.ReadInt16();
                        case 4: return (long)r.ReadInt32();
                        default: return r.ReadInt64();
                    }
                case 0x6F: // DATETIMEN: dias desde 1900 y trescientosavos de segundo
                    r.ReadByte();
                    if (r.ReadByte() == 0) return DBNull.Value;
                    return new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() * 10 / 3.0));
                case 0xA7: // VARCHAR
                case 0xE7: // NVARCHAR
                    Encoding cod = tipo == 0xA7 ? Encoding.Latin1 : Encoding.Unicode;
                    bool plp = r.ReadUInt16() == 0xFFFF;
                    r.ReadBytes(5);
                    if (!plp)
                    {
                        int n = r.ReadUInt16();
                        return n == 0xFFFF ? DBNull.Value : cod.GetString(r.ReadBytes(n));
                    }
                    if (r.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
                    MemoryStream trozos = new MemoryStream();
                    for (int n; (n = r.ReadInt32()) > 0;)
                        trozos.Write(r.ReadBytes(n), 0, n);
                    return cod.GetString(trozos.ToArray());
                case 0x63: // NTEXT
                    r.ReadInt32();
                    r.ReadBytes(5);
                    int largo = r.ReadInt32();
                    return largo < 0 ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(largo));
                default:
                    throw new NotSupportedException("Tipo TDS 0x" + tipo.ToString("X2") + " no soportado por el stand-in");
            }
        }

        static void Lote(string sql, Dictionary<string, object> pars, BinaryWriter w)
        {
            try
            {
                Ejecutar(sql, pars, w, false);
                Done(w, 0xFD, 0, 0);
            }
            catch (Exception ex)
            {
                Error(w, 50000, 16, ex.Message);
                Done(w, 0xFD, 0x02, 0);
            }
        }

        static string Limpiar(string sql)
        {
            sql = Regex.Replace(sql, @"(\[?\w+\]?\s*\.\s*)?\[?dbo\]?\s*\.\s*", "", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\(\s*MAX\s*\)", "", RegexOptions.IgnoreCase);
        }

        // Corre una o varias sentencias y escribe sus resultados; cada una cierra con DONE (o DONEINPROC).
        static void Ejecutar(string sql, Dictionary<string, object> pars, BinaryWriter w, bool enProc)
        {
            sql = Limpiar(sql);
            byte done = (byte)(enProc ? 0xFF : 0xFD);
            // All clients share one SQLite connection and one lock. Statements from different
            // connections therefore run one at a time, and a transaction opened by one client also
            // covers the others, unlike SQL Server's separate sessions.
            lock (bloqueo)
            {
                Match proc = Regex.Match(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);
                if (proc.Success)
                {
                    new SqliteCommand("INSERT INTO PROCEDIMIENTOS VALUES (@n, @t)", db) { Parameters = { new SqliteParameter("@n", proc.Groups[1].Value), new SqliteParameter("@t", sql.Trim()) } }.ExecuteNonQuery();
                    Done(w, done, 0x01, 0);
                    return;
                }
                using SqliteCommand cmd = new SqliteCommand(sql, db);
                foreach (KeyValuePair<string, object> p in pars ?? new Dictionary<string, object>())
                    cmd.Parameters.AddWithValue(p.Key, p.Value);
                using (SqliteDataReader rd = cmd.ExecuteReader())
                {
                    do
                    {
                        if (rd.FieldCount == 0) continue;
                        List<object[]> filas = new List<object[]>();
                        while (rd.Read())
                        {
                            object[] fila = new object[rd.FieldCount];
                            rd.GetValues(fila);
                            filas.Add(fila);
                        }
                        Filas(w, rd, filas);
                        Done(w, done, 0x11, filas.Count);
                    } while (rd.NextResult());
                    if (rd.RecordsAffected >= 0)
                        Done(w, done, 0x11, rd.RecordsAffected);
                }
            }
        }

        // COLMETADATA y ROW: enteros como INTN(8), texto como NVARCHAR(4000) o NVARCHAR(MAX) en PLP.
        static void Filas(BinaryWriter w, SqliteDataReader rd, List<object[]> filas)
        {
            int n = rd.FieldCount;
            bool[] entero = new bool[n], largo = new bool[n];
            for (int c = 0; c < n; c++)
            {
                IEnumerable<object> valores = filas.Select(f => f[c]).Where(v => v != DBNull.Value);
                // Only columns whose values are all SQLite integers go out as bigint. Floats,
                // dates and decimals travel as NVARCHAR text, whereas SQL Server sends each column
                // in its own TDS type, so calls such as GetDateTime on these columns fail here.
                entero[c] = valores.Any() ? valores.All(v => v is long) : rd.GetDataTypeName(c).ToUpper().Contains("INT");
                largo[c] = !entero[c] && valores.Any(v => v.ToString().Length > 4000);
            }
            w.Write((byte)0x81);
            w.Write((ushort)n);
            for (int c = 0; c < n; c++)
            {
                w.Write(0);
                w.Write((ushort)0x09);
                if (entero[c])
                    w.Write(new byte[] { 0x26, 8 });
                else
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)(largo[c] ? 0xFFFF : 8000));
                    w.Write(collation);
                }
                Texto(w, rd.GetName(c));
            }
            foreach (object[] fila in filas)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < n; c++)
                {
                    object v = fila[c];
                    if (entero[c])
                    {
                        w.Write((byte)(v == DBNull.Value ? 0 : 8));
                        if (v != DBNull.Value) w.Write((long)v);
                        continue;
                    }
                    byte[] b = v == DBNull.Value ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    if (!largo[c])
                        w.Write((ushort)(b == null ? 0xFFFF : b.Length));
                    else
                    {
                        w.Write(b == null ? ulong.MaxValue : (ulong)b.Length);
                        if (b != null && b.Length > 0) w.Write(b.Length);
                    }
                    if (b != null) w.Write(b);
                    if (largo[c] && b != null) w.Write(0);
                }
            }
        }

        static void Texto(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        static void Token(BinaryWriter w, byte tipo, Action<BinaryWriter> cuerpo)
        {
            MemoryStream m = new MemoryStream();
            cuerpo(new BinaryWriter(m, Encoding.Unicode));
            w.Write(tipo);
            w.Write((ushort)m.Length);
            w.Write(m.ToArray());
        }

        static void Done(BinaryWriter w, byte tipo, ushort estado, long filas)
        {
            w.Write(tipo);
            w.Write(estado);
            w.Write((ushort)0);
            w.Write(filas);
        }

        static void Error(BinaryWriter w, int numero, byte clase, string mensaje)
        {
            Token(w, 0xAA, t =>
            {
                t.Write(numero);
                t.Write((byte)1);
                t.Write(clase);
                t.Write((ushort)mensaje.Length);
                t.Write(Encoding.Unicode.GetBytes(mensaje));
                Texto(t, "127.0.0.1");
                Texto(t, "");
                t.Write(1);
            });
        }
    }
}

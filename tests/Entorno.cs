/*
 * Starts the external processes the tests need and tears them down. A server process listens on
 * port 1433 and keeps its data in a temporary SQLite file, seeded from db/schema.sql and the
 * caller's rows. A second process serves the ERP web service on port 8043 and can be left out. The
 * constructor returns only once each port accepts connections. Fila reads results straight from
 * that file, and Dispose kills the processes, clears both connection pools and deletes the
 * temporary files, so each Entorno belongs in a using block.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;
using Xunit;

// Las pruebas comparten los puertos de App.config y el mutex del programa: nunca en paralelo.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OBVOLIA.Tests
{
    // Arranca los stand-ins de stubs/ en las direcciones de src/App.config, con db/schema.sql y filas propias.
    sealed class Entorno : IDisposable
    {
        public const string Cadena = "Data Source=127.0.0.1,1433;Initial Catalog=TELVOMEXS;user ID=sa;password=<PASSWORD_PLACEHOLDER>;";
        /// <summary>
        /// Goes four levels up from the test output folder: net10.0, then the configuration folder,
        /// bin and the test project, which leaves the repository root.
        /// </summary>
        static readonly string Raiz = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        /// <summary>
        /// The parent of the output folder is the build configuration name, so child programs are
        /// loaded from the same configuration as the tests.
        /// </summary>
        static readonly string Config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        /// <summary>
        /// A new file name for each instance keeps one test's rows out of the next; the ".sql"
        /// sibling holds the seed rows.
        /// </summary>
        readonly string archivo = Path.Combine(Path.GetTempPath(), "obvolia-" + Guid.NewGuid().ToString("N") + ".db");
        readonly List<Process> procesos = new List<Process>();

        public Entorno(string filas, bool erp = true)
        {
            // The server receives file paths as arguments, so the rows must be on disk before it
            // starts.
            File.WriteAllText(archivo + ".sql", filas);
            procesos.Add(Iniciar("stubs/SqlServer", "SqlServer", false, "1433", "sa", "<PASSWORD_PLACEHOLDER>", archivo, Path.Combine(Raiz, "db/schema.sql"), archivo + ".sql"));
            // If the port is still closed after 30 seconds, Esperar throws and the constructor
            // fails.
            Esperar(1433);
            if (erp)
            {
                procesos.Add(Iniciar("stubs/WSUNOEE", "WSUNOEE", false, "http://127.0.0.1:8043/wsunoee/WSUNOEE.asmx", "UnoEE_Telvomex_Real", "ixdalor", "<CLAVE_PLACEHOLDER>"));
                Esperar(8043);
            }
        }

        public static Process Iniciar(string proyecto, string nombre, bool leer, params string[] args)
        {
            // Output is redirected only when leer is true; a caller that redirects must keep
            // reading, or the child can block on a full pipe.
            ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = leer, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(Raiz, proyecto, "bin", Config, "net10.0", nombre + ".dll"));
            foreach (string a in args)
                psi.ArgumentList.Add(a);
            return Process.Start(psi);
        }

        // Corre el programa construido una vez, como sus usuarios, y devuelve lo que imprime.
        public static string Programa()
        {
            using (Process p = Iniciar("src", "OBVOLIA", true))
            {
                // Reading to the end before WaitForExit keeps the pipe drained until the child
                // exits.
                string salida = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Line endings are normalized so the assertions can use "\n" on any OS.
                return salida.Replace("\r\n", "\n");
            }
        }

        static void Esperar(int puerto)
        {
            // Polls every 100 ms; the exception filter swallows SocketException only until the
            // deadline, after which the exception escapes.
            for (DateTime fin = DateTime.Now.AddSeconds(30); ; Thread.Sleep(100))
            {
                try
                {
                    // The connection is closed at once; it only proves that something listens.
                    using (new TcpClient("127.0.0.1", puerto)) return;
                }
                catch (SocketException) when (DateTime.Now < fin) { }
            }
        }

        // Los valores de una fila del archivo de datos, como texto.
        public string[] Fila(string consulta)
        {
            using (SqliteConnection c = new SqliteConnection("Data Source=" + archivo))
            {
                c.Open();
                using (SqliteDataReader r = new SqliteCommand(consulta, c).ExecuteReader())
                    return r.Read() ? Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? null : r.GetValue(i).ToString()).ToArray() : null;
            }
        }

        public void Dispose()
        {
            // Pooled SqlClient connections from in-process calls would otherwise outlive this
            // server and be reused against the next one.
            SqlConnection.ClearAllPools();
            foreach (Process p in procesos)
            {
                p.Kill();
                p.WaitForExit();
            }
            // Clearing the pool keeps pooled connections from holding the file open when it is
            // deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(archivo);
            File.Delete(archivo + ".sql");
        }
    }
}

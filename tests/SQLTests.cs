/*
 * Calls the SQL class directly in the test process against the server process, then checks the
 * effects in the SQLite file through Fila. The tests cover the log procedures, the order state and
 * retry updates, a generic statement runner, a confirmation call to a named procedure, and the
 * exception text for an unknown procedure. Every call needs a live Entorno, so each test opens one
 * first.
 */
using System;
using Xunit;

namespace OBVOLIA.Tests
{
    // La clase publica SQL, llamada como lo harian sus llamadores, contra el stand-in de SQL Server.
    public class SQLTests
    {
        /// <summary>
        /// Both connection strings point to the same server; xUnit builds a new instance, and so a
        /// new SQL, for each test.
        /// </summary>
        readonly SQL sql = new SQL(Entorno.Cadena, Entorno.Cadena, 0, false);

        [Fact]
        public void ProcedimientosDelLog()
        {
            using (Entorno e = new Entorno("", erp: false))
            {
                DateTime inicio = new DateTime(2026, 1, 2, 3, 4, 5), fin = inicio.AddMinutes(1);
                sql.LogInsert("L1", "DOCUMENT", inicio, fin, "SUCCESFULL", "uno");
                // The overload without an end time leaves LOG_DATE_END null, and an ID longer than
                // 20 characters is stored cut to its first 20.
                sql.LogInsert("L2-un-id-de-mas-de-veinte", "DOCUMENT", inicio, "ERROR", "dos");
                // Times come back as text in "yyyy-MM-dd HH:mm:ss" form.
                Assert.Equal(new[] { "L1", "2026-01-02 03:04:05", "2026-01-02 03:05:05", "SUCCESFULL", "uno" }, e.Fila("SELECT LOG_ID, LOG_DATE_START, LOG_DATE_END, LOG_STAT, LOG_ERROR FROM RSALES_SYNC_LOG WHERE LOG_ID = 'L1'"));
                Assert.Equal(new[] { "L2-un-id-de-mas-de-v", null }, e.Fila("SELECT LOG_ID, LOG_DATE_END FROM RSALES_SYNC_LOG WHERE LOG_STAT = 'ERROR'"));

                // Updates the row with that log ID; its end time moves one minute past fin.
                sql.LogUpdate("L1", "DOCUMENT", fin.AddMinutes(1), "UPDATE", "tres");
                Assert.Equal(new[] { "2026-01-02 03:06:05", "UPDATE", "tres" }, e.Fila("SELECT LOG_DATE_END, LOG_STAT, LOG_ERROR FROM RSALES_SYNC_LOG WHERE LOG_ID = 'L1'"));

                // With no arguments, the whole log table is emptied here.
                sql.LogDelete();
                Assert.Equal(new[] { "0" }, e.Fila("SELECT count(*) FROM RSALES_SYNC_LOG"));
            }
        }

        [Fact]
        public void EstadoYReintentosDeUnPedido()
        {
            using (Entorno e = new Entorno("INSERT INTO AD_TBL_PEDIDO (PEDIDO_CODIGO, F430_referencia, LOG_ID) VALUES ('PED-1', 'REF 430', 'LOG-1');", erp: false))
            {
                // Each call also writes a log row: the first is keyed by the log ID and has no end
                // time; the second is keyed by the order code, with stat UPDATE and an end time.
                sql.ActualizarEstadoPed("LOG-1");
                sql.ActualizarReintentos("PED-1", 2);
                Assert.Equal(new[] { "1", "2" }, e.Fila("SELECT PROCESADO, Reintentos FROM AD_TBL_PEDIDO"));
                Assert.Equal(new[] { "LOG-1", null }, e.Fila("SELECT LOG_ID, LOG_DATE_END FROM RSALES_SYNC_LOG WHERE rowid = 1"));
                Assert.Equal(new[] { "PED-1", "UPDATE", "1" }, e.Fila("SELECT LOG_ID, LOG_STAT, LOG_DATE_END IS NOT NULL FROM RSALES_SYNC_LOG WHERE rowid = 2"));
            }
        }

        [Fact]
        public void ExcecuteYConfirmacion()
        {
            using (Entorno e = new Entorno("", erp: false))
            {
                // Excecute runs arbitrary statements; here it creates the table and procedure that
                // Confirmacion targets.
                sql.Excecute("CREATE TABLE dbo.CONFIRMACIONES (EMPRESA VARCHAR(10), PEDIDO VARCHAR(20), ESTADO INT, REFERENCIA VARCHAR(20), RESULTADO VARCHAR(MAX), DOC_ENTRY VARCHAR(10), DOC_NUM VARCHAR(10))");
                sql.Excecute("CREATE PROCEDURE dbo.Confirmar @EMPRESA_CODIGO VARCHAR(10), @PEDIDO_CODIGO VARCHAR(20), @ESTADO INT, @REFERENCIA VARCHAR(20), @RESULTADO_SAP VARCHAR(MAX), @DocEntry VARCHAR(10), @DocNum VARCHAR(10) AS "
                    + "INSERT INTO dbo.CONFIRMACIONES VALUES (@EMPRESA_CODIGO, @PEDIDO_CODIGO, @ESTADO, @REFERENCIA, @RESULTADO_SAP, @DocEntry, @DocNum)");
                // The values reach the procedure's parameters in declared order, as the stored row
                // shows.
                sql.Confirmacion("[dbo].[Confirmar]", "001", "PED-1", 2, "REF 430", "aceptado", "10", "20");
                Assert.Equal(new[] { "001", "PED-1", "2", "REF 430", "aceptado", "10", "20" }, e.Fila("SELECT * FROM CONFIRMACIONES"));

                Exception ex = Assert.Throws<Exception>(() => sql.Confirmacion("NoExiste", "001", "PED-1", 2, "", "", "", ""));
                // An unknown procedure raises a plain Exception whose message starts with a tag,
                // the procedure name in braces and the database name; Document_Select uses the
                // same form without the tag.
                Assert.StartsWith("{mapping_error_Insert} {NoExiste} TELVOMEXS ", ex.Message);
                Assert.StartsWith("{NoExiste} TELVOMEXS - ", Assert.Throws<Exception>(() => sql.Document_Select("NoExiste")).Message);
            }
        }
    }
}

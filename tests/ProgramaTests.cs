/*
 * Runs end-to-end scenarios against the helper processes. Each test seeds order rows
 * (AD_TBL_PEDIDO) and receipt rows (AD_TBL_RC) with INSERT text, then runs the built program as a
 * process or, in one case, calls WS in-process. It checks the printed output, the PROCESADO, retry
 * and result columns, and the RSALES_SYNC_LOG rows left in the SQLite file. Across these tests
 * PROCESADO 0 means untouched, 1 means rejected but retriable, and 2 means final.
 */
using System;
using System.Diagnostics;
using System.Xml;
using Xunit;

namespace OBVOLIA.Tests
{
    // El programa construido, corrido como proceso contra los stand-ins, con filas propias;
    // y WS.ProcesarRecibos, que el programa no llama, en este proceso.
    public class ProgramaTests
    {
        /// <summary>
        /// Bien is accepted by the ERP service; Mal differs only in the last digit of its first
        /// Linea and is rejected with a company mismatch message.
        /// </summary>
        const string Bien = "<Datos><Linea>000000100000101001</Linea><Linea>000000299990101001</Linea></Datos>";
        const string Mal = "<Datos><Linea>000000100000101002</Linea><Linea>000000299990101001</Linea></Datos>";

        /// <summary>
        /// The first Linea is never closed, so XmlDocument.LoadXml throws on it.
        /// </summary>
        const string Roto = "<Datos><Linea>000000100000101001</Datos>";

        /// <summary>
        /// Values are concatenated into the SQL, so they must contain no single quote; the trailing
        /// newline lets several rows be joined into one seed.
        /// </summary>
        static string Pedido(string xml, int reintentos = 0, string codigo = "PED-1")
        {
            return "INSERT INTO dbo.AD_TBL_PEDIDO (PEDIDO_CODIGO, F430_referencia, XML, Reintentos) VALUES ('" + codigo + "', 'REF 430', '" + xml + "', " + reintentos + ");\n";
        }

        static string Recibo(string xml, string codigo = "PAG-1")
        {
            return "INSERT INTO dbo.AD_TBL_RC (PAGO_CODIGO, F357_referencia, XML) VALUES ('" + codigo + "', 'REF 357', '" + xml + "');\n";
        }

        [Fact]
        public void SinServidorSql_InformaElErrorDeConexion()
        {
            // With no Entorno, nothing listens on 1433; the message must name SQL Server and must
            // not mention the configuration.
            string salida = Entorno.Programa();
            Assert.StartsWith("Transaccion Iniciada...\nSe presentó un error durante el procesamiento, no se ejecutó completamente:\n", salida);
            Assert.Contains("SQL Server", salida);
            Assert.DoesNotContain("Configuration", salida);
        }

        [Fact]
        public void SinPedidos_ProcesaSoloRecibos()
        {
            // An empty seed means no orders, so the receipt phase follows the start message
            // directly.
            using (new Entorno(""))
                Assert.StartsWith("Transaccion Iniciada...\n\nProcesando Recibos de Caja...\nPREPARANDO PAGO", Entorno.Programa());
        }

        [Fact]
        public void ErpInalcanzable_RegistraElErrorCortado()
        {
            using (Entorno e = new Entorno(Pedido(Bien), erp: false))
            {
                string salida = Entorno.Programa();
                // The log ID joins the reference without spaces and the code: "REF 430" and
                // "PED-1" give "REF430-PED-1".
                string[] log = e.Fila("SELECT LOG_ID, LOG_STAT, LOG_ERROR FROM RSALES_SYNC_LOG");
                Assert.Equal(new[] { "REF430-PED-1", "ERROR" }, log[..2]);
                // The stored error is cut to 20 characters, and the same text is printed right
                // after the order header.
                Assert.Equal(20, log[2].Length);
                Assert.Contains("PREPARANDO PEDIDO\n\n" + log[2], salida);
                // An unreachable ERP leaves the order untouched and does not count as an attempt.
                Assert.Equal(new[] { "0", "0" }, e.Fila("SELECT PROCESADO, Reintentos FROM AD_TBL_PEDIDO"));
            }
        }

        [Fact]
        public void PedidoYReciboAceptados_QuedanProcesados()
        {
            using (Entorno e = new Entorno(Pedido(Bien) + Recibo(Bien)))
            {
                string salida = Entorno.Programa();
                Assert.Matches("(?s)RESUMEN PEDIDO=+\nPEDIDOS PROCESADOS: \n1.*RESUMEN RECIBO DE CAJA=+\nRECIBOS DE CAJA PROCESADOS: \n1\n", salida);
                // An accepted order or receipt ends final, after one attempt, with the ERP result
                // fields joined by ";".
                Assert.Equal(new[] { "2", "1", "0;;;;0;;[pedido entregado con éxito]" }, e.Fila("SELECT PROCESADO, Reintentos, RESULTADO_SIESA FROM AD_TBL_PEDIDO"));
                Assert.Equal(new[] { "2", "1", "0;;;;0;;[pedido entregado con éxito]" }, e.Fila("SELECT PROCESADO, REINTENTOS, RESULTADO_SIESA FROM AD_TBL_RC"));
                string[] log = e.Fila("SELECT LOG_STAT, LOG_ERROR, LOG_DATE_END FROM RSALES_SYNC_LOG WHERE LOG_ID = 'REF430-PED-1'");
                Assert.Equal(new[] { "SUCCESFULL", "Pedido Confirmado-REF 430" }, log[..2]);
                Assert.NotNull(log[2]);
            }
        }

        [Fact]
        public void PedidoRechazado_QuedaParaReintentar()
        {
            using (Entorno e = new Entorno(Pedido(Mal)))
            {
                Entorno.Programa();
                // A rejection marks the order retriable, counts one attempt, and logs the ERP
                // message with its leading space.
                Assert.Equal(new[] { "1", "1", "1;0000;01;01;1;002;[La compañía no corresponde a IdCia 1]" }, e.Fila("SELECT PROCESADO, Reintentos, RESULTADO_SIESA FROM AD_TBL_PEDIDO"));
                Assert.Equal(new[] { "ERROR", " La compañía no corresponde a IdCia 1" }, e.Fila("SELECT LOG_STAT, LOG_ERROR FROM RSALES_SYNC_LOG"));
            }
        }

        [Fact]
        public void PedidoRechazadoEnElUltimoReintento_QuedaFinal()
        {
            using (Entorno e = new Entorno(Pedido(Mal, 3)))
            {
                Entorno.Programa();
                // Starting at 3 retries, the fourth rejected attempt makes the order final instead
                // of retriable.
                Assert.Equal(new[] { "2", "4" }, e.Fila("SELECT PROCESADO, Reintentos FROM AD_TBL_PEDIDO"));
            }
        }

        [Fact]
        public void XmlMalFormado_RegistraElErrorDelParser()
        {
            // The expected message comes from the same parser, so no exact text is hard-coded.
            string esperado = Assert.Throws<XmlException>(() => new XmlDocument().LoadXml(Roto)).Message;
            // The broken order starts at 2 retries and code PED-1; PED-2 is a valid order queued
            // behind it.
            using (Entorno e = new Entorno(Pedido(Roto, 2) + Pedido(Bien, 0, "PED-2")))
            {
                Assert.Contains("RESUMEN RECIBO DE CAJA", Entorno.Programa());
                Assert.Equal(new[] { "REF430-PED-1", "ERROR", esperado }, e.Fila("SELECT LOG_ID, LOG_STAT, LOG_ERROR FROM RSALES_SYNC_LOG"));
                // El pedido roto queda final con sus reintentos; el siguiente se envía igual.
                Assert.Equal(new[] { "2/2/ 2/1/0;;;;0;;[pedido entregado con éxito]" }, e.Fila("SELECT group_concat(PROCESADO || '/' || Reintentos || '/' || RESULTADO_SIESA, ' ') FROM AD_TBL_PEDIDO"));
            }
        }

        [Fact]
        public void ProcesarRecibos_EnviaCadaRecibo()
        {
            using (Entorno e = new Entorno(Recibo(Roto) + Recibo(Bien, "PAG-2")))
            {
                // Called in-process with empty strings and zeros; it returns "2", counting the
                // broken receipt too.
                Assert.Equal("2", new WS().ProcesarRecibos("", "", 0, 0));
                // The broken receipt ends final with 0 retries, and the valid one ends final after
                // 1 attempt.
                Assert.Equal(new[] { "2/0 2/1" }, e.Fila("SELECT group_concat(PROCESADO || '/' || REINTENTOS, ' ') FROM AD_TBL_RC"));
                Assert.Equal(new[] { "REF357-PAG-1" }, e.Fila("SELECT LOG_ID FROM RSALES_SYNC_LOG WHERE LOG_STAT = 'ERROR'"));
            }
        }

        [Fact]
        public void SegundaEjecucion_EnLaPausa_NoCambiaNada()
        {
            using (Entorno e = new Entorno(Pedido(Bien) + Recibo(Bien)))
            using (Process primera = Entorno.Iniciar("src", "OBVOLIA", true))
            {
                // The first instance is stopped reading once orders are summarized, before
                // receipts run, so it still holds the single-instance mutex.
                while (!primera.StandardOutput.ReadLine().StartsWith("RESUMEN PEDIDO")) { }
                const string todo = "SELECT group_concat(PROCESADO), (SELECT group_concat(PROCESADO) FROM AD_TBL_RC), (SELECT count(*) FROM RSALES_SYNC_LOG) FROM AD_TBL_PEDIDO";
                string[] antes = e.Fila(todo);
                Assert.Equal("Ya hay una nueva instancia en proceso", Entorno.Programa());
                Assert.Equal(antes, e.Fila(todo));
                // The snapshot proves the pause point: the order final, the receipt untouched, and
                // one log row.
                Assert.Equal(new[] { "2", "0", "1" }, antes);
                // Draining and waiting lets the first instance finish before Dispose kills the
                // processes.
                primera.StandardOutput.ReadToEnd();
                primera.WaitForExit();
            }
        }
    }
}

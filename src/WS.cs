/*
 * Reads pending orders or payments from the database and sends each row's XML payload to the
 * import web service. The processing methods fetch rows through the conexion_sql helper, strip
 * each payload's root element and look up the stored retry count. They pass each payload through
 * GetExampleImportXML to ConstructImportRequestXML. That method wraps the payload in an Importar
 * envelope with the configured connection values, calls the service, logs the outcome and hands
 * the returned DataSet and a state code to the helper. A positive validartransaccion means orders,
 * and any other value means payments.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Net;
using System.IO;
using System.Data.SqlClient;
using System.Data.OleDb;
using OBVOLIA.ServiceReference1;
using System.Xml;
using System.ServiceModel;
using OBVOLIA.Properties;


namespace OBVOLIA
{
    class WS
    {
        /// <summary>
        /// Both objects are created once per WS instance and are shared by every call on it.
        /// </summary>
        SQL conexion_sql = new SQL("", "", 0, false);
        WSUNOEESoapClient ws = new WSUNOEESoapClient();
        private string MENSAJE = string.Empty;

        public string ConstructImportRequestXML(string pvstrDatos, int printTipoError, string ped_cod,
            string cons, int rei,int validartransaccion)
        {
            // Log key made of reference and code with all spaces removed. For example, cons "PV
            // 12" and ped_cod "A 7" give "PV12-A7".
            string prefijo = (cons + "-" + ped_cod).Replace(" ", "");

            string mensajeWS = "";
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(Properties.Settings.Default.Url);
            Request.Method = "POST";
            Request.ContentType = @"text/xml";
            // Clave goes through SecurityElement.Escape, so characters such as & or < become
            // entities. pvstrDatos is inserted unescaped because it already holds XML elements.
            string strXML = @"
                         <Importar>
                            <NombreConexion>" + Properties.Settings.Default.NombreConexion + @"</NombreConexion>
                            <IdCia>" + Properties.Settings.Default.IdCia + @"</IdCia>
                            <Usuario>" + Properties.Settings.Default.Usuario + @"</Usuario>
                            <Clave>" + System.Security.SecurityElement.Escape(Properties.Settings.Default.Clave) + @"</Clave>
                       
  <Datos>" + pvstrDatos + @"</Datos>
 
                          </Importar>";
            try
            {
                //Aqui ser invocca el metodo en el WebService
                DataSet envio = ws.ImportarXML(strXML, ref printTipoError);
                Console.WriteLine("RESPUESTA WS_SIESA=OK");
                // INSERTAR MENSAJES DE RETORNO WS_SIESA

                if (envio.Tables["Table"].Rows.Count == 0)
                {
                    // An empty result table gets one placeholder row, so the DataSet passed on
                    // below has at least one row in that table.
                    envio = ValidarDatosDataset(envio);
                }
                // printTipoError now holds the service's reply. A value of 1 is logged as an
                // error, with the f_detalle text of every row in the first table joined by spaces.
                // Any other value logs a confirmation.
                if (printTipoError == 1)
                {
                    foreach (DataRow msj in envio.Tables[0].Rows)
                    {
                        string mensaje = msj["f_detalle"].ToString();

                        mensajeWS = mensajeWS + " " + mensaje;
                    }

                    conexion_sql.LogInsert(prefijo, "DOCUMENT", DateTime.Now, "ERROR", mensajeWS);
                }
                else
                {
                    conexion_sql.LogInsert(prefijo, "DOCUMENT", DateTime.Now, "SUCCESFULL", "Pedido Confirmado-" + cons);
                }

                // With Reintentos at 3, rei 4 always gives state 2. With rei 2, the state is 1 if
                // the service reported an error and 2 otherwise.
                if (rei > Settings.Default.Reintentos)
                {
                    int estado = 2;
                    conexion_sql.EntregarRespuestaIxdalor(envio, ped_cod, cons, estado, rei, validartransaccion);
                }
                else
                {
                    int t = 0;
                    if (printTipoError == 1)
                    {
                        t = 1;
                    }
                    else
                    {
                        t = 2;
                    }
                    conexion_sql.EntregarRespuestaIxdalor(envio, ped_cod, cons, t, rei, validartransaccion);
                }

            }
            catch (Exception e)
            {
                // Only the first 20 characters of the message are logged. The exception is not
                // rethrown, so the caller's catch never sees failures from the call.
                string cortarmensaje = e.Message.Length <= 20 ? e.Message : e.Message.Substring(0, 20);
                conexion_sql.LogInsert(prefijo, "DOCUMENT", DateTime.Now, "ERROR", cortarmensaje);
                Console.WriteLine(e.Message);

            }
            return strXML;
        }




        public string GetExampleImportXML(string datos,string ped_cod, string cons,int rei ,int validartransaccion)
        {
            string datos1 = datos == null ? "" : datos;

            // VARIABLE PRINTTIPOERROR =0 porque es un valor de respuesta del WS_SIESA
            //  pasado el valor por referencia de estar por defecto 0
            int printTipoError = 0;

            // printTipoError is passed by value. The service's reply changes only the callee's
            // copy, so this local stays 0, and the returned envelope is discarded.
            ConstructImportRequestXML(datos, printTipoError,ped_cod, cons, rei, validartransaccion);


            return datos1;
        }

        // RETORNA LA CANT. DE PEDIDOS PREPARADOS PARA COMUNICACION A WS_SIESA - .. 
        public string ProcesarPedidos(string ped, string ped_co,int rei, int validartransaccion)
        {
            // VARIABLE PEDIDOS - CANT. DE PEDIDOS ENCONTRADOS PENDIENTES
            string select = string.Empty;
            // Zero or a negative value selects the payment query Select_sp1.
            if (validartransaccion > 0)
            {
                select = Properties.Settings.Default.Select_sp;
            }
            else
            {
                select = Properties.Settings.Default.Select_sp1;
            }
            DataSet Pedidos = conexion_sql.Document_Select(select);
            // The count comes from the table named Table before the loop runs, while the loop
            // reads the first table by index.
            int psize = Pedidos.Tables["Table"].Rows.Count;
            if (validartransaccion > 0)
            {
                MENSAJE = "PEDIDO";
            }
            else
            {
                MENSAJE = "PAGO";
            }
            Console.WriteLine("PREPARANDO " + MENSAJE+"\n");
            foreach (DataRow dr in Pedidos.Tables[0].Rows)
            {
                try
                {
                    string strXML = dr["XML"].ToString();
                    // Order rows are keyed by PEDIDO_CODIGO and F430_referencia; payment rows are
                    // keyed by PAGO_CODIGO and F357_referencia.
                    string PedidoId = validartransaccion > 0 ? dr["PEDIDO_CODIGO"].ToString() : dr["PAGO_CODIGO"].ToString();
                    string ped_cons = validartransaccion > 0 ? dr["F430_referencia"].ToString(): dr["F357_referencia"].ToString();
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strXML);
                    // InnerXml drops the root element and keeps its children. For example,
                    // "<Root><A>1</A></Root>" yields "<A>1</A>", which becomes the Datos content.
                    string datos = doc.DocumentElement.InnerXml;

                    rei = conexion_sql.ExtraerReintentos(PedidoId, validartransaccion);
                    // The stored count plus one is this attempt's number, and it decides the state
                    // code.
                    rei = rei + 1;
                    GetExampleImportXML(datos, PedidoId, ped_cons, rei, validartransaccion);
                }
                catch (Exception e)
                {
                    // Reached when parsing, a column read or the retry lookup fails. The row is
                    // delivered with state 2 and an empty result, the full message is logged, and
                    // the loop continues with the next row.
                    int estado = 2;
                    // Sin respuesta del ERP: RESULTADO_SIESA queda vacío
                    DataSet sinRespuesta = new DataSet { Tables = { new DataTable() } };
                    string pedco = validartransaccion > 0 ? dr["PEDIDO_CODIGO"].ToString() : dr["PAGO_CODIGO"].ToString();
                    string cons = validartransaccion > 0 ? dr["F430_referencia"].ToString() : dr["F357_referencia"].ToString();

                    string prefijo = (cons + "-" + pedco).Replace(" ", "");
                    conexion_sql.LogInsert(prefijo, "DOCUMENT", DateTime.Now, "ERROR", e.Message);
                    // The stored count is used here without adding one.
                    rei = conexion_sql.ExtraerReintentos(pedco, validartransaccion);
                    if (rei > Properties.Settings.Default.Reintentos)
                    {
                        conexion_sql.EntregarRespuestaIxdalor(sinRespuesta, pedco, cons, estado, rei, validartransaccion);
                    }
                    else
                    {
                        conexion_sql.EntregarRespuestaIxdalor(sinRespuesta, pedco, cons, estado, rei, validartransaccion);
                    }
                }

            }
            // Counts every row found, including rows that failed.
            return psize.ToString();
        }


        /// <summary>
        /// Follows the same flow as ProcesarPedidos, fixed to the payment query and columns.
        /// validartransaccion is still passed to the retry lookup and to delivery.
        /// </summary>
        public string ProcesarRecibos(string ped, string ped_co, int rei, int validartransaccion)
        {
            // VARIABLE PEDIDOS - CANT. DE PEDIDOS ENCONTRADOS PENDIENTES
            DataSet Pedidos = conexion_sql.Document_Select(Properties.Settings.Default.Select_sp1);
            int psize = Pedidos.Tables["Table"].Rows.Count;
            Console.WriteLine("PREPARANDO PEDIDO:\n");
            foreach (DataRow dr in Pedidos.Tables[0].Rows)
            {
                try
                {
                    string strXML = dr["XML"].ToString();
                    string PedidoId = dr["PAGO_CODIGO"].ToString();
                    string ped_cons = dr["F357_referencia"].ToString();
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strXML);
                    string datos = doc.DocumentElement.InnerXml;
                    rei = conexion_sql.ExtraerReintentos(PedidoId, validartransaccion);
                    rei = rei + 1;
                    GetExampleImportXML(datos, PedidoId, ped_cons, rei, validartransaccion);
                }
                catch (Exception e)
                {
                    int estado = 2;
                    // Sin respuesta del ERP: RESULTADO_SIESA queda vacío
                    DataSet sinRespuesta = new DataSet { Tables = { new DataTable() } };
                    string pedco = dr["PAGO_CODIGO"].ToString();
                    string cons = dr["F357_referencia"].ToString();

                    string prefijo = (cons + "-" + pedco).Replace(" ", "");
                    conexion_sql.LogInsert(prefijo, "DOCUMENT", DateTime.Now, "ERROR", e.Message);
                    rei = conexion_sql.ExtraerReintentos(pedco, validartransaccion);
                    if (rei > Properties.Settings.Default.Reintentos)
                    {
                        conexion_sql.EntregarRespuestaIxdalor(sinRespuesta, pedco, cons, estado, rei, validartransaccion);
                    }
                    else
                    {
                        conexion_sql.EntregarRespuestaIxdalor(sinRespuesta, pedco, cons, estado, rei, validartransaccion);
                    }
                }

            }
            return psize.ToString();
        }
        public int ValidarTransaccion(int transaccion)
        {
            return conexion_sql.ValidarTransaccion(transaccion);
        }


        /// <summary>
        /// Fills an empty Table with one success row and leaves a table that has rows unchanged.
        /// The table must already contain these seven columns, or the assignments throw.
        /// AcceptChanges then marks the row Unchanged.
        /// </summary>
        public DataSet ValidarDatosDataset(DataSet ds)
        {
            DataTable OrdersWorked = ds.Tables["Table"];
            if (OrdersWorked.Rows.Count == 0)
            {
                DataRow drNew = OrdersWorked.NewRow();
                drNew["f_nro_linea"] = 0;
                drNew["f_tipo_reg"] = "";
                drNew["f_subtipo_reg"] = "";
                drNew["f_version"] = "";
                drNew["f_nivel"] = 0;
                drNew["f_valor"] = "";
                drNew["f_detalle"] = "pedido entregado con éxito";
                OrdersWorked.Rows.Add(drNew);
                ds.AcceptChanges();
            }
            return ds;
        }
    }
}

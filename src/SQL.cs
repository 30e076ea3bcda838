/*
 * Wraps the SQL Server calls of a sync process. It writes log rows through the LogInsert,
 * LogUpdate and LogDelete stored procedures, runs caller-named procedures, and reads and updates
 * rows in AD_TBL_PEDIDO or AD_TBL_RC. It uses three connection strings: the ixdalor_db setting and
 * the two strings given to the constructor. Every method opens and disposes its own connection, so
 * calls share only the constructor's strings and timeout. A validartransaccion value above zero
 * selects AD_TBL_PEDIDO, and zero or less selects AD_TBL_RC. The procedure-based methods rethrow a
 * plain Exception that carries only the message, while the direct update methods print errors to
 * the console and swallow them.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;


namespace OBVOLIA
{
    /// <summary>
    /// Representa parámetros en un Procedimiento almacenado
    /// </summary>
    public class SQL
    {
        #region "Propiedades"
        /// <summary>
        /// Connection string for LogUpdate and LogDelete; LogInsert writes through the ixdalor_db
        /// setting instead, so log inserts and updates may reach different databases.
        /// </summary>
        private string _Configuracion = "";
        /// <summary>
        /// Connection string for Confirmacion and Excecute.
        /// </summary>
        private string _Configuracion_intermedia = "";

        /// <summary>
        /// Timeout in minutes; each command sets CommandTimeout to _Timeout * 60 seconds, so 2
        /// gives 120 seconds, and 0 gives ADO.NET's unlimited wait.
        /// </summary>
        private int _Timeout;
        private bool _Debug = false;
        #endregion

        #region "Metodos"

        private System.Data.DataSet _ixdalor_objects = null;

        /// <summary>
        /// Only stores the values and opens no connection, so a bad connection string first fails
        /// in whichever method uses it.
        /// </summary>
        public SQL(string Configuracion,string Configuracion_intermedia, int TimeOut, bool Debug)
        {
            _Configuracion = Configuracion;
            _Configuracion_intermedia = Configuracion_intermedia;
            _Timeout = TimeOut;
            _Debug = Debug;
        }
        /// <summary>
        /// Inserts a log row with both start and end dates through [dbo].[LogInsert] on the
        /// ixdalor_db connection.
        /// </summary>
        public void LogInsert(
              string LOG_ID            
            , string LOG_TYPE
            , DateTime LOG_DATE_START
            , DateTime LOG_DATE_END
            , string LOG_STAT
            , string LOG_ERROR
            )
        {
            string Error = string.Empty;
            try
            {
                // The connection string comes from application settings, not from the constructor.
                using (SqlConnection conn = new SqlConnection(Properties.Settings.Default.ixdalor_db))
                {
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        try
                        {
                            SqlParameter[] arrayParam = new SqlParameter[6] {            
                            new SqlParameter
                            {ParameterName = "@LOG_ID", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_ID}
                            ,new SqlParameter
                            {ParameterName = "@LOG_TYPE", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_TYPE}
                            ,new SqlParameter
                            {ParameterName = "@LOG_DATE_START", SqlDbType = System.Data.SqlDbType.DateTime,Value=LOG_DATE_START}
                            ,new SqlParameter
                            {ParameterName = "@LOG_DATE_END", SqlDbType = System.Data.SqlDbType.DateTime,Value=LOG_DATE_END}
                            ,new SqlParameter
                            {ParameterName = "@LOG_STAT", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_STAT}
                            ,new SqlParameter
                            {ParameterName = "@LOG_ERROR", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_ERROR}
                            };
                            // The connection is opened inside the inner try, so a failed open is
                            // also reported with the "{LogInsert} <database>" prefix.
                            if (conn.State == ConnectionState.Closed)
                                conn.Open();
                            cmd.CommandTimeout = _Timeout * 60;

                            foreach (SqlParameter parameter in arrayParam)
                            {
                                if (parameter != null)
                                {
                                    // Parameters are Input by default, so any null argument
                                    // becomes DBNull; ADO.NET does not send a parameter whose
                                    // Value is null, and the procedure would then report it as
                                    // missing. For example, LOG_ERROR = null reaches the procedure
                                    // as SQL NULL.
                                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && (parameter.Value == null))
                                    {
                                        parameter.Value = DBNull.Value;
                                    }
                                    cmd.Parameters.Add(parameter);
                                }
                            }

                            // As a StoredProcedure command, the parameters are bound by name, so
                            // the order of the array does not matter.
                            cmd.CommandText = "[dbo].[LogInsert]";
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.ExecuteNonQuery();

                        }
                        catch (Exception ex)
                        {                        
                            // Builds the inner message "{LogInsert} <database> <original
                            // message>"; the original exception object is not kept.
                            throw new Exception("{LogInsert} " + conn.Database + " " + ex.Message);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Only the message text survives; the finally block turns it back into an
                // exception.
                Error = ex.Message;
            }
            finally
            {
                // A failure ends up as a plain Exception with the same message as the inner one,
                // losing its type and stack trace; an exception with an empty message leaves Error
                // empty and is swallowed.
                if (!string.IsNullOrEmpty(Error))
                {
                    throw new Exception(Error);
                }
            }
        }

        public void LogInsert(
            string LOG_ID
            
            , string LOG_TYPE
            , DateTime LOG_DATE_START
            
            , string LOG_STAT
            , string LOG_ERROR
            )
        {
            string Error = string.Empty;
            try
            {
                using (SqlConnection conn = new SqlConnection(Properties.Settings.Default.ixdalor_db))
                {
                    // Opening here is outside the inner try, so an open failure skips the inner
                    // prefix and gets only "{LogInsert} <message>". A failure while executing gets
                    // both prefixes: "{LogInsert} {LogInsert} <database> <message>".
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        try
                        {
                            SqlParameter[] arrayParam = new SqlParameter[5] {            
                            new SqlParameter
                            {ParameterName = "@LOG_ID", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_ID}
                            ,new SqlParameter
                            {ParameterName = "@LOG_TYPE", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_TYPE}
                            ,new SqlParameter
                            {ParameterName = "@LOG_DATE_START", SqlDbType = System.Data.SqlDbType.DateTime,Value=LOG_DATE_START}
                            ,new SqlParameter
                            {ParameterName = "@LOG_STAT", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_STAT}
                            ,new SqlParameter
                            {ParameterName = "@LOG_ERROR", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_ERROR}
                            };
                            cmd.CommandTimeout = _Timeout * 60;

                            foreach (SqlParameter parameter in arrayParam)
                            {
                                if (parameter != null)
                                {
                                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && (parameter.Value == null))
                                    {
                                        parameter.Value = DBNull.Value;
                                    }
                                    cmd.Parameters.Add(parameter);
                                }
                            }

                            cmd.CommandText = "[dbo].[LogInsert]";
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.ExecuteNonQuery();

                        }
                        catch (Exception ex)
                        {
                            throw new Exception("{LogInsert} " + conn.Database + " " + ex.Message);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Error = ex.Message;
            }
            finally
            {
                if (!string.IsNullOrEmpty(Error))
                {
                    throw new Exception("{LogInsert} " + Error);
                }
            }
        }
        /// <summary>
        /// Calls [dbo].[LogUpdate] with the end date and status for a log id on the _Configuracion
        /// connection, with the same null-to-DBNull handling and double message prefix as the
        /// five-argument LogInsert.
        /// </summary>
        public void LogUpdate(
            string LOG_ID
            , string LOG_TYPE
            , DateTime LOG_DATE_END
                        , string LOG_STAT
            , string LOG_ERROR
            )

        {
            string Error = string.Empty;
            try
            {
                using (SqlConnection conn = new SqlConnection(_Configuracion))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        try
                        {
                            // @LOG_DATE_END takes the place of LOG_INSERT's start date; there are
                            // no start-date parameters here.
                            SqlParameter[] arrayParam = new SqlParameter[5] {            
                            new SqlParameter
                            {ParameterName = "@LOG_ID", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_ID}
                            ,new SqlParameter
                            {ParameterName = "@LOG_TYPE", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_TYPE}
                            ,new SqlParameter
                            {ParameterName = "@LOG_DATE_END", SqlDbType = System.Data.SqlDbType.DateTime,Value=LOG_DATE_END}                            
                            ,new SqlParameter
                            {ParameterName = "@LOG_STAT", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_STAT}
                            ,new SqlParameter
                            {ParameterName = "@LOG_ERROR", SqlDbType = System.Data.SqlDbType.VarChar,Value=LOG_ERROR}
                            };
                            cmd.CommandTimeout = _Timeout * 60;

                            foreach (SqlParameter parameter in arrayParam)
                            {
                                if (parameter != null)
                                {
                                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && (parameter.Value == null))
                                    {
                                        parameter.Value = DBNull.Value;
                                    }
                                    cmd.Parameters.Add(parameter);
                                }
                            }

                            cmd.CommandText = "[dbo].[LogUpdate]";
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.ExecuteNonQuery();
                        }

                        catch (Exception ex)
                        {
                            throw new Exception("{LogUpdate} " + conn.Database + " " + ex.Message);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Error = ex.Message;
            }
            finally
            {
                if (!string.IsNullOrEmpty(Error))
                {
                    // A failure during execution reads "{LogUpdate} {LogUpdate} <database>
                    // <message>", and a failed open reads only "{LogUpdate} <message>".
                    throw new Exception("{LogUpdate} " + Error);
                }
            }

        }

        /// <summary>
        /// Runs [dbo].[LogDelete] with no parameters on the _Configuracion connection, so the
        /// procedure alone decides which rows go.
        /// </summary>
        public void LogDelete()
        {
            string Error = string.Empty;
            try
            {
                using (SqlConnection conn = new SqlConnection(this._Configuracion))
                {
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        try
                        {
                            if (conn.State == ConnectionState.Closed)
                                conn.Open();
                            cmd.CommandTimeout = _Timeout * 60;
                            cmd.CommandText = "[dbo].[LogDelete]";
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.ExecuteNonQuery();

                        }
                        catch (Exception ex)
                        {
                            // The inner rethrow keeps only the message, with no database name, so
                            // callers see "{LogDelete} <message>".
                            throw new Exception(ex.Message);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Error = ex.Message;
            }
            finally
            {
                if (!string.IsNullOrEmpty(Error))
                {
                    throw new Exception("{LogDelete} " + Error);
                }
            }
        }

        /// <summary>
        /// Runs a stored procedure named by the caller in SP on the intermediate connection,
        /// passing seven fixed-name parameters.
        /// </summary>
        public void Confirmacion(
             string SP
           , string EMPRESA_CODIGO
           , string PEDIDO_CODIGO
           , int ESTADO
           , string REFERENCIA
           , string RESULTADO_SAP
            , string DocEntry
            , string DocNum
            )
        {
            string Error = string.Empty;
            try
            {
                using (SqlConnection conn = new SqlConnection(_Configuracion_intermedia))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        try
                        {
                            // Unlike LogInsert, values are added exactly as given; no step
                            // replaces null with DBNull.
                            cmd.Parameters.Add(new SqlParameter("@EMPRESA_CODIGO", System.Data.SqlDbType.VarChar) { Value = EMPRESA_CODIGO });
                            cmd.Parameters.Add(new SqlParameter("@PEDIDO_CODIGO", System.Data.SqlDbType.VarChar) { Value = PEDIDO_CODIGO });
                            cmd.Parameters.Add(new SqlParameter("@ESTADO", System.Data.SqlDbType.Int) { Value = ESTADO });
                            cmd.Parameters.Add(new SqlParameter("@REFERENCIA", System.Data.SqlDbType.VarChar) { Value = REFERENCIA });
                            cmd.Parameters.Add(new SqlParameter("@RESULTADO_SAP", System.Data.SqlDbType.VarChar) { Value = RESULTADO_SAP });
                            cmd.Parameters.Add(new SqlParameter("@DocEntry", System.Data.SqlDbType.VarChar) { Value = DocEntry });
                            cmd.Parameters.Add(new SqlParameter("@DocNum", System.Data.SqlDbType.VarChar) { Value = DocNum });
                            cmd.CommandTimeout = _Timeout * 60;
                            // SP is used as the procedure name as it is, so it must name an
                            // existing procedure on the _Configuracion_intermedia database.
                            cmd.CommandText = SP;
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // The inner message names the procedure that ran, for example "{X}
                            // <database> <message>" when SP is "X".
                            throw new Exception("{" + SP + "} " + conn.Database + " " + ex.Message);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Error = ex.Message;
            }
            finally
            {
                if (!string.IsNullOrEmpty(Error))
                {
                    // The outer prefix is the same fixed text whatever SP is, so the full message
                    // reads "{mapping_error_Insert} {SP} <database> <message>".
                    throw new Exception("{mapping_error_Insert} " + Error);
                }
            }
        }



        /// <summary>
        /// Runs the named stored procedure on the ixdalor_db connection and returns every result
        /// set it produces.
        /// </summary>
        public System.Data.DataSet Document_Select(string sp)
        {
            System.Data.DataSet dataset = new System.Data.DataSet();
            string Error = string.Empty;
            try
            {
                using (SqlConnection conn = new SqlConnection(Properties.Settings.Default.ixdalor_db))
                {
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        try
                        {
                            if (conn.State == ConnectionState.Closed)
                                conn.Open();
                            cmd.CommandTimeout = _Timeout * 60;
                            cmd.CommandText = sp;
                            cmd.CommandType = CommandType.StoredProcedure;
                            SqlDataAdapter sqlda = new SqlDataAdapter(cmd);
                            // Fill adds one DataTable per result set; a procedure that returns no
                            // result set leaves the DataSet with no tables.
                            sqlda.Fill(dataset);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("{" + sp + "} " + conn.Database + " - " + ex.Message);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Rethrown at once with only the message, so callers get "{sp} <database> -
                // <message>" as a plain Exception; on success, the filled DataSet is returned.
                Error = ex.Message;
                throw new Exception(Error);
            }
            return dataset;
        }

        /// <summary>
        /// Returns 1 if the chosen table has any rows and 0 otherwise. A transaccion above zero
        /// counts Settings.tabla, and zero or less counts tabla1. The 1/0 result fits the &gt; 0
        /// test that EntregarRespuestaIxdalor and ExtraerReintentos apply to validartransaccion.
        /// </summary>
        public int ValidarTransaccion(int transaccion)
        {
            // Seleccionamos la tabla y base de datos respectivas
            string tabla = ((transaccion > 0) ? Properties.Settings.Default.tabla : Properties.Settings.Default.tabla1).Replace("]", "]]");
            // Doubling ']' keeps a setting value inside its bracketed identifier; a name such as
            // a]b becomes [a]]b].
            string baseDatos = Properties.Settings.Default.bd.Replace("]", "]]");  

            // Table and database names cannot be SQL parameters, so they are joined into the text,
            // relying on the brackets and the escaping above.
            string query = "SELECT COUNT(*) FROM [" + baseDatos + "].[dbo].[" + tabla + "]";

            using (SqlConnection conn = new SqlConnection(Properties.Settings.Default.ixdalor_db))
            {
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }

                    cmd.CommandTimeout = _Timeout * 60;

                    // COUNT(*) returns an int, and Convert turns the boxed value into the count;
                    // no try block surrounds this, so database errors reach the caller unchanged.
                    int count = Convert.ToInt32(cmd.ExecuteScalar());

                    return (count > 0) ? 1 : 0;
                }
            }
        }

        /// <summary>
        /// Runs the given text as a plain Text command on the intermediate connection, without
        /// parameters or error wrapping; exceptions reach the caller unchanged.
        /// </summary>
        public void Excecute(string query)
        {
            using (SqlConnection conn = new SqlConnection(_Configuracion_intermedia))
            {
                if (conn.State == ConnectionState.Closed)
                    conn.Open();
                using (SqlCommand cmd = new SqlCommand("", conn))
                {
                    cmd.CommandTimeout = _Timeout * 60;
                    cmd.CommandText = query;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Joins the rows of the DataSet's first table into one text value and writes it, with the
        /// procesado and rei values, to the row matched by ped_cod and cons in AD_TBL_PEDIDO or
        /// AD_TBL_RC. It then sets the end date of the matching log row through ActualizarFechaLog.
        /// </summary>
        public void EntregarRespuestaIxdalor(System.Data.DataSet dataSet,string ped_cod,string cons,int procesado,int rei,int validartransaccion)
        {
            using (SqlConnection conn = new SqlConnection(Properties.Settings.Default.ixdalor_db))
            {
                using (SqlCommand cmd = new SqlCommand("", conn))
                {
                    try
                    {
                        if (conn.State == ConnectionState.Closed)
                            conn.Open();
                        cmd.CommandTimeout = _Timeout * 60;
                        cmd.Connection = conn;

                        System.Text.StringBuilder cadenaBuilder = new System.Text.StringBuilder();

                        // Iterar a través de las filas del dataSet y concatenar los datos
                        foreach (System.Data.DataRow row in dataSet.Tables[0].Rows)
                        {
                            // Convert.ToInt32 throws on DBNull or non-numeric text, and a missing
                            // column throws too; these and a DataSet with no tables all end in the
                            // catch below.
                            int f_nro_linea = Convert.ToInt32(row["f_nro_linea"]);
                            string f_tipo_reg = row["f_tipo_reg"].ToString();
                            string f_subtipo_reg = row["f_subtipo_reg"].ToString();
                            string f_version = row["f_version"].ToString();
                            string f_nivel = row["f_nivel"].ToString();
                            string f_valor = row["f_valor"].ToString();
                            string f_detalle = "[" + row["f_detalle"].ToString() + "]";
                            // Each row becomes "nro;tipo;subtipo;version;nivel;valor;[detalle] ".
                            // For example, 1, A, B, 01, 2, X and ok give "1;A;B;01;2;X;[ok] ", and
                            // the trim below removes the last trailing space. An empty table
                            // yields an empty string.
                            cadenaBuilder.Append(string.Format("{0};{1};{2};{3};{4};{5};{6} ", f_nro_linea, f_tipo_reg, f_subtipo_reg, f_version, f_nivel, f_valor, f_detalle));
                        }
                        // Obtener el resultado concatenado como un string
                        string resultadoSiesa = cadenaBuilder.ToString().Trim(); // Trim para eliminar el último separador

                        // Construir la consulta SQL

                        string baseDatos = Properties.Settings.Default.bd.Replace("]", "]]");
                        // Both statements match on the code and reference columns, so ped_cod
                        // holds PEDIDO_CODIGO or PAGO_CODIGO depending on validartransaccion.
                        string query = (validartransaccion>0)?
                             "UPDATE [" + baseDatos + "].[dbo].[AD_TBL_PEDIDO] SET RESULTADO_SIESA = @resultadoSiesa, PROCESADO=@procesado,Reintentos=@rei    WHERE PEDIDO_CODIGO = @PedCod and f430_referencia=@cons" :
                             "UPDATE [" + baseDatos + "].[dbo].[AD_TBL_RC] SET RESULTADO_SIESA = @resultadoSiesa, PROCESADO=@procesado,Reintentos=@rei    WHERE PAGO_CODIGO = @PedCod and f357_referencia=@cons";

                        // Parámetros SQL
                        cmd.Parameters.Clear();
                        // AddWithValue takes the SQL type from the .NET value, so strings are sent
                        // as nvarchar and ints as int.
                        cmd.Parameters.AddWithValue("@resultadoSiesa", resultadoSiesa);
                        cmd.Parameters.AddWithValue("@procesado", procesado);
                        cmd.Parameters.AddWithValue("@PedCod", ped_cod);
                        cmd.Parameters.AddWithValue("@cons", cons);
                        cmd.Parameters.AddWithValue("@rei",rei);

                        cmd.CommandText = query;
                        cmd.ExecuteNonQuery();

                        // The success message prints whatever number of rows ExecuteNonQuery
                        // reports, including zero.
                        Console.WriteLine((validartransaccion>0)? "PEDIDO:" + "-" + cons + "-" + "actualizado correctamente en la tabla AD_TBL_PEDIDO." :"PAGO:" + "-" + cons + "-" + "actualizado correctamente en la tabla AD_TBL_RC.");

                         // The log id is cons, a dash and ped_cod, with all spaces removed; cons
                         // "F 12" and ped_cod "P9" give "F12-P9".
                         string newID = (cons + "-" + ped_cod).Replace(" ", "");
                         // ActualizarFechaLog catches its own errors, so this call does not reach
                         // the catch below.
                         ActualizarFechaLog(newID);
                    }
                    catch (Exception ex)
                    {
                        // Every failure in this method, whether in reading rows, updating or
                        // opening, is printed and swallowed, so the caller cannot tell success
                        // from failure.
                        Console.WriteLine("Error al actualizar datos: " + ex.Message);
                    }
                }
            }

            
        }

        /// <summary>
        /// Sets LOG_DATE_END in RSALES_SYNC_LOG to the local current time for the given log id.
        /// </summary>
        public void ActualizarFechaLog(string id) {

            // The truncation below runs before the try, so a null id throws NullReferenceException
            // to the caller, and an id of 25 characters is cut to its first 20.
            using (SqlConnection conn = new SqlConnection(Properties.Settings.Default.ixdalor_db))
            {
               
                // Asegurar que el ID cumple con el límite de 20 caracteres
                string newID = id.Substring(0, Math.Min(20, id.Length));

                try
                {
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        if (conn.State == ConnectionState.Closed)
                            conn.Open();
                        cmd.CommandTimeout = _Timeout * 60;
                        cmd.Connection = conn;

                        string baseDatos = Properties.Settings.Default.bd.Replace("]", "]]");

                        // Only the database name is joined into the text; the date and id are sent
                        // as parameters.
                        string query = "UPDATE [" + baseDatos + "].[dbo].[RSALES_SYNC_LOG]  SET LOG_DATE_END = @FechaActual WHERE LOG_ID = @newid";

                        // DateTime.Now is local server time, not UTC.
                        cmd.Parameters.AddWithValue("@FechaActual", DateTime.Now);
                        cmd.Parameters.AddWithValue("@newid", newID);

                        cmd.CommandText = query;
                        cmd.ExecuteNonQuery();

                        Console.WriteLine("Fecha actualizada correctamente en la tabla RSALES_SYNC_LOG.");
                    }
                }       
                catch (Exception)                
                {
                    // Any failure is printed and swallowed, including an id that matches no row
                    // (which is not an error at all and prints the success line).
                    Console.WriteLine("No se actualizó la fecha correctamente en la tabla RSALES_SYNC_LOG.");
                }
            }
         }


        /// <summary>
        /// Returns the Reintentos value of the row whose code matches, reading AD_TBL_PEDIDO when
        /// validartransaccion is above zero and AD_TBL_RC otherwise.
        /// </summary>
        public int ExtraerReintentos(string transaccionCodigoABuscar,int validartransaccion)
        {
            int reintentos = 0;

            string baseDatos = Properties.Settings.Default.bd.Replace("]", "]]");

            // When several rows match, ExecuteScalar returns the first column of the first row
            // only.
            string query = (validartransaccion > 0) ? "SELECT Reintentos FROM [" + baseDatos + "].[dbo].[AD_TBL_PEDIDO] WHERE PEDIDO_CODIGO = @pedidoCodigoABuscar" :
                            "SELECT REINTENTOS FROM [" + baseDatos + "].[dbo].[AD_TBL_RC] WHERE PAGO_CODIGO = @pedidoCodigoABuscar";

            using (SqlConnection conn = new SqlConnection(Properties.Settings.Default.ixdalor_db))
            {
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }

                    cmd.CommandTimeout = _Timeout * 60;

                    cmd.Parameters.AddWithValue("@pedidoCodigoABuscar", transaccionCodigoABuscar);

                    object result = cmd.ExecuteScalar();

                    // No matching row gives null and a NULL column gives DBNull; both leave the
                    // result at 0, so "no row" and "zero retries" look the same to the caller.
                    if (result != null && result != DBNull.Value)
                    {
                        reintentos = Convert.ToInt32(result);
                    }

                    return reintentos;
                }
            }
        }

        /// <summary>
        /// Sets PROCESADO to 1 in AD_TBL_PEDIDO for rows whose LOG_ID matches, then writes a log
        /// row.
        /// </summary>
        public void ActualizarEstadoPed(string id)
        {
            using (SqlConnection conn = new SqlConnection(Properties.Settings.Default.ixdalor_db))
            {
                int procesado = 1;

                try
                {
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        if (conn.State == ConnectionState.Closed)
                            conn.Open();
                        cmd.CommandTimeout = _Timeout * 60;
                        cmd.Connection = conn;

                        string baseDatos = Properties.Settings.Default.bd.Replace("]", "]]");

                        // This update matches on LOG_ID, whereas ActualizarReintentos matches
                        // AD_TBL_PEDIDO on PEDIDO_CODIGO.
                        string query = "UPDATE [" + baseDatos + "].[dbo].[AD_TBL_PEDIDO] SET PROCESADO = @procesado WHERE LOG_ID = @id";

                        cmd.Parameters.AddWithValue("@procesado", procesado);
                        cmd.Parameters.AddWithValue("@id", id);

                        cmd.CommandText = query;
                        cmd.ExecuteNonQuery();

                        Console.WriteLine("Pedido actualizado correctamente en la tabla [AD_TBL_PEDIDO].");

                        string Info = "Pedido actualizado correctamente en la tabla [AD_TBL_PEDIDO]";
                        // This resolves to the five-argument LogInsert, so LOG_ID is id, LOG_TYPE
                        // is "DOCUMENT", LOG_DATE_START is now, LOG_STAT is the current time as
                        // text and LOG_ERROR is Info. LogInsert opens its own connection while
                        // this one is still open.
                        LogInsert(id, "DOCUMENT", DateTime.Now, DateTime.Now.ToString(), Info);
                    }
                }
                catch (Exception)
                {
                    // This catch also absorbs exceptions from LogInsert, so a logging failure
                    // after a successful update prints here and is not rethrown.
                    Console.WriteLine("No se actualizó la fecha correctamente en la tabla RSALES_SYNC_LOG.");
                }
            }

        }

        /// <summary>
        /// Stores rei as the Reintentos value for the AD_TBL_PEDIDO row with PEDIDO_CODIGO equal to
        /// id, then logs the change.
        /// </summary>
        public void ActualizarReintentos(string id, int rei)
        {
            using (SqlConnection conn = new SqlConnection(Properties.Settings.Default.ixdalor_db))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        if (conn.State == ConnectionState.Closed)
                            conn.Open();
                        cmd.CommandTimeout = _Timeout * 60;
                        cmd.Connection = conn;

                        string baseDatos = Properties.Settings.Default.bd.Replace("]", "]]");

                        // Only AD_TBL_PEDIDO is updated; no branch covers AD_TBL_RC as in
                        // ExtraerReintentos.
                        string query = "UPDATE [" + baseDatos + "].[dbo].[AD_TBL_PEDIDO]  SET Reintentos = @rei WHERE PEDIDO_CODIGO = @id";

                        cmd.Parameters.AddWithValue("@rei", rei);
                        cmd.Parameters.AddWithValue("@id", id);

                        cmd.CommandText = query;
                        cmd.ExecuteNonQuery();

                        Console.WriteLine("Pedido actualizado correctamente en la tabla [AD_TBL_PEDIDO].");

                        string Info = "Pedido  actualizado correctamente en la tabla [AD_TBL_PEDIDO]";
                        // Uses the six-argument LogInsert with start and end both set to now and
                        // status "UPDATE"; exceptions from it end in the catch below and are only
                        // printed.
                        LogInsert(id, "DOCUMENT", DateTime.Now, DateTime.Now, "UPDATE", Info);
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("No se actualizó la fecha correctamente en la tabla RSALES_SYNC_LOG.");
                }
            }

        }
        #endregion

    }
}

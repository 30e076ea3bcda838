// Stand-in del servicio web WSUNOEE de Siesa UnoEE para desarrollo y pruebas: NO es el ERP.
// SOAP 1.1 sobre HTTP en 127.0.0.1 con ImportarXML y CrearConexionXML (document/literal); cada
// respuesta se calcula de la peticion: la conexion, el usuario, la clave y el formato de cada
// <Linea> del archivo plano de Siesa.
// Uso: WSUNOEE <url> <NombreConexion> <Usuario> <Clave>
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace OBVOLIA.Stubs
{
    class WSUNOEE
    {
        const string soap = "http://schemas.xmlsoap.org/soap/envelope/", tempuri = "http://tempuri.org/";
        static readonly HashSet<string> conexiones = new HashSet<string>();
        static string usuario, clave;

        static void Main(string[] args)
        {
            conexiones.Add(args[1]);
            usuario = args[2];
            clave = args[3];
            HttpListener http = new HttpListener();
            http.Prefixes.Add(args[0].TrimEnd('/') + "/");
            http.Start();
            Console.WriteLine("WSUNOEE (stand-in) escuchando en " + args[0]);
            while (true)
            {
                HttpListenerContext ctx = http.GetContext();
                try
                {
                    Responder(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    ctx.Response.StatusCode = 500;
                }
                ctx.Response.Close();
            }
        }

        static void Responder(HttpListenerContext ctx)
        {
            string accion = (ctx.Request.Headers["SOAPAction"] ?? "").Trim('"');
            string valor = XDocument.Load(ctx.Request.InputStream).Descendants(XName.Get("Body", soap)).First().Elements().First().Elements().First().Value;
            MemoryStream m = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(m, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", soap);
                w.WriteStartElement("soap", "Body", soap);
                if (accion == tempuri + "ImportarXML")
                {
                    DataSet ds = Importar(valor);
                    w.WriteStartElement("ImportarXMLResponse", tempuri);
                    w.WriteStartElement("ImportarXMLResult", tempuri);
                    ((IXmlSerializable)ds).WriteXml(w);
                    w.WriteEndElement();
                    w.WriteElementString("printTipoError", tempuri, ds.Tables[0].Rows.Count > 0 ? "1" : "0");
                }
                else if (accion == tempuri + "CrearConexionXML")
                {
                    w.WriteStartElement("CrearConexionXMLResponse", tempuri);
                    w.WriteElementString("CrearConexionXMLResult", tempuri, CrearConexion(valor));
                }
                else
                    throw new Exception("SOAPAction desconocida: " + accion);
            }
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(m.ToArray());
        }

        // Una fila por cada falla encontrada; ninguna si el documento se acepta.
        static DataSet Importar(string pvstrDatos)
        {
            DataTable t = new DataTable("Table");
            t.Columns.Add("f_nro_linea", typeof(int));
            foreach (string c in new[] { "f_tipo_reg", "f_subtipo_reg", "f_version" })
                t.Columns.Add(c, typeof(string));
            t.Columns.Add("f_nivel", typeof(int));
            t.Columns.Add("f_valor", typeof(string));
            t.Columns.Add("f_detalle", typeof(string));
            DataSet ds = new DataSet();
            ds.Tables.Add(t);
            try
            {
                XElement imp = XDocument.Parse(pvstrDatos).Root;
                string cia = ((string)imp.Element("IdCia") ?? "").Trim();
                string nombre = (string)imp.Element("NombreConexion");
                lock (conexiones)
                    if (!conexiones.Contains(nombre))
                        t.Rows.Add(0, "", "", "", 1, nombre, "La conexión " + nombre + " no existe");
                if ((string)imp.Element("Usuario") != usuario || (string)imp.Element("Clave") != clave)
                    t.Rows.Add(0, "", "", "", 1, (string)imp.Element("Usuario"), "Usuario o clave no válidos");
                // Only the record numbering, the numeric header fields, the company and the 0000
                // and 9999 first and last records are checked. A document with no faults is not
                // stored anywhere, whereas the real service imports it into the ERP.
                List<string> lineas = imp.Descendants("Linea").Select(l => l.Value.PadRight(18)).ToList();
                for (int i = 0; i < lineas.Count; i++)
                {
                    string nro = lineas[i].Substring(0, 7), tipo = lineas[i].Substring(7, 4), sub = lineas[i].Substring(11, 2),
                        ver = lineas[i].Substring(13, 2), comp = lineas[i].Substring(15, 3);
                    Action<string, string> falla = (v, detalle) => t.Rows.Add(Digitos(nro) ? int.Parse(nro) : 0, tipo, sub, ver, 1, v, detalle);
                    if (!Digitos(nro) || int.Parse(nro) != i + 1)
                        falla(nro, "El número de registro debe ser " + (i + 1).ToString("0000000"));
                    if (!Digitos(tipo)) falla(tipo, "El tipo de registro no es numérico");
                    if (!Digitos(sub)) falla(sub, "El subtipo de registro no es numérico");
                    if (!Digitos(ver)) falla(ver, "La versión del registro no es numérica");
                    if (!Digitos(comp)) falla(comp, "La compañía no es numérica");
                    else if (comp.TrimStart('0') != cia.TrimStart('0')) falla(comp, "La compañía no corresponde a IdCia " + cia);
                    if (i == 0 && tipo != "0000") falla(tipo, "El primer registro debe ser de tipo 0000");
                    if (i == lineas.Count - 1 && tipo != "9999") falla(tipo, "El último registro debe ser de tipo 9999");
                }
            }
            catch (XmlException ex)
            {
                t.Rows.Add(0, "", "", "", 1, "", ex.Message);
            }
            return ds;
        }

        static bool Digitos(string s)
        {
            return Regex.IsMatch(s, "^[0-9]+$");
        }

        static string CrearConexion(string xml)
        {
            try
            {
                XElement c = XDocument.Parse(xml).Root;
                string nombre = (string)c.Element("NombreConexion");
                if (c.Name != "Conexion" || string.IsNullOrEmpty(nombre))
                    return "El documento no es una <Conexion> con NombreConexion";
                lock (conexiones)
                    conexiones.Add(nombre);
                return "Conexión " + nombre + " creada";
            }
            catch (XmlException ex)
            {
                return ex.Message;
            }
        }
    }
}

/*
 * Builds an XML description of a database connection, escapes its dollar and percent signs as
 * entities, passes it to the web service client's CrearConexionXML call and returns the escaped
 * text. The client is created with the object, and each call rebuilds conexion_nombre from
 * scratch.
 */
using System;
using OBVOLIA.ServiceReference1;

namespace OBVOLIA
{
    class Conexion_WS
    {
        private String conexion_nombre = "";


        WSUNOEESoapClient ws = new WSUNOEESoapClient();

        public String CrearConexionWS()
        {
            
            //proyecto
            conexion_nombre = @"<?xml version=""1.0""?>	
                      <Conexion>
                     <NombreConexion>UnoEE_Empresa_Real</NombreConexion>
                     <Tipo BD>SQL Server</Tipo BD>
                     <NombreBD>UnoEE_Empresa_Real</NombreBD> 
                     <NombreServidorBD>db.example</NombreServidorBD> 
                     <UsuarioBD>USUARIO_BD</UsuarioBD> 
                     <ClaveBD>CLAVE_BD</ClaveBD>
                     <NumConexionImpo>7</NumConexionImpo>
                     </Conexion>";

            // Each "$" becomes "&amp;dollar;" and each "%" becomes "&amp;percnt;". The inserted
            // text holds neither sign, so swapping the two Replace calls gives the same result.
            conexion_nombre = conexion_nombre.Replace("$", "&amp;dollar;").Replace("%", "&amp;percnt;");

            // The caller gets back exactly the escaped text that was sent here.
            ws.CrearConexionXML(conexion_nombre);

            return conexion_nombre;
        }
    }
}

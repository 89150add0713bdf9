/*
 * Test helpers that build an ADESFA receta request and run it through
 * Transaccion.EnviarValidacion. Receta fills in the financiador, action code, credential and
 * prestador. Validar writes the message into a fresh temporary IDA folder, processes it with
 * sibling RTA and BKP folders, and returns the RTA text.
 */
namespace ValidadorMIDERIO.Tests {
    using System;
    using System.IO;
    using ValidadorMIDERIO;

    static class Mensajes {

        /// <summary>
        /// Each argument is pasted into the XML unescaped, so an empty credencial yields an empty
        /// Numero element.
        /// </summary>
        public static string Receta(string financiador, string codAccion = "290020", string credencial = "123456", string prestador = "000123") {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<MensajeADESFA><EncabezadoMensaje>" +
                   "<NroReferencia> 0 </NroReferencia><TipoMsj>200</TipoMsj><CodAccion>" + codAccion + "</CodAccion>" +
                   "<Software><Nombre>FARMACIA</Nombre><Version>1</Version></Software>" +
                   "<Validador><Nombre></Nombre><Version>1</Version></Validador>" +
                   "<Prestador><Cuit>20123456789</Cuit><Codigo>" + prestador + "</Codigo></Prestador></EncabezadoMensaje>" +
                   "<EncabezadoReceta><Financiador><Codigo>" + financiador + "</Codigo><Nombre></Nombre></Financiador>" +
                   "<Credencial><Numero>" + credencial + "</Numero><Plan>01</Plan><EsProvisorio>N</EsProvisorio></Credencial>" +
                   "<Beneficiario><NroDoc>0012345678</NroDoc></Beneficiario></EncabezadoReceta>" +
                   "<DetalleReceta><Item><Diagnostico>X</Diagnostico><CodAccion>1</CodAccion></Item></DetalleReceta></MensajeADESFA>";
        }

        // Deja el mensaje en una IDA nueva, corre la transaccion como lo hace Validador y devuelve la respuesta de RTA.
        public static string Validar(string mensaje, out DirectoryInfo ida) {
            // The N format gives 32 hex digits with no hyphens, so each call gets its own root and
            // runs never share folders.
            var raiz = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            ida = raiz.CreateSubdirectory("IDA");
            File.WriteAllText(Path.Combine(ida.FullName, "receta.xml"), mensaje);
            // The response is expected in RTA under the request's file name, receta.xml.
            new Transaccion().EnviarValidacion(ida, raiz.CreateSubdirectory("RTA"), raiz.CreateSubdirectory("BKP"));
            // If no response was written, ReadAllText throws and the test fails.
            return File.ReadAllText(Path.Combine(raiz.FullName, "RTA", "receta.xml"));
        }
    }
}

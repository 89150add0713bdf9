/*
 * Loads an XML request from disk, sends its root element, wrapped by Transaccion.SobreValidar, to
 * the URL in the RUTAPAMI setting, and saves the returned MensajeADESFA block as the response
 * file.
 */
namespace ValidadorMIDERIO {
    using System;
    using System.IO;
    using System.Xml;
    using System.Configuration;

    public class ClassConcentrador31PamiNroBenef {

        public void primer_paso_XmlValida(string nomArchIda, string archivo, string archivoRta) {
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps Load from fetching external DTDs or entities named in the
            // request.
            doc.XmlResolver = null;
            doc.Load(archivo);

            string respuesta = Transaccion.HttpPost(ConfigurationManager.AppSettings["RUTAPAMI"], Transaccion.SobreValidar(doc.DocumentElement.OuterXml));
            // A null reply becomes empty, so the search below throws instead of failing on null.
            respuesta = (respuesta ?? "").Replace("&lt;", "<").Replace("&gt;", ">");

            int inicio = respuesta.IndexOf("<MensajeADESFA");
            int fin = respuesta.LastIndexOf("</MensajeADESFA>");
            if (inicio == -1 || fin < inicio) {
                throw new Exception("El concentrador PAMI no devolvio respuesta para " + nomArchIda);
            }
            // The length adds 16, the length of the closing tag, so the tag is kept: with inicio
            // 10 and fin 100, 106 characters are written.
            File.WriteAllText(archivoRta, respuesta.Substring(inicio, fin + "</MensajeADESFA>".Length - inicio));
        }
    }
}

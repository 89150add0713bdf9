/*
 * Validates prescription messages dropped as XML files in an input folder and writes each answer
 * as an XML file of the same name in a response folder. EnviarValidacion takes every file in one
 * pass: it makes a backup copy, normalises the shared headers and then branches on the Financiador
 * code. One branch sends the text to a generated WCF client. One rewrites the message to the 3.1.0
 * layout for an external concentrator. One calls a second WCF client and reads the raw reply
 * through a message inspector. The default branch wraps the message in a SOAP envelope, posts it
 * to a URL from configuration, and moves the Rta block ahead of TipoMsj. Any failure becomes an
 * error response from InformarError, which is tagged with the DondeEstoy step marker.
 */
namespace ValidadorMIDERIO {
    using System;
    using System.Text;
    using System.IO;
    using System.Xml;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Text.RegularExpressions;
    using System.Configuration;
    using ValidadorMIDERIO.WebServiceVALIDACOFA;
    using ValidadorMIDERIO.WebServiceVALIOS;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public class Transaccion {

        /// <summary>
        /// Both folders are stored on the instance so that InformarError, which needs dirRta, can
        /// be called from helper methods.
        /// </summary>
        public DirectoryInfo dirIda { get; set; }
        public DirectoryInfo dirRta { get; set; }
        /// <summary>
        /// Step marker, updated as processing advances and written as the first field of every
        /// error Descripcion. For example, "5|message|" means the failure came after the working
        /// file was deleted.
        /// </summary>
        public string DondeEstoy { get; set; }

        /// <summary>
        /// The working file in dirIda is deleted on every path it reaches, so a file is attempted
        /// only once per pass. An answer or an error response is left in dirRta, except when no
        /// route URL is configured. Errors are kept per file, so one bad file does not stop the
        /// rest.
        /// </summary>
        public void EnviarValidacion(DirectoryInfo dirIda, DirectoryInfo dirRta, DirectoryInfo dirBackup) {
            DondeEstoy = "1";
            this.dirIda = dirIda;
            this.dirRta = dirRta;
            try {
                // GetFiles takes a snapshot of the folder, so files that arrive during the pass
                // wait for the next timer tick.
                foreach (var file in dirIda.GetFiles("*.xml")) {
                    if (file.Exists) {
                        var archivo = file.FullName;
                        var archivoXML = file.Name;

                        try {
                            // File.Copy does not overwrite here, so an existing backup makes it
                            // throw, and that error is ignored. The backup is replaced with the
                            // final text further down.
                            File.Copy(archivo, string.Format("{0}\\{1}", dirBackup.FullName, archivoXML));
                        } catch (Exception) {
                        }

                        StreamReader sr;
                        string txt;

                        XmlDocument doc;
                        XmlNode node;
                        XmlNode encabezado;
                        bool IsAnulacionVOS;

                        try {
                            DondeEstoy = "2";

                            sr = new StreamReader(archivo);
                            txt = sr.ReadToEnd();
                            sr.Close();                         

                            doc = new XmlDocument();
                            // With no resolver, DTDs and external entities referenced by the
                            // incoming file are not fetched.
                            doc.XmlResolver = null;
                            doc.LoadXml(txt);

                            node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/NroReferencia");
                            if (node != null) {
                                node.InnerText = node.InnerText.Trim();
                            }

                            encabezado = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");
                            // A missing CodAccion element throws a NullReferenceException, which
                            // the per-file catch turns into an error response. Only the exact text
                            // "20010" marks a cancellation, and that flag is used only by the
                            // 119302 branch.
                            IsAnulacionVOS = encabezado["CodAccion"].InnerText == "20010";

                            node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Prestador");
                            // Leading zeros are removed first and then whitespace, and the result
                            // is written back into the document. For example, "000123 " becomes
                            // "123 " and then "123". An all-zero code becomes "", which the
                            // 500807/10445 branch rejects.
                            string nroPrestador = node["Codigo"].InnerText = node["Codigo"].InnerText.TrimStart(new char[] { '0' }).Trim();
                            node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Financiador");
                            // The trimmed Financiador code chooses the branch below and is
                            // compared as exact, case-sensitive text.
                            string validador = node["Codigo"].InnerText = node["Codigo"].InnerText.Trim();

                            // Every EncabezadoMensaje element is visited. For 500807 and 10445 the
                            // first VersionMsj is removed. For any other code, VersionMsj is
                            // forced to "3", and it is created when it is missing.
                            var nodoEncabezadoMensaje = doc.GetElementsByTagName("EncabezadoMensaje");
                            foreach (XmlElement xmlEncabezadoMensaje in nodoEncabezadoMensaje) {
                                var nodoVersionMsj = xmlEncabezadoMensaje.GetElementsByTagName("VersionMsj");

                                if (nodoVersionMsj[0] == null) {
                                    if (validador != "500807" && validador != "10445") {
                                        XmlNode nuevoNodoVersionMsj = doc.CreateNode(XmlNodeType.Element, "VersionMsj", null);
                                        nuevoNodoVersionMsj.InnerText = "3";
                                        xmlEncabezadoMensaje.AppendChild(nuevoNodoVersionMsj);
                                    }
                                } else {
                                    if (validador == "500807" || validador == "10445") {
                                        xmlEncabezadoMensaje.RemoveChild(nodoVersionMsj[0]);
                                    } else {
                                        nodoVersionMsj[0].InnerText = "3";
                                    }
                                }
                            }

                            // Leading zeros of NroDoc are removed, for example "0012345" becomes
                            // "12345", and an all-zero value becomes empty. POLICIA keeps its
                            // value unchanged.
                            if (validador != "POLICIA") {
                                node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Beneficiario");
                                if (node != null) {
                                    string nroDoc = node["NroDoc"].InnerText;
                                    node["NroDoc"].InnerText = nroDoc.TrimStart(new char[] { '0' });
                                }
                            }

                            // Only a form number that is exactly "01" is blanked, and only for
                            // these two codes.
                            if (validador == "OSPICAL" || validador == "POLICIA") {
                                node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Formulario");
                                if (node != null) {
                                    string nroFormulario = node["Numero"].InnerText;
                                    if (nroFormulario == "01") {
                                        node["Numero"].InnerText = "";
                                    }
                                }
                            }

                            node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial");
                            // Credencial and Plan are required. If either is missing the code
                            // throws and the file gets an error response.
                            string plan = node["Plan"].InnerText;
                            node["Plan"].InnerText = plan.TrimStart(new char[] { '0' });

                            // From here on, node still points at EncabezadoMensaje/Validador, and
                            // the default branch writes Nombre and Version into it later.
                            node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Validador");
                            if (string.IsNullOrEmpty(node["Nombre"].InnerText)) {
                                node["Nombre"].InnerText = "PAMI";
                            }

                            string resultadoTransaccion = "";
                            // The message is saved indented as UTF-8 without a BOM and read back
                            // as text. The file is deleted before the call, so a failed call
                            // leaves no file to retry.
                            if (validador == "IOSFA") {
                                //##2.2.0
                                DondeEstoy = "3";

                                XmlWriterSettings setting;
                                setting = new XmlWriterSettings();
                                setting.Indent = true;
                                setting.Encoding = new UTF8Encoding(false);

                                using (var writer = XmlWriter.Create(archivo, setting)) {
                                    doc.Save(writer);
                                }
                                DondeEstoy = "4";

                                sr = new StreamReader(archivo);
                                txt = sr.ReadToEnd();
                                sr.Close();

                                DondeEstoy = "5";
                                try {
                                    File.Delete(archivo);
                                } catch (Exception) {
                                }

                                WebServiceVALIDACOFA.ValidacionPortClient validador01 = new ValidadorMIDERIO.WebServiceVALIDACOFA.ValidacionPortClient();
                                // The fixed arguments are passed as they stand, and the service
                                // reply string becomes the response file content.
                                resultadoTransaccion = validador01.validarXML("1.0", "000001", "X", "0", txt);
                                validador01.Close();

                            } else if (validador == "500807" || validador == "10445") {

                                //cambios para la 3.1.0

                                var codAccion = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/CodAccion").InnerText;

                                //Prestador -> CUIT
                                node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Prestador");
                                // Cuit must already exist under Prestador. If it is missing, this
                                // line throws.
                                node["Cuit"].InnerText = "0";

                                //EncabezadoMensaje -> SetCaracteres
                                node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");
                                XmlNode sc = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/SetCaracteres");
                                if (sc != null) {
                                    node.RemoveChild(sc);
                                }

                                //Credencial -> cvc2
                                var credencial = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial");
                                // The optional cvc2 child is removed only when it is present.
                                var cvc2 = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial/cvc2");
                                if (cvc2 != null) {
                                    credencial.RemoveChild(cvc2);
                                }

                                //Validador -> CodigoADESFA
                                if (codAccion != "490220" && codAccion != "490120") {
                                    // For actions other than 490220 and 490120, a new Validador
                                    // element with CodigoADESFA "0" and Nombre "PAMI" becomes the
                                    // first child of EncabezadoReceta.
                                    node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta");
                                    XmlElement nodoValidador = doc.CreateElement("Validador");
                                    XmlNode nuevoNodo = nodoValidador.AppendChild(doc.CreateElement("CodigoADESFA"));
                                    nuevoNodo.InnerText = "0";

                                    nuevoNodo = nodoValidador.AppendChild(doc.CreateElement("Nombre"));
                                    nuevoNodo.InnerText = "PAMI";

                                    node.PrependChild(nodoValidador);
                                }

                                //Prescriptor -> TipoPrescriptor -> trim
                                node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Prescriptor");
                                // Both Prescriptor and TipoPrescriptor are optional here.
                                // Whitespace is trimmed only when both exist.
                                if (node != null) {
                                    XmlElement tipoPrescriptor = node["TipoPrescriptor"];
                                    if (tipoPrescriptor != null) {
                                        tipoPrescriptor.InnerText = tipoPrescriptor.InnerText.Trim();
                                    }
                                }

                                //ENVIO A WS LFIP

                                DondeEstoy = "3";

                                // SetNamedItem replaces any existing version attribute on the
                                // root, so the root ends up with exactly one version of "3.1.0".
                                XmlAttribute atributo = doc.CreateAttribute("version");
                                atributo.Value = "3.1.0";
                                node = doc.SelectSingleNode("/MensajeADESFA");
                                node.Attributes.SetNamedItem(atributo);

                                // nroPrestador was already stripped of zeros and spaces, so "0000"
                                // counts as blank. The thrown message ends up in the error
                                // response through the general catch.
                                if (string.IsNullOrWhiteSpace(nroPrestador)) {
                                    try {
                                        File.Delete(archivo);
                                    } catch (Exception) {
                                    }
                                    throw new System.Exception("Numero de prestador en blanco, reintente de validar");
                                }

                                #region agregar nodos Codigo ADESFA

                                // The same node is reused: each CreateNode makes a new element
                                // before it is inserted, so no element is attached in two places.
                                XmlNode nuevoNodoCodADESFA = null;
                                //agregar nodos Codigo ADESFA
                                /*
                                 1) nodo CodigoADESFA al inicio de EncabezadoMensaje/Software
                                 2) nodo CodigoADESFA al inicio de EncabezadoMensaje/Validador
                                 3) nodo CodigoADESFA al inicio de EncabezadoMensaje/Prestador
                                 4) nodo CodigoADESFA al inicio de EncabezadoReceta/Financiador 
                                 */

                                //1
                                var eeSoftware = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Software");
                                // The Software element must exist. Its Version child is removed
                                // and CodigoADESFA "0" is put first.
                                XmlNode versionSoftware = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Software/Version");
                                if (versionSoftware != null) {
                                    eeSoftware.RemoveChild(versionSoftware);
                                }
                                nuevoNodoCodADESFA = doc.CreateNode(XmlNodeType.Element, "CodigoADESFA", null);
                                nuevoNodoCodADESFA.InnerText = "0";
                                eeSoftware.PrependChild(nuevoNodoCodADESFA);

                                //2
                                var eeValidador = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Validador");
                                XmlNode versionValidador = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Validador/Version");
                                if (versionValidador != null) {
                                    eeValidador.RemoveChild(versionValidador);
                                }
                                nuevoNodoCodADESFA = doc.CreateNode(XmlNodeType.Element, "CodigoADESFA", null);
                                nuevoNodoCodADESFA.InnerText = "0";
                                eeValidador.PrependChild(nuevoNodoCodADESFA);

                                //3 
                                var eePrestador = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Prestador");
                                // Prestador gets CodigoADESFA "0" as its first child, ahead of the
                                // Codigo and Cuit already set.
                                nuevoNodoCodADESFA = doc.CreateNode(XmlNodeType.Element, "CodigoADESFA", null);
                                nuevoNodoCodADESFA.InnerText = "0";
                                eePrestador.PrependChild(nuevoNodoCodADESFA);
                                #endregion

                                //remplazar el nodo Tipo por vacio
                                var Formulario = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Formulario");
                                if (Formulario != null) {
                                    // If Formulario is present, Tipo is required and blanked.
                                    Formulario["Tipo"].InnerText = "";
                                }

                                //remplazar el nodo EsProvisorio por vacio
                                var Credencial = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial");
                                // Credencial is required here, as is its EsProvisorio child.
                                Credencial["EsProvisorio"].InnerText = "";

                                //eliminar el nodo Version
                                XmlNode eliminarVersion = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial/Version");
                                if (eliminarVersion != null) {
                                    Credencial.RemoveChild(eliminarVersion);
                                }

                                //cambiar el inicio del encabezado
                                var er = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta");
                                var beneficiario = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Beneficiario");
                                var financiador = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Financiador");

                                //si es anulacion de egreso, enviar 1ro Financiador y luego Beneficiario
                                nuevoNodoCodADESFA = doc.CreateNode(XmlNodeType.Element, "CodigoADESFA", null);
                                nuevoNodoCodADESFA.InnerText = "0";
                                financiador.PrependChild(nuevoNodoCodADESFA);

                                // For action 490220 only, Financiador is moved to sit immediately
                                // before Beneficiario inside EncabezadoReceta. Nothing happens
                                // when either one is missing.
                                if (codAccion == "490220") {
                                    if (beneficiario != null && financiador != null) {
                                        er.RemoveChild(financiador);
                                        er.InsertBefore(financiador, beneficiario);
                                    }
                                }

                                //todas las items de DetalleReceta
                                var detalleReceta = doc.SelectSingleNode("/MensajeADESFA/DetalleReceta");
                                if (detalleReceta != null) {
                                    // Every child of DetalleReceta is cast to XmlElement, so a
                                    // comment or text node there would throw an
                                    // InvalidCastException.
                                    foreach (XmlElement item in detalleReceta.ChildNodes) {
                                        for (int i = 0; i < item.ChildNodes.Count; i++) {
                                            var nodo = item.ChildNodes[i];
                                            /*eliminar los nodos
                                              - ExcepcionPrescripcion*/
                                            if (nodo.Name == "ExcepcionPrescripcion") {
                                                // Removing a node shifts the next sibling into index
                                                // i, and i-- makes the loop check that index again.
                                                // For example, with children [A, CodAccion, B], i=1
                                                // removes CodAccion and B is then checked at i=1.
                                                // The four names are distinct, so at most one test
                                                // matches each node.
                                                item.RemoveChild(nodo);
                                                i--;
                                            }
                                            /*eliminar los nodos
                                              - CodConflicto*/
                                            if (nodo.Name == "CodConflicto") {
                                                item.RemoveChild(nodo);
                                                i--;
                                            }
                                            /*eliminar los nodos
                                              - CodIntervencion*/
                                            if (nodo.Name == "CodIntervencion") {
                                                item.RemoveChild(nodo);
                                                i--;
                                            }
                                            /*eliminar los nodos
                                             - CodAccion*/
                                            if (nodo.Name == "CodAccion") {
                                                item.RemoveChild(nodo);
                                                i--;
                                            }
                                        }
                                    }
                                }

                                //grabo los cambios
                                doc.Save(archivo);
                                // The file is saved with default settings and read back, so txt
                                // holds exactly what is handed off below.
                                txt = File.ReadAllText(archivo);

                                //Sobre-escribo backup con los ultimos cambios
                                File.Delete(string.Format(@"{0}\{1}", dirBackup.FullName, archivoXML));
                                File.Copy(archivo, string.Format(@"{0}\{1}", dirBackup.FullName, archivoXML));

                                //mandar a Concentrador31PamiNroBenef.primer_paso_XmlValida
                                DondeEstoy = "4";
                                // resultadoTransaccion stays empty in this branch, so the response
                                // step below writes nothing. The concentrator receives the
                                // response path in dirRta under the same file name.
                                ClassConcentrador31PamiNroBenef classConcentrador31PamiNroBenef = new ClassConcentrador31PamiNroBenef();

                                String nomArchIda = Path.GetFileName(archivo);

                                classConcentrador31PamiNroBenef.primer_paso_XmlValida(nomArchIda, archivo, Path.Combine(dirRta.FullName, nomArchIda));

                                DondeEstoy = "5";
                                try {
                                    File.Delete(archivo);
                                } catch (Exception) {
                                }
                            } else if (validador == "119302") {
                                //LFIP 50651

                                DondeEstoy = "3";
                                // The file is saved with default XmlDocument settings, unlike the
                                // indented UTF-8 writer of the other branches.
                                doc.Save(archivo);

                                DondeEstoy = "4";

                                sr = new StreamReader(archivo);
                                txt = sr.ReadToEnd();
                                sr.Close();

                                DondeEstoy = "5";
                                try {
                                    File.Delete(archivo);
                                } catch (Exception) {
                                }

                                ValidarRecetaHandlerClient ws = new ValidarRecetaHandlerClient();
                                // The behavior adds an inspector that stores the full reply
                                // message text in authBehavior.Respuesta during the call.
                                var authBehavior = new CProcessAuthenticationBehavior();
                                ws.Endpoint.Behaviors.Add(authBehavior);
                                // The flag from CodAccion "20010" chooses the operation, and the
                                // typed return value is replaced below by the text taken from the
                                // raw reply.
                                if (IsAnulacionVOS)
                                    resultadoTransaccion = ws.anularReceta(txt);
                                else
                                    resultadoTransaccion = ws.validarReceta(txt);
                                ws.Close();

                                //limpiar XML
                                string strResp = authBehavior.Respuesta;
                                // The escaped payload is cut from the first "&lt;" up to, but not
                                // including, "</s-gensym3>", and then only &lt; and &gt; are
                                // unescaped. If either marker is missing, Substring throws and the
                                // file gets an error response.
                                var strXML = strResp.Substring(strResp.IndexOf("&lt;"));
                                strXML = strXML.Substring(0, strXML.IndexOf("</s-gensym3>"));
                                strXML = strXML.Replace("&lt;", "<").Replace("&gt;", ">");
                                resultadoTransaccion = strXML;
                            } else {

                                //Busco el validador
                                string CodFinanciador = ObtenerCodigoFinanciador(validador, archivoXML);

                                // node is still EncabezadoMensaje/Validador here. Because of
                                // short-circuiting, int.Parse only runs when none of the listed
                                // codes match. For example, "2500" is over 2000 and goes into
                                // Financiador/Codigo, while "300" goes into Validador/Nombre.
                                if (validador == "PROVINCIA" || validador == "PREVENCION") {
                                    node["Nombre"].InnerText = "444";
                                    node["Version"].InnerText = CodFinanciador;
                                } else if (CodFinanciador == "172" || CodFinanciador == "127" || CodFinanciador == "1614" || int.Parse(CodFinanciador) > 2000 || CodFinanciador == "270") {
                                    node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Financiador");
                                    node["Codigo"].InnerText = CodFinanciador;
                                } else {
                                    node["Nombre"].InnerText = CodFinanciador;
                                }
                                DondeEstoy = "3";
                                if (validador == "GALENOART") {

                                    //Caso especial para GALENO ya que la nueva URL enlentece la respuesta.
                                    //<Validador>
                                    //  <Nombre>MIDERIO</Nombre>
                                    //</Validador> 
                                    node = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");

                                    //node - this is a parent node for the tags that you want to add
                                    XmlElement eeProvider = doc.CreateElement("Validador");
                                    // A second Validador element is appended as the last child of
                                    // EncabezadoMensaje. The existing Validador is left in place.
                                    XmlElement eeProviderName = doc.CreateElement("Nombre");
                                    eeProviderName.InnerText = "MIDERIO";
                                    eeProvider.AppendChild(eeProviderName);
                                    node.AppendChild(eeProvider);

                                } else if (validador == "OSPBB") {
                                    // Every Item must have a Diagnostico child, and each one is
                                    // set to "Otro".
                                    XmlNodeList items = doc.SelectNodes("/MensajeADESFA/DetalleReceta/Item");
                                    foreach (XmlNode detalle in items) {
                                        XmlNode diagnostico = detalle.SelectSingleNode("Diagnostico");
                                        diagnostico.InnerText = "Otro";
                                    }
                                }


                                XmlWriterSettings settings;
                                settings = new XmlWriterSettings();
                                settings.Indent = true;
                                settings.Encoding = new UTF8Encoding(false);

                                using (var writer = XmlWriter.Create(archivo, settings)) {
                                    doc.Save(writer);
                                }
                                DondeEstoy = "4";

                                sr = new StreamReader(archivo);
                                txt = sr.ReadToEnd();
                                sr.Close();

                                //saco la cabecera original del archivo
                                txt = txt.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");
                                // An XML declaration inside the SOAP body would make the envelope
                                // invalid, so the declaration written by XmlWriter is removed
                                // before wrapping.
                                txt = SobreValidar(txt);

                                DondeEstoy = "5";
                                try {
                                    File.Delete(archivo);
                                } catch (Exception) {
                                }

                                // When no RUTA setting exists, ObtenerValidador has already
                                // written the error response. The file is already deleted, so
                                // continue skips both backup and response for it.
                                String uri = ObtenerValidador(validador, archivoXML);

                                if (uri.Length == 0) {
                                    continue;
                                }

                                DondeEstoy = "6";

                                // These ServicePointManager settings apply to the whole process,
                                // not only to this request. The callback accepts a server
                                // certificate only when there are no SSL policy errors.
                                ServicePointManager.Expect100Continue = false;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(
                                    (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None
                                );

                                // Only the literal "<MensajeADESFA>" with no attributes is
                                // matched. If the root carries any attribute, no version is added.
                                if (validador == "OSPICAL" || validador == "OSPBB") {
                                    //ver. 3.1
                                    txt = txt.Replace("<MensajeADESFA>", "<MensajeADESFA version=\"3.1\">");
                                } else {
                                    txt = txt.Replace("<MensajeADESFA>", "<MensajeADESFA version=\"2.0\">");
                                }

                                // A non-success HTTP status makes GetResponse throw a
                                // WebException, which is handled by the catch that extracts the
                                // faultstring.
                                resultadoTransaccion = HttpPost(uri, txt);

                                DondeEstoy = "7";
                                if (string.IsNullOrEmpty(resultadoTransaccion)) {
                                    throw new Exception("Error interno del servidor (500)");
                                }
                                // The reply holds the message escaped, so only &lt; and &gt; are
                                // turned back to make the Rta markup searchable.
                                resultadoTransaccion = resultadoTransaccion.Replace("&lt;", "<");
                                resultadoTransaccion = resultadoTransaccion.Replace("&gt;", ">");

                                // The cut starts at <Rta> and ends after </NroReferencia> (16
                                // characters) when that tag follows it, otherwise after </Rta> (6
                                // characters). The cut text is then removed and reinserted,
                                // followed by CRLF, right before <TipoMsj>. A reply without <Rta>
                                // or <TipoMsj> makes Substring or Insert throw.
                                Int32 posicion = resultadoTransaccion.IndexOf("<Rta>");
                                Int32 posicioncierre = resultadoTransaccion.IndexOf("</NroReferencia>");
                                String posrta = "";
                                if (posicioncierre == -1 || posicioncierre < posicion) {
                                    posicioncierre = resultadoTransaccion.IndexOf("</Rta>");
                                    posrta = resultadoTransaccion.Substring(posicion, posicioncierre + 6 - posicion);
                                } else {
                                    posrta = resultadoTransaccion.Substring(posicion, posicioncierre + 16 - posicion);
                                }
                                resultadoTransaccion = resultadoTransaccion.Replace(posrta, "");
                                posicion = resultadoTransaccion.IndexOf("<TipoMsj>");
                                resultadoTransaccion = resultadoTransaccion.Insert(posicion, posrta + "\r\n");

                            }

                            // The backup is replaced with the text actually sent. For the default
                            // branch that is the SOAP envelope, and WriteLine adds a trailing
                            // newline.
                            if (!string.IsNullOrWhiteSpace(txt)) {
                                DondeEstoy = "8.1";
                                StreamWriter rta = new StreamWriter(string.Format(@"{0}\{1}", dirBackup.FullName, archivoXML));
                                rta.WriteLine(txt);
                                rta.Close();
                                DondeEstoy = "9.1";
                            }

                            // An empty result writes no response file. The 500807/10445 branch
                            // relies on this, since its response path is handed to the
                            // concentrator.
                            if (!string.IsNullOrWhiteSpace(resultadoTransaccion)) {
                                DondeEstoy = "8";
                                StreamWriter rta = new StreamWriter(string.Format(@"{0}\{1}", dirRta.FullName, archivoXML));
                                rta.WriteLine(resultadoTransaccion);
                                rta.Close();

                                DondeEstoy = "9";
                            }
                        }
                        catch (WebException ex) {
                            // The error body is read, when the server sent one, before the
                            // response is closed.
                            var responseText = ex.Response != null ? new StreamReader(ex.Response.GetResponseStream()).ReadToEnd() : "";
                            if (ex.Response != null) {
                                ex.Response.Close();
                            }
                            // The non-greedy match takes the first faultstring text, for example
                            // "<faultstring>Bad</faultstring>" gives "Bad". Otherwise the whole
                            // body is used.
                            Match match = Regex.Match(responseText, @"<faultstring>(.*?)<\/faultstring>");
                            this.InformarError(archivoXML: archivoXML, Ex: ex, contentMessage: match.Success ? match.Groups[1].Value : responseText);

                            //intento borrar el archivo fallido
                            try {
                                File.Delete(archivo);
                            } catch (Exception) {

                            }
                        }
                        catch (Exception ex) {
                            // Every other failure, including the guard throws above, becomes an
                            // error response prefixed with the DondeEstoy step.
                            this.InformarError(archivoXML: archivoXML, Ex: ex);

                            //intento borrar el archivo fallido
                            try {
                                File.Delete(archivo);
                            } catch (Exception) {

                            }
                        }
                    }
                }
            } catch (Exception) {
                // Only failures outside the per-file handling reach here, such as GetFiles
                // failing, and they end the pass with no response written.
                return;
            }
        }

        private string ObtenerValidador(string Financiador, string ArchivoXML) {
            // These three codes share one setting, so GALENOART looks up "RUTAART".
            if (Financiador == "PROVINCIA" || Financiador == "GALENOART" || Financiador == "PREVENCION") {
                Financiador = "ART";
            }

            try {
                // A missing or empty RUTA setting is turned into an exception, so the caller gets
                // "" after the error response has been written.
                string ruta = ConfigurationManager.AppSettings["RUTA" + Financiador];
                if (string.IsNullOrEmpty(ruta)) {
                    throw new ConfigurationErrorsException("RUTA" + Financiador);
                }
                return ruta;
            } catch (Exception) {
                InformarError(ArchivoXML, new Exception("El Financiador '" + Financiador + "' no es valido para la autorizacion actual."));
            }

            return "";
        }

        private string ObtenerCodigoFinanciador(string Financiador, string ArchivoXML) {
            try {
                // A missing key returns null rather than "", and no error response is written. The
                // catch only covers failures while reading the configuration.
                return ConfigurationManager.AppSettings["CODIGO" + Financiador];
            } catch (Exception) {
                InformarError(ArchivoXML, new Exception("El Financiador '" + Financiador + "' no es valido para la autorizacion actual."));
            }

            return "";
        }

        private void InformarError(string archivoXML, Exception Ex, string contentMessage = "") {
            // A fixed response with CodRtaGeneral 99. Only the {ERROR} placeholder is filled, with
            // marker, message and extra text separated by "|".
            const string tmpl = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\r\n" +
                                "<MensajeADESFA><EncabezadoMensaje><Rta><CodRtaGeneral>99</CodRtaGeneral>\r\n" +
                                "\t\t\t<Descripcion>{ERROR}</Descripcion>\r\n" +
                                "\t\t\t<Mensaje></Mensaje>\r\n" +
                                "\t\t</Rta>\r\n" +
                                "\t</EncabezadoMensaje>\r\n" +
                                "</MensajeADESFA>\r\n";

            String retorno = tmpl.Replace("{ERROR}", DondeEstoy + "|" + Ex.Message + "|" + contentMessage);
            // Writing with append false replaces any response already written for the same file
            // name. dirRta must have been set by EnviarValidacion first.
            StreamWriter rta = new StreamWriter(string.Format(@"{0}\{1}", dirRta.FullName, archivoXML), false);
            rta.WriteLine(retorno);
            rta.Close();
        }

        /// <summary>
        /// The message text is placed inside a &lt;validar&gt; element in the body of a SOAP 1.1
        /// envelope. The caller must remove the message's own XML declaration first.
        /// </summary>
        public static string SobreValidar(string txt) {
            //le agrego cabecera correspondiente para consumo soap
            string parameters = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n";
            parameters += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"\r\n";
            parameters += "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"\r\n";
            parameters += "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n";
            parameters += "<soapenv:Body>\r\n";
            parameters += "<validar>\r\n" + txt + " </validar>\r\n";
            parameters += "</soapenv:Body></soapenv:Envelope>";
            return parameters;
        }

        /// <summary>
        /// The body is posted as UTF-8 bytes with text/xml content. ContentLength must be set
        /// before GetRequestStream opens the request stream. The response body is returned with
        /// surrounding whitespace trimmed.
        /// </summary>
        public static string HttpPost(string uri, string parameters) {
            WebRequest webRequest = WebRequest.Create(uri);
            webRequest.ContentType = "text/xml";
            webRequest.Method = "POST";
            byte[] bytes = Encoding.UTF8.GetBytes(parameters);

            Stream os = null;
            try { // send the Post
                webRequest.ContentLength = bytes.Length;    // Count bytes to send
                // The finally block closes the request stream even when the write fails, and only
                // then is the response requested.
                os = webRequest.GetRequestStream();
                os.Write(bytes, 0, bytes.Length);           // Send it
            }
            finally {
                if (os != null) {
                    os.Close();
                }
            }

            // get the response
            WebResponse webResponse = webRequest.GetResponse();
            if (webResponse == null) {
                return null;
            }
            using (StreamReader sr = new StreamReader(webResponse.GetResponseStream())) {
                return sr.ReadToEnd().Trim();
            }
        }


    }


    /// <summary>
    /// Copies the raw text of every reply received by the client it is attached to into the
    /// Respuesta property of its owning behavior.
    /// </summary>
    internal class CProcessAuthenticationClientInspector : IClientMessageInspector {
        public CProcessAuthenticationBehavior CProcessAuthenticationBehavior { get; set; }



        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState) {
            // Message.ToString renders the whole reply envelope, so the caller gets the escaped
            // payload together with the SOAP wrapper elements.
            string resultadoTransaccion = reply.ToString();
            this.CProcessAuthenticationBehavior.Respuesta = resultadoTransaccion;
        }

        /// <summary>
        /// The outgoing request is left unchanged, and no correlation state is passed on to
        /// AfterReceiveReply.
        /// </summary>
        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel) {
            return null;
        }
    }

    /// <summary>
    /// An endpoint behavior whose only effect is to attach the reply-capturing inspector on the
    /// client side. The captured text is read through Respuesta after the call.
    /// </summary>
    public class CProcessAuthenticationBehavior : IEndpointBehavior {
        //Guid holding authentication token value        
        internal static Guid _authToken = Guid.NewGuid();

        /// <summary>
        /// Holds the last reply seen by this instance and stays null until a reply arrives.
        /// </summary>
        public string Respuesta { get; set; }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) {
            return;
        }

        /// <summary>
        /// The inspector gets a back-reference to this instance so the captured text can be read
        /// from the object the caller kept.
        /// </summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) {
            var clientInspector = new CProcessAuthenticationClientInspector();
            clientInspector.CProcessAuthenticationBehavior = this;
            clientRuntime.MessageInspectors.Add(clientInspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        public void Validate(ServiceEndpoint endpoint) { }
    }
}

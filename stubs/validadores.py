#!/usr/bin/env python3
"""Stand-in for the remote validators that ValidadorMIDERIO reaches and that can't be had here:
the COFA validation web service (validarXML, IOSFA), the VALIOS web service (validarReceta and
anularReceta, 119302), and the validators behind the RUTA<name> settings and the PAMI concentrator
(a SOAP envelope holding <validar>). It listens on 127.0.0.1 at the port that App.config names
(18080, or the first argument) and builds every answer from the request's own MensajeADESFA."""
import itertools
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

ENVELOPE = ('<?xml version="1.0" encoding="utf-8"?><soapenv:Envelope xmlns:soapenv="http://schemas.xmlsoap.org/soap/envelope/" '
            'xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">'
            '<soapenv:Body>{}</soapenv:Body></soapenv:Envelope>')
referencias = itertools.count(1)


def nombre(elemento):
    return elemento.tag.rsplit("}", 1)[-1]


def hijo(elemento, buscado):
    for e in elemento:
        if nombre(e) == buscado:
            return e
    raise ValueError("falta el nodo " + buscado)


def respuesta(pedido, aprobada="Aprobada"):
    """The ADESFA answer to a MensajeADESFA request: TipoMsj plus 10, its CodAccion, a new NroReferencia,
    and the credential and the beneficiary's Apellido in the Descripcion."""
    encabezado = hijo(pedido, "EncabezadoMensaje")
    tipo = int(hijo(encabezado, "TipoMsj").text) + 10
    numero = (pedido.findtext("EncabezadoReceta/Credencial/Numero") or "").strip()
    apellido = (pedido.findtext("EncabezadoReceta/Beneficiario/Apellido") or "").strip()
    if numero:
        codigo, descripcion = 0, "{}: credencial {}".format(aprobada, numero) + (" de " + apellido if apellido else "")
    else:
        codigo, descripcion = 1, "Rechazada: la credencial no tiene numero"
    return ("<MensajeADESFA><EncabezadoMensaje><TipoMsj>{}</TipoMsj><CodAccion>{}</CodAccion>"
            "<Rta><CodRtaGeneral>{}</CodRtaGeneral><Descripcion>{}</Descripcion></Rta>"
            "<NroReferencia>{}</NroReferencia></EncabezadoMensaje></MensajeADESFA>").format(
        tipo, hijo(encabezado, "CodAccion").text, codigo, descripcion, next(referencias))


def contestar(cuerpo):
    operacion = hijo(ET.fromstring(cuerpo), "Body")[0]
    pedida = nombre(operacion)
    if pedida == "validarXML":
        texto = respuesta(ET.fromstring(hijo(operacion, "mensaje").text))
        return ('<v:validarXMLResponse xmlns:v="urn:Validacion"><v:respuesta xsi:type="xsd:string">{}</v:respuesta>'
                '</v:validarXMLResponse>').format(escape(texto))
    if pedida in ("validarReceta", "anularReceta"):
        texto = respuesta(ET.fromstring(hijo(operacion, "xml").text), "Anulada" if pedida == "anularReceta" else "Aprobada")
        return ('<ns1:{0}Response xmlns:ns1="http://www.valios.com.ar/ValidarReceta"><s-gensym3 xsi:type="xsd:string">{1}'
                '</s-gensym3></ns1:{0}Response>').format(pedida, escape(texto))
    if pedida == "validar":
        return "<validarResponse><return>{}</return></validarResponse>".format(escape(respuesta(hijo(operacion, "MensajeADESFA"))))
    raise ValueError("operacion desconocida: " + pedida)


class Manejador(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        cuerpo = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            estado, texto = 200, contestar(cuerpo)
        except Exception as error:
            estado, texto = 500, ("<soapenv:Fault><faultcode>soapenv:Server</faultcode><faultstring>{}</faultstring>"
                                  "</soapenv:Fault>").format(escape("{}: {}".format(type(error).__name__, error)))
        datos = ENVELOPE.format(texto).encode("utf-8")
        self.send_response(estado)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(datos)))
        self.end_headers()
        self.wfile.write(datos)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 18080), Manejador).serve_forever()

/*
 * Runs one receta per financiador code through Mensajes.Validar and checks the RTA text. The
 * checks cover approval, annulment, rejection and error code 99. Where IDA is checked, the request
 * file must be gone after processing, including on error.
 */
namespace ValidadorMIDERIO.Tests {
    using System.IO;
    using Xunit;

    public class TransaccionTests {
        /// <summary>
        /// Set through the out parameter of each Validar call, so it always points at the latest
        /// run's IDA folder.
        /// </summary>
        private DirectoryInfo ida;

        [Fact]
        public void IosfaRecibeLaRespuestaDeCofa() {
            var rta = Mensajes.Validar(Mensajes.Receta("IOSFA"), out ida);
            Assert.StartsWith("<MensajeADESFA><EncabezadoMensaje><TipoMsj>210</TipoMsj><CodAccion>290020</CodAccion>", rta);
            Assert.Contains("<CodRtaGeneral>0</CodRtaGeneral>", rta);
            // An empty IDA shows the request file was removed once the response was written.
            Assert.Empty(ida.GetFiles());
        }

        [Fact]
        public void Valios119302ValidaYAnulaSegunCodAccion() {
            var rta = Mensajes.Validar(Mensajes.Receta("119302"), out ida);
            Assert.StartsWith("<MensajeADESFA>", rta);
            Assert.Contains("<Descripcion>Aprobada: credencial 123456</Descripcion>", rta);

            // Changing only the action code from 290020 to 20010 switches the same financiador
            // from approval to annulment.
            rta = Mensajes.Validar(Mensajes.Receta("119302", codAccion: "20010"), out ida);
            Assert.Contains("<CodAccion>20010</CodAccion>", rta);
            Assert.Contains("<Descripcion>Anulada: credencial 123456</Descripcion>", rta);
        }

        [Fact]
        public void ValidadorHttpDejaRtaAntesDeTipoMsj() {
            // Adding an Apellido with ñ checks that non-ASCII text reaches the Descripcion intact.
            var rta = Mensajes.Validar(Mensajes.Receta("PROVINCIA").Replace("<NroDoc>", "<Apellido>Muñoz</Apellido><NroDoc>"), out ida);
            Assert.Contains("<Rta><CodRtaGeneral>0</CodRtaGeneral><Descripcion>Aprobada: credencial 123456 de Muñoz</Descripcion>", rta);
            // The Rta block must come before TipoMsj 210, and TipoMsj after NroReferencia.
            Assert.True(rta.IndexOf("<Rta>") < rta.IndexOf("<TipoMsj>210</TipoMsj>"));
            Assert.True(rta.IndexOf("</NroReferencia>") < rta.IndexOf("<TipoMsj>"));
        }

        [Fact]
        public void SinNumeroDeCredencialSeRechaza() {
            // An empty credential number gives code 1, not an error 99.
            var rta = Mensajes.Validar(Mensajes.Receta("OSPICAL", credencial: ""), out ida);
            Assert.Contains("<CodRtaGeneral>1</CodRtaGeneral><Descripcion>Rechazada: la credencial no tiene numero</Descripcion>", rta);
        }

        [Fact]
        public void PamiRecibeLaRespuestaDelConcentrador() {
            var rta = Mensajes.Validar(Mensajes.Receta("500807"), out ida);
            Assert.StartsWith("<MensajeADESFA><EncabezadoMensaje><TipoMsj>210</TipoMsj>", rta);
            Assert.Contains("<CodRtaGeneral>0</CodRtaGeneral>", rta);
            Assert.Empty(ida.GetFiles());
        }

        [Fact]
        public void PamiConPrestadorEnBlancoDaError() {
            // Prestador 000 counts as blank for financiador 10445 and produces code 99.
            var rta = Mensajes.Validar(Mensajes.Receta("10445", prestador: "000"), out ida);
            Assert.Contains("<CodRtaGeneral>99</CodRtaGeneral>", rta);
            Assert.Contains("Numero de prestador en blanco", rta);
            Assert.Empty(ida.GetFiles());
        }

        [Fact]
        public void FinanciadorSinRutaDaError99() {
            // A financiador with no route still yields a code 99 response and leaves IDA empty.
            var rta = Mensajes.Validar(Mensajes.Receta("DESCONOCIDO"), out ida);
            Assert.Contains("<CodRtaGeneral>99</CodRtaGeneral>", rta);
            Assert.Empty(ida.GetFiles());
        }
    }
}

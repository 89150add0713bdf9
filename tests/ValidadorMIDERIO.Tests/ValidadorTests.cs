/*
 * Runs the full Validador against its configured folders: a request dropped into IDA must produce
 * a response in RTA and a backup copy, and must leave IDA.
 */
namespace ValidadorMIDERIO.Tests {
    using System.IO;
    using System.Threading;
    using Xunit;

    public class ValidadorTests {

        [Fact]
        public void TomaLosArchivosDeIdaYDejaRespuestaYCopia() {
            using (var validador = new Validador()) {
                validador.IniciarValidacion();
                Assert.True(validador.dirIda.Exists && validador.dirRta.Exists && validador.dirBackup.Exists);

                var nombre = "servicio.xml";
                var rta = Path.Combine(validador.dirRta.FullName, nombre);
                // Removes outputs from earlier runs so the checks below only see this run.
                File.Delete(rta);
                File.Delete(Path.Combine(validador.dirBackup.FullName, nombre));
                File.WriteAllText(Path.Combine(validador.dirIda.FullName, nombre), Mensajes.Receta("IOSFA"));
                // Polls at most 20 times every 500 ms, about 10 seconds, until the response exists
                // and is non-empty.
                for (int i = 0; i < 20 && !(File.Exists(rta) && new FileInfo(rta).Length > 0); i++) {
                    Thread.Sleep(500);
                }

                Assert.Contains("<CodRtaGeneral>0</CodRtaGeneral>", File.ReadAllText(rta));
                Assert.True(File.Exists(Path.Combine(validador.dirBackup.FullName, nombre)));
                Assert.False(File.Exists(Path.Combine(validador.dirIda.FullName, nombre)));
                // EnEjecucion must be false once PararValidacion returns, before the using block
                // disposes the validator.
                validador.PararValidacion();
                Assert.False(validador.EnEjecucion);
            }
        }
    }
}

/*
 * Runs EnviarValidacion over the input folder on a repeating timer that never lets two passes
 * overlap. IniciarValidacion resolves and creates the IDA, RTA and BKP folders under the
 * configured base path before it arms the timer. Each tick stops the timer, runs one Transaccion
 * pass, and restarts only if the run flag is still set. The flag is shared under a lock with
 * PararValidacion, so a stop request made during a pass prevents the restart.
 */
namespace ValidadorMIDERIO {

    using System;
    using System.Timers;
    using System.IO;
    using System.Configuration;

    public class Validador : IDisposable {
        private object LockObjeto = new Object();

        /// <summary>
        /// The default of 2 gives 2000 ms. The value is copied into the timer only in
        /// IniciarValidacion.
        /// </summary>
        public int SegundosDeBusqueda { get; set; }
        public Boolean EnEjecucion { get; private set; }
        public DirectoryInfo dirIda { get; set; }
        public DirectoryInfo dirRta { get; set; }
        public DirectoryInfo dirBackup { get; set; }

        public Validador() {
            SegundosDeBusqueda = 2;
            this.Tiempo = new Timer(SegundosDeBusqueda * 1000);
            // The timer is one-shot, so each pass must restart it explicitly.
            this.Tiempo.AutoReset = false;
            this.Tiempo.Elapsed += new ElapsedEventHandler(Tiempo_Elapsed);
        }

          /// <summary>
          /// Throws IOException when the folders cannot be verified, and in that case the timer is
          /// not started.
          /// </summary>
          public void IniciarValidacion() {
            //Verificar si existen los directorios
            verificarDirectorios();
            EnEjecucion = true;
            Tiempo.Interval = SegundosDeBusqueda * 1000;
            Tiempo.Start();
        }

         public void PararValidacion() {
            lock (LockObjeto) {
                EnEjecucion = false;
            }
            if (Tiempo != null) {
                Tiempo.Stop();
            }
        }

         /// <summary>
         /// A pass runs in full before the restart check, so stopping takes effect only after the
         /// current pass ends.
         /// </summary>
         private void Tiempo_Elapsed(object sender, ElapsedEventArgs e) {
            Tiempo.Stop();
            Transaccion transaccion = new Transaccion();
            transaccion.EnviarValidacion(dirIda, dirRta , dirBackup);

            lock (LockObjeto) {
                if (EnEjecucion) {
                    Tiempo.Start();
                }
            }
        }

          private System.Timers.Timer Tiempo;

        private void verificarDirectorios() {
            // The folder names are appended by plain concatenation, so the rutas setting must end
            // with a separator. For example, "D:\base\" gives "D:\base\IDA\".
            dirIda = new DirectoryInfo(obtenerPath() + @"IDA\");
            dirRta = new DirectoryInfo(obtenerPath() + @"RTA\");
            dirBackup = new DirectoryInfo(obtenerPath() + @"BKP\");
            crearDirectorios();
            if (dirIda == null || dirRta == null || dirBackup == null || !dirIda.Exists || !dirRta.Exists || !dirBackup.Exists ) {
                throw new IOException("Directorios \\VALIDA\\MIDERIO\\IDA y \\VALIDA\\MIDERIO\\RTA no creados!");
            }
        }

          /// <summary>
          /// A new DirectoryInfo is made after each Create so that the later Exists checks read the
          /// folder's current state.
          /// </summary>
          private void crearDirectorios() {
            if (!dirIda.Exists) {
                dirIda.Create();
                dirIda = new DirectoryInfo(obtenerPath() + @"IDA\");
            }
            if (!dirRta.Exists) {
                dirRta.Create();
                dirRta = new DirectoryInfo(obtenerPath() + @"RTA\");
            }

            if (!dirBackup.Exists) {
                dirBackup.Create();
                dirBackup = new DirectoryInfo(obtenerPath() + @"BKP\");
            }
        }

          public string obtenerPath() {
            return ConfigurationManager.AppSettings["rutas"];
        }

        public void Dispose() {
            PararValidacion();
            if (Tiempo != null) {
                Tiempo.Dispose();
                Tiempo = null;
            }
        }


    }

}

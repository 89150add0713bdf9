/*
 * Windows service wrapper: OnStart creates a Validador and starts validation, and OnStop disposes
 * that instance.
 */
namespace ValidadorMIDERIO {
    using System.ServiceProcess;

    public class ServicioValidador : ServiceBase {
        private Validador validador;

        public ServicioValidador() {
            ServiceName = "ValidadorMIDERIO";
        }

        protected override void OnStart(string[] args) {
            validador = new Validador();
            validador.IniciarValidacion();
        }

        protected override void OnStop() {
            validador.Dispose();
        }
    }
}

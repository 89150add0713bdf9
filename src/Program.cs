/*
 * Entry point that runs ServicioValidador under the Windows service control manager.
 */
namespace ValidadorMIDERIO {
    using System.ServiceProcess;

    static class Program {
        static void Main() {
            ServiceBase.Run(new ServicioValidador());
        }
    }
}

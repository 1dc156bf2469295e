/*
 * These tests drive KNmFirse over net.tcp against the in-process KactusServer host and check how
 * it maps server replies. The Servidor fixture keeps one host open on port 8531 for the whole
 * class. Tests that stop or restart the server open their own host on another port, so the shared
 * host keeps serving the other tests. Conectar builds a client and optionally logs in first,
 * because the server refuses most calls on a session without a user. The assertions cover several
 * contracts: null and DBNull mapping, failures surfacing as COMException, and which calls
 * reconnect after the server restarts.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmFirseBD.Tests
{
    public class Servidor : IDisposable
    {
        /// <summary>
        /// The host is opened in the field initializer, so it is already listening when xUnit
        /// creates the fixture before the first test; Dispose closes it after the last test.
        /// </summary>
        public readonly ServiceHost Host = KactusServer.Abrir(8531);
        public void Dispose() { Host.Close(); }
    }

    public class KNmFirseTests : IClassFixture<Servidor>
    {
        /// <summary>
        /// Leaving usuario null skips the login, so the session has no user and the server's
        /// Registrar rejects any call that needs one.
        /// </summary>
        private static KNmFirse Conectar(int port = 8531, string usuario = null)
        {
            var firse = new KNmFirse();
            firse.Set_Appserver("localhost:" + port, "KNmFirseWCF");
            object datos; string error;
            if (usuario != null) { Assert.Equal(0, firse.ProgramLogin(new object[] { usuario }, out datos, out error)); }
            return firse;
        }

        [Fact]
        public void ProgramLogin_ServidorCaido_DevuelveElErrorDeComunicacion()
        {
            // A separate port lets this test close its host without taking down the fixture's
            // shared 8531 host.
            var host = KactusServer.Abrir(8533);
            using (var firse = Conectar(8533, "juan"))
            {
                host.Close();
                object datos; string error;
                // With the host closed, the expected contract is a return of 0 with the
                // communication error placed in error and 0 placed in datos, rather than an
                // exception.
                Assert.Equal(0, firse.ProgramLogin(new object[] { "juan" }, out datos, out error));
                Assert.False(string.IsNullOrEmpty(error));
                Assert.Equal(0, datos);
            }
        }

        [Fact]
        public void ProgramLogin()
        {
            using (var firse = Conectar())
            {
                object datos; string error;
                Assert.Equal(0, firse.ProgramLogin(new object[] { "juan" }, out datos, out error));
                Assert.Equal(new object[] { "juan" }, datos);
                // An empty code makes the server return 1 with its message, and both are expected
                // to come back unchanged.
                Assert.Equal(1, firse.ProgramLogin(new object[] { "" }, out datos, out error));
                Assert.Equal("Debe indicar el código de usuario", error);
                // A plain string instead of an object array is expected to fail as a COMException.
                Assert.Throws<COMException>(() => firse.ProgramLogin("juan", out datos, out error));
            }
        }

        [Fact]
        public void LlamadaSinSesion_TerminaEnCOMExceptionConElFallo()
        {
            using (var firse = Conectar())
            {
                // No login was made, so the server throws its "No se ha iniciado sesión" fault,
                // which is expected to arrive wrapped in a COMException.
                var ex = Assert.Throws<COMException>(() => firse.GenerarRMT(new object[] { 1 }));
                Assert.Contains("No se ha iniciado sesión", ex.Message);
            }
        }

        [Fact]
        public void LlamadasGenerales()
        {
            using (var firse = Conectar(usuario: "ana"))
            {
                object datos; string error;
                Assert.Equal(2, firse.Generic(new object[] { "a", 1 }, out datos));
                Assert.Equal(new object[] { "a", 1 }, datos);
                // DBNull input is expected to be sent as { "" }, which the server echoes back with
                // a length of 1.
                Assert.Equal(1, firse.Generic(DBNull.Value, out datos));
                Assert.Equal(new object[] { "" }, datos);
                Assert.InRange(firse.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                firse.ActualizarSalidas("NM001");
                firse.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/p", "A", "ana", out datos);
                Assert.Equal(new object[] { "NM001.exe /p", "NM002.exe /p" }, datos);
                Assert.Equal(3, firse.GenerarRMT(new object[] { 1, 2, 3 }));
                firse.AsignaEmpresa(new object[] { "07" });
                Assert.Equal(0, firse.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
                // The server answers with { user, company, statement }, so this shows that the
                // session kept "ana" from the login and "07" from AsignaEmpresa.
                Assert.Equal(new object[] { "ana", "07", "SELECT 1" }, datos);
                Assert.Equal(1, firse.EjecutarSQL(new object[] { "" }, out datos, out error));
                Assert.Equal("La sentencia SQL está vacía", error);
            }
        }

        [Fact]
        public void Proveedores_IdaYVuelta()
        {
            using (var firse = Conectar(usuario: "ana"))
            {
                object owner = null, param = 5; int cuenta;
                // The server returns null here, and the client is expected to turn that into
                // DBNull.Value; the records go into a store shared by all sessions.
                Assert.Equal(DBNull.Value, firse.AS_ApplyUpdates("empleados", new object[] { "a", "b" }, 0, out cuenta, ref owner));
                Assert.Equal(new object[] { "a", "b" }, firse.AS_GetRecords("empleados", -1, out cuenta, 0, null, ref param, ref owner));
                Assert.Equal(2, cuenta);
                Assert.Equal("", param);
                // Names are joined with commas and only non-empty providers are listed, so the
                // test searches the split list instead of comparing the whole string.
                Assert.Contains("empleados", ((string)firse.AS_GetProviderNames()).Split(','));
                Assert.Equal(2, firse.AS_GetParams("empleados", ref owner));
                // Row is a zero-based index, so 1 selects "b".
                Assert.Equal("b", firse.AS_RowRequest("empleados", 1, 0, ref owner));
                // The server sets Params to the record count before clearing, so param becomes 2
                // and the next count is 0.
                firse.AS_Execute("empleados", "DELETE", ref param, ref owner);
                Assert.Equal(2, param);
                Assert.Equal(0, firse.AS_GetParams("empleados", ref owner));
                Assert.Equal(new object[] { "" }, firse.AS_DataRequest("empleados", DBNull.Value));
                // Data that is neither an array nor DBNull is expected to fail in the client with
                // InvalidCastException, not a COMException.
                Assert.Throws<InvalidCastException>(() => firse.AS_DataRequest("empleados", 5));
            }
        }

        [Fact]
        public void Reconexion_ReintentaSoloLasLlamadasQueLoHacen()
        {
            var host = KactusServer.Abrir(8532);
            using (var firse = Conectar(8532, "luis"))
            {
                object datos, owner = null, param = DBNull.Value; string error; int cuenta;
                // The private "com" channel is captured before the restart, so its state can be
                // checked after the client replaces it.
                var canal = (ICommunicationObject)typeof(KNmFirse).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(firse);
                host.Close(); host = KactusServer.Abrir(8532);
                Assert.Equal(0, firse.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
                // EjecutarSQL needs a logged-in session, so getting "luis" back means the retry
                // opened a new session and logged in again as the same user.
                Assert.Equal("luis", ((object[])datos)[0]);
                Assert.Equal(CommunicationState.Closed, canal.State);
                host.Close(); host = KactusServer.Abrir(8532);
                Assert.Empty((object[])firse.AS_GetRecords("vacio", -1, out cuenta, 0, "", ref param, ref owner));
                host.Close(); host = KactusServer.Abrir(8532);
                // Generic is expected not to retry, so the dropped session surfaces as a
                // COMException carrying the inactivity message.
                var ex = Assert.Throws<COMException>(() => firse.Generic(new object[] { 1 }, out datos));
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            }
            // Each restart reassigned host, so only the last host opened is still running and
            // needs closing here.
            host.Close();
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var firse = Conectar();
            // The first call opens the channel, so the call made after Dispose checks that a
            // closed client throws.
            firse.BuscarFechaServidor();
            firse.Dispose();
            Assert.Throws<COMException>(() => firse.BuscarFechaServidor());
        }
    }
}

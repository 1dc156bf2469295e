// Stand-in for the application server that KNmFirse reaches through ServiceReference.IKactusService.
// It runs no SQL and keeps provider records in memory; each answer is computed from the call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmFirseBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KactusServer : IKactusService
    {
        #region "Variables"
        private static readonly Dictionary<string, List<object>> Proveedores = new Dictionary<string, List<object>>();
        private string usuario, empresa;
        #endregion

        #region "Host"
        public static void Main(string[] args)
        {
            Abrir(args.Length > 0 ? int.Parse(args[0]) : 8523);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:{port}/KNmFirseWCF and returns its host.
        /// </summary>
        public static ServiceHost Abrir(int port)
        {
            var host = new ServiceHost(typeof(KactusServer));
            KactusDiscovery.KnownTypesBehavior.AddTo(host.AddServiceEndpoint(typeof(IKactusService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmFirseWCF"));
            host.Open();
            Console.WriteLine("Servidor escuchando en el puerto " + port);
            return host;
        }

        private void Registrar(string llamada, bool requiereSesion = true)
        {
            Console.WriteLine(llamada + " (usuario " + usuario + ")");
            if (requiereSesion && usuario == null) { throw new FaultException("No se ha iniciado sesión"); }
        }

        private static List<object> Registros(string ProviderName)
        {
            lock (Proveedores)
            {
                if (!Proveedores.ContainsKey(ProviderName)) { Proveedores[ProviderName] = new List<object>(); }
                return Proveedores[ProviderName];
            }
        }
        #endregion

        #region "IAppServer"
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates " + ProviderName);
            var registros = Registros(ProviderName);
            lock (registros) { registros.AddRange(Delta as object[] ?? new[] { Delta }); }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords " + ProviderName);
            var registros = Registros(ProviderName);
            object[] resultado;
            lock (registros) { resultado = (Count == -1 ? registros : registros.Take(Count)).ToArray(); }
            RecsOut = resultado.Length;
            return resultado;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest " + ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            lock (Proveedores) { return string.Join(",", Proveedores.Where(p => p.Value.Count > 0).Select(p => p.Key)); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams " + ProviderName);
            return Registros(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest " + ProviderName + " " + Row);
            return Registros(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute " + ProviderName + " " + CommandText);
            var registros = Registros(ProviderName);
            lock (registros) { Params = registros.Count; registros.Clear(); }
        }
        #endregion

        #region "GIFK WCF"
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string codigo = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            Registrar("ProgramLogin " + codigo, false);
            pDataOUT = null; pStError = "";
            if (codigo == "") { pStError = "Debe indicar el código de usuario"; return 1; }
            usuario = codigo;
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor", false);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas: salida del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa " + pDataIN[0]);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sentencia = Convert.ToString(pDataIN[0]);
            Registrar("EjecutarSQL " + sentencia);
            pDataOUT = null; pStError = "";
            if (sentencia == "") { pStError = "La sentencia SQL está vacía"; return 1; }
            pDataOUT = new object[] { usuario, empresa, sentencia };
            return 0;
        }
        #endregion
    }
}

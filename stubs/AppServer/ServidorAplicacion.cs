// Stand-in for the application server behind the contract IKBpGamopWCF: the real one is a whole host
// program and is not rebuilt here. It serves the contract on net.tcp at localhost, computes each answer
// from the arguments it got and prints one line a call, so that a run shows what reached the server.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ComBridge.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance a session: it keeps the user of that session's ProgramLogin.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IWcfBridgeService
    {
        #region "Host"

        private static string[] g_Proveedores = new string[0];
        private string g_Usuario = null;

        /// <summary>
        /// Arguments: the port, then the provider names served.
        /// </summary>
        public static void Main(string[] args)
        {
            AbrirHost(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Escuchando en net.tcp://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service on net.tcp://localhost:{pPuerto}/ serving the providers pProveedores.
        /// </summary>
        public static ServiceHost AbrirHost(int pPuerto, string[] pProveedores)
        {
            g_Proveedores = pProveedores;
            ServiceHost lHost = new ServiceHost(typeof(ServidorAplicacion));
            lHost.AddServiceEndpoint(typeof(IWcfBridgeService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + pPuerto + "/");
            lHost.Open();
            return lHost;
        }

        #endregion

        #region "Ayudas"

        /// <summary>
        /// Prints the operation with its arguments and refuses it in a session that has not logged in.
        /// </summary>
        private void Registrar(string pOperacion, params object[] pArgumentos)
        {
            Console.WriteLine(pOperacion + "(" + string.Join(", ", pArgumentos.Select(Texto)) + ")");
            if (g_Usuario == null)
            {
                throw new FaultException(pOperacion + ": se requiere ProgramLogin en esta sesión");
            }
        }

        private void RegistrarProveedor(string pOperacion, string pProveedor, params object[] pArgumentos)
        {
            Registrar(pOperacion, new object[] { pProveedor }.Concat(pArgumentos).ToArray());
            if (!g_Proveedores.Contains(pProveedor))
            {
                throw new FaultException("Proveedor no servido: " + pProveedor);
            }
        }

        private static string Texto(object pValor)
        {
            object[] laoValor = pValor as object[];
            return laoValor == null ? Convert.ToString(pValor) : "{" + string.Join(", ", laoValor.Select(Texto)) + "}";
        }

        private object[] ConUsuario(params object[] pItems)
        {
            return new object[] { g_Usuario }.Concat(pItems).ToArray();
        }

        #endregion

        #region "IKBpGamopWCF"

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Texto(pDataIN) + ")");
            string lUsuario = (pDataIN != null && pDataIN.Length > 0) ? Convert.ToString(pDataIN[0]) : "";
            if (lUsuario == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario vacío: ingreso rechazado";
                return 1;
            }
            g_Usuario = lUsuario;
            pDataOUT = new object[] { lUsuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", (object)pDataIN);
            pDataOUT = ConUsuario(pDataIN);
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = ConUsuario(pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray());
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", (object)pDataIN);
            pDataOUT = ConUsuario(pDataIN);
            pStError = "";
            return 0;
        }

        #endregion

        #region "IAppServer"

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RegistrarProveedor("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            OwnerData = Delta;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RegistrarProveedor("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return CommandText + " " + Texto(Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RegistrarProveedor("AS_DataRequest", ProviderName, (object)Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            return string.Join(",", g_Proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RegistrarProveedor("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RegistrarProveedor("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RegistrarProveedor("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            OwnerData = CommandText;
        }

        #endregion
    }
}

// Plain stand-in for the Kactus application server, which can't be had here: it hosts IKSoInfacWCF
// on net.tcp, keeps a login a session and one provider store for all sessions, and runs no SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KSoInfacBD.ServiceReference;

namespace KSoInfacServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KSoInfacServer : IKSoInfacWCF
    {
        public static readonly List<string> Llamadas = new List<string>();
        static readonly Dictionary<string, List<object>> registros = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> parametros = new Dictionary<string, object>();

        string usuario;

        static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine(host.Description.Endpoints[0].Address);
            Console.ReadLine();
            host.Close();
        }

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KSoInfacServer));
            host.AddServiceEndpoint(typeof(IKSoInfacWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/IKSoInfacWCF");
            host.Open();
            return host;
        }

        void Anotar(string operacion, params object[] argumentos)
        {
            string linea = operacion + " " + usuario + " " + string.Join(" ", argumentos.Select(Texto));
            lock (Llamadas)
            {
                Console.WriteLine(linea);
                Llamadas.Add(linea);
            }
            if (usuario == null && operacion != "ProgramLogin")
                throw new FaultException("La sesion no ha hecho ProgramLogin: " + operacion);
        }

        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "[" + string.Join(",", arreglo) + "]";
        }

        static List<object> Registros(string ProviderName)
        {
            if (!registros.ContainsKey(ProviderName))
                registros[ProviderName] = new List<object>();
            return registros[ProviderName];
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Anotar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            Registros(ProviderName).Add(Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Anotar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            List<object> lista = Registros(ProviderName);
            List<object> leidos = Count == -1 ? lista : lista.Take(Count).ToList();
            RecsOut = leidos.Count;
            return string.Join("\n", leidos);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Anotar("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Anotar("AS_GetProviderNames");
            return string.Join(",", registros.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Anotar("AS_GetParams", ProviderName);
            return parametros.ContainsKey(ProviderName) ? parametros[ProviderName] : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Anotar("AS_RowRequest", ProviderName, Row, RequestType);
            return Registros(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Anotar("AS_Execute", ProviderName, CommandText, Params);
            parametros[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
                pStError = "Falta el usuario";
            else if (string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
                pStError = "Falta la clave";
            else
            {
                usuario = Convert.ToString(pDataIN[0]);
                pDataOUT = new object[] { usuario };
            }
            Anotar("ProgramLogin", pDataIN[0]);
            return pStError == null ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Anotar("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Anotar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Anotar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Anotar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(codigo => (object)(codigo + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Anotar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Anotar("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Anotar("EjecutarSQL", pDataIN);
            string sentencia = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { sentencia };
            pStError = null;
            if (sentencia != "")
                return 0;
            pStError = "La sentencia SQL esta vacia";
            return 1;
        }
    }
}

using Midas;
using KNmCtpreBD.ServiceReference;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmCtpreBD
{
    #region IKNmCtpre
    /// <summary>
    /// COM clients bind to this GUID. Changing it, or the member order below, breaks already
    /// registered callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("E9A70ECA-EC6D-48B5-9A04-A1DA23DBBED2")]
    public interface IKNmCtpre
    {
        void Set_Appserver(string address, string serviceName);
        /// <summary>
        /// login y permite consultar las bases de datos permitidas.
        /// </summary>
        /// <param name="p_data_in">
        /// object[0] context en formato adonet.
        /// </param>
        /// <param name="p_data_out">
        /// object[0] arreglo de objetos con 3 elementos:
        ///     [0]: para versiones futuras. Indica cuanto tiempo debe pasar para que se 
        ///     elimine la programacion de un usuario.
        ///     
        ///     [1]: collección de base de datos que el usaurio puede elegir conectarse una vez logueado
        /// </param>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Ejecuta un query y devuelve los resultados como tabla MIDAS
        /// </summary>
        /// <param name="pDataIN">
        /// Objeto[0]=Query
        /// </param>
        /// <param name="pDataOUT"> Devuelve dataset normal</param>
        /// <returns>0 si ejecuto correctamente. 1 si no se pudo ejecutar</returns>
        int Generic(object pDataIN, out object pDataOUT);
        /// <summary>
        ///  Buscar fecha en el servidor
        /// </summary>
        DateTime BuscarFechaServidor();
        /// <summary>
        /// Colocar la contabilizacion en false, y actualizar salida
        /// </summary>
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// Buscar el nombre de path y archivo de un programa
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        /// <summary>
        /// Actualiza la provision definitiva para cada registro
        /// </summary>
        /// <param name="pDataIN">arreglo con la condición</param>
        int GenerarRMT(object pDataIN);
        /// <summary>
        /// Asigna la base de datos y la empresa en modo de prueba
        /// </summary>
        /// <param name="pDataIN">Array con objeto[0]=nomb_bd; Objeto[1]=codi_empr</param>
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// permite ejecutar una consulta dados los filtros actuales en el componente.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    #endregion

    #region KNmCtpre
    /// <summary>
    /// AutoDual exposes members in declaration order through the class interface. Reordering or
    /// inserting public members changes dispatch ids for early-bound COM clients.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("98B7E91F-CE1F-4DDD-8C76-FC0DB75EAF69")] 
    [ProgId("KNmCtpreBD.KNmCtpre")]
    public class KNmCtpre:IKNmCtpre, IAppServer, IDisposable
    {
        #region Atributos
        /// <summary>
        /// Text shown to the COM caller on timeouts and, in several methods, on communication
        /// errors. It is appended directly after the exception type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private IAppServerService com;
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_address;
        private string g_serviceName;

        #endregion

        #region Constructores
        public KNmCtpre()
        {
        }

        #endregion

        #region Functions

        /// <summary>
        /// Rebuilds the channel and logs in again with the values kept from the last Set_Appserver
        /// and ProgramLogin calls, so both must have run before any retry path reaches here. It
        /// throws when the login returns anything but 0, including the 1 of a login that fails by
        /// communication error or timeout.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_address, g_serviceName);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                // The login error text becomes the COM error, so a failed re-login during a retry
                // aborts the original call.
                throw new COMException(g_Txterror);
            }
        }


        /// <summary>
        /// The two values are kept so a reconnect can rebuild the channel the same way. Calling
        /// this again aborts the old channel before replacing it.
        /// </summary>
        public void Set_Appserver(string address, string serviceName)
        {
            this.g_address = address;
            this.g_serviceName = serviceName;

            if (com != null)
                ((IClientChannel)com).Abort();
            // The service contract requires a session, so a new channel starts a new server
            // session. A login is needed again before state-dependent calls, which is why
            // InicializaServer logs in right after this.
            com = new ServiceWrapper<IAppServerService>(address, serviceName).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        } 

        #endregion

        #region IAppServer Members

        /// <summary>
        /// Permite actualizar los cambios, el OWNERDATA contiene el CONTEXT, utlizando COMTROLUPDATES el
        /// componente se encarga de lanzar la recopilacion de datos.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, 
                                                      out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull so the COM caller receives a null Variant rather
                // than an empty one.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so if the second call fails too, that
                // exception leaves this method as the raw WCF exception, not a COMException.
                InicializaServer();

                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch(Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }

        /// <summary>
        /// Refrescar informacion de un query. COMMANDTEXT debe ser una cadena vacia ""
        /// debido a que el query esta en el CONTEXT
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
                                                     string CommandText, ref object Params, ref object OwnerData)
        {
            // The service expects a string here. The query travels in OwnerData, so an empty
            // command is the normal case.
            if (CommandText == null) { CommandText = ""; }
            // A DBNull from COM becomes "", and the next step wraps it as a one-element array,
            // e.g. DBNull becomes { "" }.
            if (Params is DBNull) { Params = ""; }

            object[] tmpDatos;
            // The service contract takes object[], so a single value is wrapped rather than passed
            // as is.
            if (Params is object[])
                tmpDatos = (object[])Params;
            else
                tmpDatos = new object[] { Params };

            try
            {
                object t = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpDatos, ref OwnerData);
                // Params is cleared after every successful call, so the caller never gets the
                // wrapped array back through the ref parameter.
                Params = "";
                return t;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object t = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpDatos, ref OwnerData);
                Params = "";
                return t;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object t = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpDatos, ref OwnerData);
                Params = "";
                return t;
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }

        }

        /// <summary>
        /// Unlike AS_GetRecords, a value that is neither DBNull nor object[] is not wrapped. The
        /// cast runs outside the try and throws InvalidCastException, which is not turned into a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] tmpDatos;
            if (Data is DBNull)
                tmpDatos = new object[1] { "" };
            else
                tmpDatos = (object[])Data;

            try
            {
                return com.AS_DataRequest(ProviderName, tmpDatos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, tmpDatos);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }

        /// <summary>
        /// Para dar una descripcion los providers, cuando QueryName.ProviderName contiene
        /// el nombre de un provider: AS, SC, SCAS.
        ///
        /// Ejemplo:QueryName.ProviderName="AS";
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }

        /// <summary>
        /// Ref OWNER DATA para rescibir en contexto y documentar o mantener el contexto en el Context de Kactus
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }


        /// <summary>
        /// Permite generar Maestros/Detalles 
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType,ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }


        /// <summary>
        /// AS_Execute never reconnects. Communication errors and timeouts are reported straight to
        /// the caller.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }
        #endregion

        #region IKNmCtpre members
        
        /// <summary>
        /// Refrescar Common/DataOUT de Kactus.
        /// </summary>
        /// <param name="p_data_in">
        /// Obj[0]=arr_datos_usua; Uu primer valor "" --> no devuelve nada; Cualquier otro valor se devuelve por el parametro out el nombre de la BD
        /// Obj[1]=Codigo Programa
        /// Obj[2]= vusuario.i_codi_usua
        /// Obj[3]= CodiModo; Adm o Cons
        /// </param>
        /// <param name="p_data_out">
        /// Object[0][0]=cod_empr;
        /// Object[0][1]=Ejerc=2005/01/01;
        /// Object[0][2]=Nom_cortusua;
        /// Object[0][3]=Genrico 211, 211.0
        /// </param>
        /// <returns>
        /// 0 Entra pasa el login.
        /// 1 Error de comunicacion o tiempo agotado.
        /// 100 No existe el usuario.
        /// 200 No hay Base de Datos Activa.
        /// 300 Esta caducado.
        /// 777 Erro de Transaccion.
        /// </returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so InicializaServer can repeat this same
                // login after a reconnect.
                g_data_in = p_data_in;
                object[] tmpObject;
                int tmpInt = com.ProgramLogin((object[])p_data_in, out tmpObject, out p_txtError);
                p_data_out = tmpObject;
                return tmpInt;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out =0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception exx)
            {
                throw new COMException(exx.Message);
            }
        }

        /// <summary>
        /// Ejecuta query
        /// </summary>
        /// <param name="pDataIN">Debe venir el query a ejecutar</param>
        /// <param name="pDataOUT">Resultado d equery</param>
        /// <returns>0 si va bien 777 si hay error</returns>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull becomes a one-element array holding "", matching what the service expects for
            // "no query". Any other non-array value fails the cast outside the try.
            object[] p_data_in;

            if (pDataIN is DBNull)
                p_data_in = new object[1] { "" };
            else
                p_data_in = (object[])pDataIN;

            try
            {
                object[] tmpObject;
                int tmpInt = com.Generic(p_data_in, out tmpObject);
                pDataOUT = tmpObject;
                return tmpInt;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }

        }

        /// <summary>
        /// No reconnect here either. Every failure other than a FaultException is reported with the
        /// type name, two spaces and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
			try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch(Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, 
                                  string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument is reported as a
                // COMException carrying InvalidCastException in its text.
                object[] tmpObject;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua,
                                              out tmpObject);
                pDataOUT = tmpObject;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch(Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
            }
        }

        /// <summary>
        /// Actualiza la provision definitiva para cada registro
        /// </summary>
        /// <param name="pDataIN">arreglo con la condición</param>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch(Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
            }
        }

        /// <summary>
        /// Asigna la empresa a trabajar cuando se esta en modo de pruebas
        /// </summary>
        /// <param name="pDataIN">Array con objeto[0]=nomb_bd; Objeto[1]=codi_empr</param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
            }
        }

        /// <summary>
        /// The only IKNmCtpre member that reconnects and retries once on a lost connection or
        /// timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] tmpObject;
            int tmpInt;
            
            try
            {
                tmpInt = com.EjecutarSQL((object[])pDataIN, out tmpObject, out pStError);
                pDataOUT = tmpObject;
                return tmpInt;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // As in the other retries, a second failure escapes this catch unconverted.
                InicializaServer();
                tmpInt = com.EjecutarSQL((object[])pDataIN, out tmpObject, out pStError);
                pDataOUT = tmpObject;
                return tmpInt;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                
                tmpInt = com.EjecutarSQL((object[])pDataIN, out tmpObject, out pStError);
                pDataOUT = tmpObject;
                return tmpInt;
            }
            catch(Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
            }
        }
        
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Abort is used for a faulted channel because Close on a faulted WCF channel throws. A
        /// channel in any other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            // com is null when Set_Appserver was never called, so Dispose does nothing in that
            // case.
            if (com != null)
            {
            if (((IClientChannel)com).State == CommunicationState.Faulted)
            {
                ((IClientChannel)com).Abort();
            }
            else
            {
                ((IClientChannel)com).Close();
            }
            }
        }
        #endregion
    }
    #endregion
}

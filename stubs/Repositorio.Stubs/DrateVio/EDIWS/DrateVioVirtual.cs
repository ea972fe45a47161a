// Substituto do serviço DrateVioVirtual (v1) do middleware EDIWS do produto (DrateVio/EDIWS/DrateVioVirtual.asmx,
// SOAP, namespace "valsalio"): só o que se chama aqui, TestarConexaoBanco.
using System;
using System.Web.Services;
using Npgsql;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "valsalio")]
    public class DrateVioVirtual : WebService
    {
        public class Retorno
        {
            public bool CodigoRetorno;
            public string DescricaoRetorno;
        }

        /// <summary>Abre uma conexão PostgreSQL com a string informada.</summary>
        [WebMethod]
        public Retorno TestarConexaoBanco(string connectionString)
        {
            try
            {
                using (var con = new NpgsqlConnection(connectionString))
                    con.Open();
                return new Retorno { CodigoRetorno = true, DescricaoRetorno = "Conexão realizada com sucesso." };
            }
            catch (Exception ex)
            {
                return new Retorno { CodigoRetorno = false, DescricaoRetorno = ex.Message };
            }
        }
    }
}

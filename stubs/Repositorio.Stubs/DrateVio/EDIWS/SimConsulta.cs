// Substituto do EDIWS SimConsulta (DrateVio/EDIWS/SimConsulta.asmx, SOAP, namespace "http://www.ediws.example/ediws"), que baixa a
// NF-e pela chave de acesso no serviço de consulta SIM, com a chave do SIM da empresa (dratevioi_empresa_configuracao.chaveacessosim).
// Não fala com o SIM: a NF-e de cada chave é o arquivo /var/tmp/repositorio-terceiros/sim/<chave de acesso>.xml, guardado em
// xmldocumentoeletronico como o EDIWS guardaria.
using System.IO;
using System.Web.Services;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.ediws.example/ediws")]
    public class SimConsulta : WebService
    {
        public const string Pasta = "/var/tmp/repositorio-terceiros/sim";

        public class RetornoWSSimConsulta { public bool erro; public string mensagem; }

        [WebMethod]
        public RetornoWSSimConsulta ConsultaSimNFeCompleta(int pGrupo, int pEmpresa, int pFilial, string pChaveAcesso, bool pSomenteConsultar)
        {
            if (DrateVioVirtual2.Consultar("SELECT 1 FROM dratevioi_empresa_configuracao WHERE grupo = @p0 AND empresa = @p1 AND coalesce(chaveacessosim, '') <> ''", pGrupo, pEmpresa).Count == 0)
                return new RetornoWSSimConsulta { erro = true, mensagem = "Empresa " + pEmpresa + " do grupo " + pGrupo + " sem chave de acesso ao SIM." };
            string arquivo = Path.Combine(Pasta, pChaveAcesso + ".xml");
            if (!File.Exists(arquivo))
                return new RetornoWSSimConsulta { erro = true, mensagem = "NF-e " + pChaveAcesso + " não encontrada no SIM." };
            if (!pSomenteConsultar)
                DrateVioVirtual2.GuardarNFe(pGrupo, pEmpresa, pFilial, pChaveAcesso, File.ReadAllText(arquivo));
            return new RetornoWSSimConsulta { mensagem = "NF-e " + pChaveAcesso + " encontrada no SIM." };
        }
    }
}

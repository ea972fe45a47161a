// Substituto do EDIWS EFDReinf (DrateVio/EDIWS/EFDReinf.asmx, SOAP, namespace "http://www.ediws.example/ediws"), que consulta na
// EFD-REINF o retorno do fechamento de uma declaração. Não fala com a receita: a declaração cujo fechamento foi transmitido (com
// protocolo) fica fechada (situacao 3); sem protocolo o fechamento não é confirmado.
using System.Web.Services;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.ediws.example/ediws")]
    public class EFDReinf : WebService
    {
        public class RetornoWSDrateVio { public bool sucesso; public string mensagem; }

        [WebMethod]
        public RetornoWSDrateVio ConsultaRetornoFechamento(string pChaveAcesso, int pGrupo, int pEmpresa, long pIdDeclaracao, long pIdUsuario)
        {
            if (!DrateVioVirtual2.ChaveValida(pChaveAcesso, pGrupo, pEmpresa))
                return new RetornoWSDrateVio { mensagem = "Chave de acesso do webservice inválida." };
            if (Banco.Executar("UPDATE reinf_declaracao SET situacao = 3, dtfechamento = now() WHERE idreinfdeclaracao = @p0 AND grupo = @p1 AND empresa = @p2 " +
                "AND numeroprotocolofechamento IS NOT NULL", pIdDeclaracao, pGrupo, pEmpresa) == 0)
                return new RetornoWSDrateVio { mensagem = "Declaração " + pIdDeclaracao + " sem protocolo de fechamento na EFD-REINF." };
            return new RetornoWSDrateVio { sucesso = true, mensagem = "Fechamento da declaração " + pIdDeclaracao + " confirmado." };
        }
    }
}

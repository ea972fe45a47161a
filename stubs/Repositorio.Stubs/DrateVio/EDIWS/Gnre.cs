// Substituto do EDIWS Gnre (DrateVio/EDIWS/Gnre.asmx, SOAP, namespace "http://www.ediws.example/ediws"), que transmite os lotes
// de guias GNRE (tipodocumento 167) ao portal da GNRE. Não fala com o portal: o lote com guias é dado por processado (situacao 3),
// com as suas guias; o lote sem guias é recusado.
using System;
using System.Web.Services;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.ediws.example/ediws")]
    public class Gnre : WebService
    {
        public class RetornoWSDrateVio { public bool sucesso; public string idsessao; public string mensagem; }

        [WebMethod]
        public RetornoWSDrateVio ProcessarLoteGNRE(string pChaveAcesso, int pGrupo, int pEmpresa, string pUF, long pNumeroLote)
        {
            string sessao = Guid.NewGuid().ToString("N");
            if (!DrateVioVirtual2.ChaveValida(pChaveAcesso, pGrupo, pEmpresa))
                return new RetornoWSDrateVio { idsessao = sessao, mensagem = "Chave de acesso do webservice inválida." };
            int guias = Banco.Executar("UPDATE documentoeletronicolote_documento SET situacao = 3, descricaostatusresposta = 'Guia processada.' " +
                "WHERE grupo = @p0 AND empresa = @p1 AND uf = @p2 AND tipodocumento = 167 AND numerolote = @p3", pGrupo, pEmpresa, pUF, pNumeroLote);
            if (guias == 0)
                return new RetornoWSDrateVio { idsessao = sessao, mensagem = "Lote " + pNumeroLote + " sem guias." };
            Banco.Executar("UPDATE documentoeletronicolote SET situacao = 3, dtenvio = now() WHERE grupo = @p0 AND empresa = @p1 AND uf = @p2 AND tipodocumento = 167 AND numerolote = @p3",
                pGrupo, pEmpresa, pUF, pNumeroLote);
            return new RetornoWSDrateVio { sucesso = true, idsessao = sessao, mensagem = guias + " guia(s) processada(s)." };
        }
    }
}

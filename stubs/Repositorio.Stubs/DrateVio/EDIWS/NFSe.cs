// Substituto do serviço NFSe do middleware (EDIWS, DrateVio/EDIWS/NFSe.asmx, SOAP, namespace "http://www.ediws.example/ediws"),
// só com GerarDANFSe: o DANFSe (PDF) da NFS-e informada. Não é um renderizador: o PDF, de uma página, traz a identificação
// da nota recebida (grupo, empresa, filial, unidade, diferenciador, série e número).
using System.Web.Services;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.ediws.example/ediws")]
    public class NFSe : WebService
    {
        [WebMethod]
        public byte[] GerarDANFSe(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, long pNumero)
        {
            return WebRPT.Pdf(new[] { "DANFSe - Nota Fiscal de Serviço Eletrônica",
                string.Format("Grupo {0} Empresa {1} Filial {2} Unidade {3}", pGrupo, pEmpresa, pFilial, pUnidade),
                string.Format("Diferenciador {0} Série {1} Número {2}", pDiferenciadorNumero, pSerie, pNumero) });
        }
    }
}

// Substituto do EDIWS NFSe (DrateVio/EDIWS/NFSe.asmx, SOAP, namespace "http://www.ediws.example/ediws"), que transmite a NFS-e
// (RPS) à prefeitura. Não fala com prefeitura alguma: o envio recusa a nota sem valor de serviços e marca a aceita como enviada
// (situacaonfse 5 → 1); o processamento do retorno autoriza a nota enviada (situacaonfse 1 → 3). GerarDANFSe devolve o
// DANFSe (PDF de uma página, não um renderizador) da nota autorizada: a sua chave e o valor dos serviços. O XML de envio à
// prefeitura (PegarXmlEnvioPrefeitura) é o RPS (leiaute ABRASF) montado da linha da nota.
using System;
using System.Xml.Linq;
using System.Web.Services;
using System.Xml.Serialization;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.ediws.example/ediws")]
    public class NFSe : WebService
    {
        public enum SituacaoProcessamento { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }
        public enum SituacaoArquivo { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }
        public class RetornoNFSe { public SituacaoProcessamento SituacaoProcessamento; public SituacaoArquivo SituacaoNFSe; public string Mensagem; }

        private const string Chave = "grupo = @p0 AND empresa = @p1 AND filial = @p2 AND unidade = @p3 AND diferenciadornumero = @p4 AND serie = @p5 AND numero = @p6";

        [WebMethod]
        public RetornoNFSe Enviar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, int pNumero)
        {
            var nota = DrateVioVirtual2.Consultar("SELECT situacaonfse, valorservico FROM notafiscalservico WHERE " + Chave, pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero);
            if (nota.Count == 0)
                return Retorno(SituacaoProcessamento.Item2, SituacaoArquivo.Item2, "NFS-e " + pNumero + " não encontrada.");
            if (Convert.ToInt32(nota[0][0]) != 5)
                return Retorno(SituacaoProcessamento.Item2, SituacaoArquivo.Item2, "NFS-e " + pNumero + " não está aguardando envio.");
            if (Convert.ToDecimal(nota[0][1]) <= 0)
                return Retorno(SituacaoProcessamento.Item2, SituacaoArquivo.Item2, "RPS rejeitado: o valor dos serviços deve ser maior que zero.");
            Banco.Executar("UPDATE notafiscalservico SET situacaonfse = 1 WHERE " + Chave, pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero);
            return Retorno(SituacaoProcessamento.Item0, SituacaoArquivo.Item0, "RPS recebido, aguardando o processamento da prefeitura.");
        }

        [WebMethod]
        public RetornoNFSe ProcessarRetornoNFSe(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, int pNumero)
        {
            if (Banco.Executar("UPDATE notafiscalservico SET situacaonfse = 3 WHERE situacaonfse IN (1, 3) AND " + Chave, pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero) == 0)
                return Retorno(SituacaoProcessamento.Item2, SituacaoArquivo.Item2, "NFS-e " + pNumero + " não foi enviada à prefeitura.");
            return Retorno(SituacaoProcessamento.Item1, SituacaoArquivo.Item1, "NFS-e " + pNumero + " autorizada.");
        }

        [WebMethod]
        public byte[] GerarDANFSe(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, long pNumero)
        {
            var nota = DrateVioVirtual2.Consultar("SELECT situacaonfse, valorservico FROM notafiscalservico WHERE " + Chave, pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero);
            if (nota.Count == 0 || Convert.ToInt32(nota[0][0]) != 3)
                throw new Exception("NFS-e " + pNumero + (nota.Count == 0 ? " não encontrada." : " não autorizada."));
            return WebRPT.Pdf(new[] { "DANFSe - Nota Fiscal de Serviço Eletrônica",
                string.Format("Grupo {0} Empresa {1} Filial {2} Unidade {3}", pGrupo, pEmpresa, pFilial, pUnidade),
                string.Format("Diferenciador {0} Série {1} Número {2}", pDiferenciadorNumero, pSerie, pNumero),
                string.Format(System.Globalization.CultureInfo.InvariantCulture, "Valor dos serviços {0:0.00}", nota[0][1]) });
        }

        [WebMethod]
        public string PegarXmlEnvioPrefeitura(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, int pNumero)
        {
            var nota = DrateVioVirtual2.Consultar("SELECT numero, serie, coalesce(dtemissao, dtinc), valorservico, cnpjcpfcodigotomador, (SELECT f.cnpj FROM filial f " +
                "WHERE f.grupo = n.grupo AND f.empresa = n.empresa AND f.codigo = n.filial) FROM notafiscalservico n WHERE " + Chave,
                pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero);
            if (nota.Count == 0)
                return null;
            XNamespace ns = "http://www.abrasf.org.br/nfse.xsd";
            var rps = new XElement(ns + "EnviarLoteRpsEnvio", new XElement(ns + "LoteRps", new XElement(ns + "Cnpj", nota[0][5]), new XElement(ns + "ListaRps",
                new XElement(ns + "Rps", new XElement(ns + "InfRps",
                    new XElement(ns + "IdentificacaoRps", new XElement(ns + "Numero", nota[0][0]), new XElement(ns + "Serie", nota[0][1]), new XElement(ns + "Tipo", 1)),
                    new XElement(ns + "DataEmissao", ((DateTime)nota[0][2]).ToString("yyyy-MM-ddTHH:mm:ss")),
                    new XElement(ns + "Servico", new XElement(ns + "Valores", new XElement(ns + "ValorServicos", Convert.ToDecimal(nota[0][3]).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)))),
                    new XElement(ns + "Prestador", new XElement(ns + "Cnpj", nota[0][5])),
                    new XElement(ns + "Tomador", new XElement(ns + "IdentificacaoTomador", new XElement(ns + "CpfCnpj", new XElement(ns + "Cnpj", nota[0][4])))))))));
            return rps.ToString(SaveOptions.DisableFormatting);
        }

        private static RetornoNFSe Retorno(SituacaoProcessamento processamento, SituacaoArquivo situacao, string mensagem)
        {
            return new RetornoNFSe { SituacaoProcessamento = processamento, SituacaoNFSe = situacao, Mensagem = mensagem };
        }
    }
}

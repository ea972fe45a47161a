// Substituto do EDIWS IntegracaoValePedagio (DrateVio/EDIWS/IntegracaoValePedagio.asmx, SOAP, namespace
// "http://www.ediws.example/ediws"), que emite os vale-pedágio na operadora e importa o extrato da TAG (Sem Parar). Não fala com
// operadora alguma: a empresa é reconhecida pela sua configuração (empresa_configuracao com a chave de acesso ao EDIWS; sem ela o
// serviço falha); a transmissão emite o vale-pedágio aguardando emissão (situacaointerno 1 → 2) com valor maior que zero; a
// importação do extrato responde se a empresa pode importá-lo.
using System;
using System.Web.Services;
using System.Xml.Serialization;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.ediws.example/ediws")]
    public class IntegracaoValePedagio : WebService
    {
        public enum SituacaoEnvio { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }
        public class RetornoWSDrateVio { public SituacaoEnvio SituacaoEnvio; public string MensagemCompleta; }

        [WebMethod]
        public RetornoWSDrateVio ImportarExtrato(int pGrupo, int pEmpresa)
        {
            if (!Configurada(pGrupo, pEmpresa))
                return Retorno(SituacaoEnvio.Item2, "Empresa " + pEmpresa + " do grupo " + pGrupo + " sem configuração de integração com a operadora.");
            return Retorno(SituacaoEnvio.Item1, "Extrato da TAG importado para o grupo " + pGrupo + ", empresa " + pEmpresa + ".");
        }

        [WebMethod]
        public RetornoWSDrateVio Transmitir(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorSequencia, int pSequenciaDocumento)
        {
            if (!Configurada(pGrupo, pEmpresa))
                throw new InvalidOperationException("Empresa " + pEmpresa + " do grupo " + pGrupo + " sem configuração de integração com a operadora.");
            const string chave = " WHERE grupo = @p0 AND empresa = @p1 AND filial = @p2 AND unidade = @p3 AND diferenciadorsequencia = @p4 AND sequencia = @p5";
            var vale = DrateVioVirtual2.Consultar("SELECT situacaointerno, valor FROM valepedagio" + chave, pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorSequencia, pSequenciaDocumento);
            if (vale.Count == 0 || Convert.ToInt32(vale[0][0]) != 1)
                return Retorno(SituacaoEnvio.Item2, "Vale-pedágio " + pSequenciaDocumento + " não está aguardando emissão.");
            if (Convert.ToDecimal(vale[0][1]) <= 0)
                return Retorno(SituacaoEnvio.Item2, "Vale-pedágio " + pSequenciaDocumento + " recusado: o valor deve ser maior que zero.");
            Banco.Executar("UPDATE valepedagio SET situacaointerno = 2" + chave, pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorSequencia, pSequenciaDocumento);
            return Retorno(SituacaoEnvio.Item1, "Vale-pedágio " + pSequenciaDocumento + " emitido, valor " + vale[0][1] + ".");
        }

        private static bool Configurada(int pGrupo, int pEmpresa)
        {
            return DrateVioVirtual2.Consultar("SELECT 1 FROM empresa_configuracao WHERE grupo = @p0 AND empresa = @p1 AND coalesce(chaveacessowebservicedocumentoeletronico, '') <> ''",
                pGrupo, pEmpresa).Count > 0;
        }

        private static RetornoWSDrateVio Retorno(SituacaoEnvio situacao, string mensagem)
        {
            return new RetornoWSDrateVio { SituacaoEnvio = situacao, MensagemCompleta = mensagem };
        }
    }
}

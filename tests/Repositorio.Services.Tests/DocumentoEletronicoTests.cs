using System;
using System.Linq;
using Xunit;

namespace Repositorio.Services.Tests
{
    /// <summary>
    ///     Ava_E (ProcessamentoDocumentoEletronico) pela partida, contra o substituto do EDIWS em 127.0.0.1:8090: lotes de CT-e, NF-e e
    ///     MDF-e, NFS-e, GNRE e REINF (grupos 80 a 84).
    /// </summary>
    public class DocumentoEletronicoTests : IDisposable
    {
        private const string Grupos = "80, 81, 82, 83, 84";

        public DocumentoEletronicoTests()
        {
            Apagar();
        }

        public void Dispose()
        {
            Apagar();
        }

        private static void Apagar()
        {
            foreach (var tabela in new[] { "conhecimento", "notafiscalsaida", "manifestoeletronico", "notafiscalservico", "documentoeletronicolote_documento",
                                           "documentoeletronicolote", "reinf_declaracao", "unidade_parametro", "empresa_configuracao", "filial", "empresa" })
                Banco.Valor($"DELETE FROM {tabela} WHERE grupo IN ({Grupos})");
            Banco.Valor($"DELETE FROM documentoeletronicoeventoregistrado WHERE grupodocumento IN ({Grupos}); " +
                        $"DELETE FROM manutencao.logservico WHERE grupo IN ({Grupos}) OR codigoservico = 14; " +
                        "DELETE FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 14; " +
                        "DELETE FROM manutencao.gerenciamentoservico_parametro_lista WHERE codigoservico = 14");
        }

        /// <summary>Parâmetros do Ava_E ("nome=valor"), com o EDIWS no substituto e o log de depuração ligado; os demais ficam no padrão.</summary>
        private static void Parametros(params string[] parametros)
        {
            foreach (var parametro in new[] { "EDIWS_RaizUrl=http://127.0.0.1:8090", "logDebug=true" }.Concat(parametros))
            {
                var nomeValor = parametro.Split(new[] { '=' }, 2);
                int formato = bool.TryParse(nomeValor[1], out _) ? 3 : int.TryParse(nomeValor[1], out _) ? 2 : 1;
                Banco.Valor("INSERT INTO manutencao.gerenciamentoservico_parametro (codigoservico, nomeparametro, formatoparametro, valorparametro) " +
                            $"VALUES (14, '{nomeValor[0]}', {formato}, '{nomeValor[1]}')");
            }
        }

        /// <summary>Empresa ativa com as filiais (código e UF) e, quando informada, a sua configuração com a chave de acesso ao EDIWS.</summary>
        private static void Empresa(int grupo, int empresa, bool configuracao, params string[] ufFiliais)
        {
            Banco.Valor($"INSERT INTO empresa (grupo, codigo) VALUES ({grupo}, {empresa})");
            for (int i = 0; i < ufFiliais.Length; i++)
                Banco.Valor($"INSERT INTO filial (grupo, empresa, codigo, cnpj, uf) VALUES ({grupo}, {empresa}, {i + 1}, '{grupo}{empresa}{i + 1}00000001', '{ufFiliais[i]}')");
            if (configuracao)
                Banco.Valor($"INSERT INTO empresa_configuracao (grupo, empresa, chaveacessowebservicedocumentoeletronico, prazocteaguardandoprocessarchaveacesso) " +
                            $"VALUES ({grupo}, {empresa}, 'CHAVE{grupo}{empresa}', 1)");
        }

        private static void Lote(int grupo, string uf, int tipodocumento, long numerolote, int situacao, string colunas = "", string valores = "")
        {
            Banco.Valor("INSERT INTO documentoeletronicolote (grupo, empresa, uf, tipodocumento, numerolote, filial, unidade, situacao, usuario" + colunas + ") " +
                        $"VALUES ({grupo}, 1, '{uf}', {tipodocumento}, {numerolote}, 1, 1, {situacao}, 1{valores})");
        }

        private static void DocumentoLote(int grupo, string uf, int tipodocumento, long numerolote, int numero, int tipoinclusao, string chaveacesso = null, int sincronizar = 2)
        {
            Banco.Valor("INSERT INTO documentoeletronicolote_documento (grupo, empresa, uf, tipodocumento, numerolote, sequencia, filialdocumento, unidadedocumento, " +
                        "diferenciadornumerodocumento, seriedocumento, numerosequenciadocumento, cnpjcpfcodigoemissordocumento, chaveacesso, sincronizarsefaz, tipoinclusao) " +
                        $"VALUES ({grupo}, 1, '{uf}', {tipodocumento}, {numerolote}, {numero}, 1, 1, 0, 1, {numero}, '{grupo}1100000001', " +
                        $"{(chaveacesso == null ? "NULL" : "'" + chaveacesso + "'")}, {sincronizar}, {tipoinclusao})");
        }

        private static void CTe(int grupo, int empresa, int filial, int numero, int tipoinclusao, int situacao = 1)
        {
            Banco.Valor("INSERT INTO conhecimento (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, tipoinclusao, situacaocte, codigousuario) " +
                        $"VALUES ({grupo}, {empresa}, {filial}, 1, 0, 1, {numero}, {tipoinclusao}, {situacao}, 1)");
        }

        private static long Contar(string condicao)
        {
            return Banco.Contar("SELECT count(*) FROM " + condicao);
        }

        private static bool Log(int grupo, string rotina, string mensagem)
        {
            return Contar($"manutencao.logservico WHERE codigoservico = 14 AND (grupo = {grupo} OR {grupo} = 0) AND rotina LIKE '%{rotina}' AND mensagem LIKE '%{mensagem}%'") > 0;
        }

        [Fact]
        public void CTe_PelaPartida_DocumentosDeDuasFiliaisViramLotesAutorizados()
        {
            Empresa(80, 1, true, "SP", "MG");
            Parametros("processarCTe=true", "QtdCTePorLote=2");   // somente o tipo de inclusão do parâmetro TipoInclusaoCTe (9)
            for (int numero = 1; numero <= 3; numero++)
                CTe(80, 1, 1, numero, 9);
            CTe(80, 1, 1, 4, 5);
            CTe(80, 1, 2, 1, 9);
            Lote(80, "SP", 6, 9001, 1);   // lote aberto, com um documento a sincronizar com a sefaz
            DocumentoLote(80, "SP", 6, 9001, 50, 9, "35261280110000000157001000000050100000050", 1);

            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("conhecimento WHERE grupo = 80 AND situacaocte = 3") == 4
                                                             && Contar("documentoeletronicolote WHERE grupo = 80 AND situacao = 3") == 4), "os CT-e não foram autorizados");

            Assert.Equal(2L, Contar("documentoeletronicolote WHERE grupo = 80 AND filial = 1 AND numerolote <> 9001"));   // 3 CT-e em lotes de no máximo 2
            Assert.Equal(1L, Contar("documentoeletronicolote WHERE grupo = 80 AND filial = 2 AND uf = 'MG'"));
            Assert.Equal(4L, Contar("conhecimento WHERE grupo = 80 AND length(chaveacessocte) = 44"));
            Assert.Equal(1L, Contar("conhecimento WHERE grupo = 80 AND numero = 4 AND situacaocte = 1 AND numerolote IS NULL"));   // tipo de inclusão 5
            Assert.Equal(2, Convert.ToInt32(Banco.Valor("SELECT sincronizarsefaz FROM documentoeletronicolote_documento WHERE grupo = 80 AND numerolote = 9001")));
            Assert.Equal(0L, Banco.Contar("SELECT qtdtentativatransmissao FROM documentoeletronicolote WHERE grupo = 80 AND numerolote = 9001"));   // a consulta respondeu
            Assert.Equal(5L, Contar("documentoeletronicolote_documento WHERE grupo = 80 AND situacao = 3"));
            Assert.True(Log(80, ".processarRetornoEnvioLote", "Autorizado o uso do CT-e"));
            Assert.True(Log(80, ".processarLote", "recibo"));
        }

        [Fact]
        public void CTe_LoteComTresTentativasNaoEReenviado_EEmpresaSemConfiguracaoEIgnorada()
        {
            Empresa(81, 1, true, "SP");
            Empresa(81, 2, false, "SP");
            Parametros("processarCTe=true", "processarSomenteTipoInclusaoEspecifica=false");
            CTe(81, 1, 1, 1, 9);
            CTe(81, 2, 1, 1, 9);
            Lote(81, "SP", 6, 9101, 1, ", qtdtentativatransmissao", ", 3");   // sem documentos: o EDIWS recusa o envio
            Lote(81, "SP", 6, 9102, 1, ", qtdtentativatransmissao", ", 2");

            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("documentoeletronicolote WHERE grupo = 81 AND numerolote = 9102 AND qtdtentativatransmissao = 3") == 1
                                                             && Contar("conhecimento WHERE grupo = 81 AND empresa = 1 AND situacaocte = 3") == 1
                                                             && Log(81, ".ProcessarCTE", "Empresa: 2 não possui configuração definida")), "o lote não contou a tentativa");

            Assert.Equal(3L, Banco.Contar("SELECT qtdtentativatransmissao FROM documentoeletronicolote WHERE grupo = 81 AND numerolote = 9101"));
            Assert.Equal(2L, Contar("documentoeletronicolote WHERE grupo = 81 AND numerolote IN (9101, 9102) AND situacao = 1"));
            Assert.True(Log(81, ".processarLote", "sem documentos"));
            Assert.Equal(1L, Contar("conhecimento WHERE grupo = 81 AND empresa = 2 AND situacaocte = 1"));
        }

        [Fact]
        public void CTeAguardandoProcessamento_PelaPartida_LoteEmErroForaDoPrazoTemORetornoConsultado()
        {
            Empresa(82, 1, false, "SP");   // sem configuração: não impede as demais empresas
            Empresa(82, 2, true, "SP");
            Parametros("processarCTeAguardandoProcessamento=true");
            foreach (var (numerolote, envio) in new[] { (9201, "now() - interval '10 hours'"), (9202, "now()") })
            {
                Banco.Valor("INSERT INTO documentoeletronicolote (grupo, empresa, uf, tipodocumento, numerolote, filial, unidade, situacao, dtenvio, numeroreciboentrega, usuario) " +
                            $"VALUES (82, 2, 'SP', 6, {numerolote}, 1, 1, 4, {envio}, {numerolote}, 1); " +
                            "INSERT INTO documentoeletronicolote_documento (grupo, empresa, uf, tipodocumento, numerolote, sequencia, filialdocumento, unidadedocumento, " +
                            "diferenciadornumerodocumento, seriedocumento, numerosequenciadocumento, cnpjcpfcodigoemissordocumento, situacao) " +
                            $"VALUES (82, 2, 'SP', 6, {numerolote}, 1, 1, 1, 0, 1, {numerolote}, '82210000000001', 2)");
                Banco.Valor("INSERT INTO conhecimento (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, situacaocte) " +
                            $"VALUES (82, 2, 1, 1, 0, 1, {numerolote}, 2)");
            }

            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("documentoeletronicolote WHERE grupo = 82 AND numerolote = 9201 AND situacao = 3") == 1),
                        "o retorno do lote em erro não foi consultado");

            Assert.Equal(1L, Contar("conhecimento WHERE grupo = 82 AND numero = 9201 AND situacaocte = 3"));
            Assert.Equal(1L, Contar("documentoeletronicolote WHERE grupo = 82 AND numerolote = 9202 AND situacao = 4"));   // enviado dentro do prazo
            Assert.True(Log(0, ".ProcessarCTE_AguardandoProcessamento", "Grupo: 82, Empresa: 1 não possui configuração definida"));
        }

        /// <summary>MDF-e do mesmo veículo e percurso já autorizado (A) e o novo MDF-e (B), num lote aberto; a unidade encerra o anterior em aberto.</summary>
        private static void MDFes(int encerrarA)
        {
            Banco.Valor("INSERT INTO unidade_parametro (grupo, empresa, filial, unidade, tipodocumento, encerrarsetiveranterioremaberto) VALUES (83, 1, 1, 1, 142, 1)");
            foreach (var (numero, situacao, encerrar, lote) in new[] { (1, 3, encerrarA, "NULL"), (2, 2, 4, "9301") })
                Banco.Valor("INSERT INTO manifestoeletronico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, tipodocumentoorigem, numerolotemdfe, veiculo, " +
                            "tipoemitentemdfe, paiscarregamento, ufcarregamento, paisdescarregamento, ufdescarregamento, situacaomdfe, encerrarautomaticamente, tipoinclusao, ufemissor, usuario) " +
                            $"VALUES (83, 1, 1, 1, 0, 1, {numero}, 23, {lote}, 'ABC1D23', 1, 1058, 'SP', 1058, 'RJ', {situacao}, {encerrar}, 2, 'SP', 1)");
            Lote(83, "SP", 142, 9301, 1);
            DocumentoLote(83, "SP", 142, 9301, 2, 2);
        }

        [Fact]
        public void MDFe_AnteriorEmAbertoSeguraOLote_EEEncaminhadoParaEncerramento()
        {
            Empresa(83, 1, true, "SP");
            Parametros("processarMDFe=true");
            MDFes(4);

            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("manifestoeletronico WHERE grupo = 83 AND numero = 1 AND encerrarautomaticamente = 1") == 1
                                                             && Log(83, ".EncerrarMDFeAnteriorEmAberto", "encaminhado para ser efetuado o encerramento")), "o MDF-e anterior não foi encaminhado");

            Assert.Equal(1L, Contar("documentoeletronicolote WHERE grupo = 83 AND numerolote = 9301 AND situacao = 1 AND qtdtentativatransmissao = 0"));
        }

        [Fact]
        public void NFeEMDFe_PelaPartida_LotesAutorizados_EMDFeAnteriorEncerrado()
        {
            Empresa(83, 1, true, "SP");
            Parametros("processarNFe=true", "processarMDFe=true", "processarEncerramentoAutomaticoMDFE=true", "TempoPadraoProcessamento=2", "TipoIntervaloProcessamento=2");
            MDFes(1);
            Banco.Valor("INSERT INTO notafiscalsaida (grupo, empresa, filial, unidade, cnpjcpfcodigoemissor, diferenciadornumero, serie, numero, tipoinclusao, situacaonfe) VALUES (83, 1, 1, 1, '83110000000001', 0, 1, 7, 8, 2)");
            Lote(83, "SP", 12, 9311, 1);
            DocumentoLote(83, "SP", 12, 9311, 7, 8);

            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("notafiscalsaida WHERE grupo = 83 AND situacaonfe = 3 AND length(chaveacessonfe) = 44") == 1
                                                             && Contar("manifestoeletronico WHERE grupo = 83 AND numero = 2 AND situacaomdfe = 3") == 1),
                        "a NF-e e o MDF-e não foram autorizados");

            Assert.Equal(1L, Contar("manifestoeletronico WHERE grupo = 83 AND numero = 1 AND encerrarautomaticamente = 2 AND dtencerramento IS NOT NULL"));
            Assert.Equal(1L, Contar("documentoeletronicoeventoregistrado WHERE grupodocumento = 83 AND numerosequenciadocumento = 1 AND situacaoevento = 3"));
            Assert.Equal(1L, Contar("documentoeletronicolote WHERE grupo = 83 AND tipodocumento = 143 AND situacao = 3"));
            Assert.True(Log(83, ".ProcessarEncerrarMDFe", "Evento processado com sucesso"));
        }

        [Fact]
        public void NFSe_PelaPartida_NotaEnviadaEAutorizada_RecusadaContaTentativa()
        {
            Empresa(84, 1, true, "SP");
            Parametros("processarNFSe=true");   // tipo de inclusão do parâmetro TipoInclusaoNFSe (7)
            foreach (var (numero, situacao, valor) in new[] { (1, 5, 100), (2, 5, 0), (3, 1, 50) })
                Banco.Valor("INSERT INTO notafiscalservico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, codigousuario, situacaonfse, tipoinclusao, valorservico) " +
                            $"VALUES (84, 1, 1, 1, 0, 1, {numero}, 1, {situacao}, 7, {valor})");

            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("notafiscalservico WHERE grupo = 84 AND numero IN (1, 3) AND situacaonfse = 3") == 2
                                                             && Contar("notafiscalservico WHERE grupo = 84 AND numero = 2 AND qtdtentativatransmissao = 1") == 1),
                        "as NFS-e não foram processadas");

            Assert.Equal(1L, Contar("notafiscalservico WHERE grupo = 84 AND numero = 2 AND situacaonfse = 5"));
            Assert.True(Log(84, ".ProcessarNFSE", "valor dos serviços deve ser maior que zero"));
        }

        [Fact]
        public void GNRE_PelaPartida_LoteComGuiasProcessado_LoteSemGuiasLogado()
        {
            Empresa(84, 1, true, "SP");
            Parametros("processarGNRE=true");
            Lote(84, "SP", 167, 9401, 1);
            DocumentoLote(84, "SP", 167, 9401, 1, 0);
            Lote(84, "SP", 167, 9402, 2);

            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("documentoeletronicolote WHERE grupo = 84 AND numerolote = 9401 AND situacao = 3") == 1
                                                             && Log(84, ".ProcessarLote", "Falha ao processar emissão de GNRE para o lote: 9402")), "os lotes de GNRE não foram enviados");

            Assert.Equal(1L, Contar("documentoeletronicolote WHERE grupo = 84 AND numerolote = 9402 AND situacao = 2"));
        }

        [Fact]
        public void REINF_PelaPartida_FechamentoConfirmado_SemProtocoloContaTentativa()
        {
            Empresa(84, 1, true, "SP");
            Parametros("processarREINF=true");
            Banco.Valor("INSERT INTO reinf_declaracao (idreinfdeclaracao, grupo, empresa, situacao, numeroprotocolofechamento) VALUES (84001, 84, 1, 2, '1.2.202612.0000001'), (84002, 84, 1, 2, NULL)");

            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("reinf_declaracao WHERE idreinfdeclaracao = 84001 AND situacao = 3 AND dtfechamento IS NOT NULL") == 1
                                                             && Contar("reinf_declaracao WHERE idreinfdeclaracao = 84002 AND qtdtentativatransmissao = 1") == 1),
                        "as declarações não foram conferidas");

            Assert.True(Log(84, ".ProcessarLoteREINF", "sem protocolo de fechamento"));
        }
    }
}

/*
 * Tests that drive the Ava_E service with Banco.ExecutarPartida against rows seeded for groups 85
 * to 89, then check the database and the service log. Each test sets up its company and service
 * parameters through Empresa and Parametros, which are statically imported from
 * DocumentoEletronicoTests. It then inserts the queue rows and runs the service with a lambda
 * describing the end state. ExecutarPartida's result feeds an Assert with a failure message, and
 * detailed assertions follow. The constructor and Dispose both call Apagar, so each test starts
 * and ends with none of these groups' rows and none of the files written under the two folders.
 * Chave and NFe build the access keys and XML bodies that the download test writes to disk.
 */
using System;
using System.IO;
using Xunit;
using static Repositorio.Services.Tests.DocumentoEletronicoTests;

namespace Repositorio.Services.Tests
{
    /// <summary>
    ///     Ava_E (ProcessamentoDocumentoEletronico), parte 2, pela partida contra os substitutos do EDIWS em 127.0.0.1:8090: eventos e MD-e,
    ///     download de XML, PEF e o seu encerramento, vale-pedágio, Sem Parar, fila de cancelamento, averbação e gerenciamento de risco
    ///     (grupos 85 a 89).
    /// </summary>
    public class DocumentoEletronicoEventosTests : IDisposable
    {
        /// <summary>
        /// Spliced into every IN clause of Apagar. A test that uses a group missing from this list
        /// would leave its rows behind for later runs.
        /// </summary>
        private const string Grupos = "85, 86, 87, 88, 89";
        /// <summary>
        /// PastaSefaz is deleted as a whole. In PastaSim only files whose names match the test keys
        /// are deleted, so other files there are kept.
        /// </summary>
        private const string PastaSefaz = "/var/tmp/repositorio-sefaz/nfe/851100000001", PastaSim = "/var/tmp/repositorio-terceiros/sim";

        public DocumentoEletronicoEventosTests()
        {
            // Cleaning before the test, and not only in Dispose, means rows left by an interrupted
            // earlier run cannot change the counts a test asserts.
            Apagar();
        }

        public void Dispose()
        {
            Apagar();
        }

        private static void Apagar()
        {
            // Each of these tables is filtered by a column named grupo. Tables whose group sits in
            // another column, or that are keyed by service code, are cleared in the next
            // statement.
            foreach (var tabela in new[] { "documentoeletronicolote", "manifestacaodestinatario", "xmldocumentoeletronico", "manutencao.xmldownload", "dratevioi_empresa_configuracao",
                                           "pagamentoeletronicofrete", "gerardocumentoautomatico_pef", "contapagar", "valepedagio", "gerardocumentoautomatico_valepedagio",
                                           "filacancelamento", "conhecimento", "notafiscalservico", "manifestoeletronico", "manifesto_composicao", "averbacaoseguro",
                                           "gerenciamentorisco", "gerenciadorarisco", "documentoeletronicolote_documento", "empresa_configuracao", "filial", "empresa" })
                Banco.Valor($"DELETE FROM {tabela} WHERE grupo IN ({Grupos})");
            // Event rows are matched on grupodocumento, and administradorapef_mensagem on
            // administradorapef, which the tests set equal to the group (86 and 88). Log rows and
            // parameters of service 14 are removed whatever their group, so the parameters of one
            // test do not carry into the next.
            Banco.Valor($"DELETE FROM documentoeletronicoeventoregistrado WHERE grupodocumento IN ({Grupos}); DELETE FROM grupo WHERE codigo IN ({Grupos}); " +
                        $"DELETE FROM administradorapef_mensagem WHERE administradorapef IN ({Grupos}); " +
                        $"DELETE FROM manutencao.logservico WHERE grupo IN ({Grupos}) OR codigoservico = 14; " +
                        "DELETE FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 14; " +
                        "DELETE FROM manutencao.gerenciamentoservico_parametro_lista WHERE codigoservico = 14");
            // Recursive delete, because the download test writes 1.xml inside this folder.
            if (Directory.Exists(PastaSefaz)) Directory.Delete(PastaSefaz, true);
            // The pattern matches the files named after Chave keys, which all begin with those
            // digits. When the folder is missing, the empty array makes the loop a no-op.
            foreach (var arquivo in Directory.Exists(PastaSim) ? Directory.GetFiles(PastaSim, "3526128511*.xml") : new string[0]) File.Delete(arquivo);
        }

        /// <summary>Chave de acesso (44 dígitos) de uma NF-e da filial 1 da empresa 1 do grupo 85.</summary>
        private static string Chave(int numero)
        {
            // Builds 20 + 5 + 9 + 1 + 8 + 1 = 44 digits, with the number repeated in two widths.
            // For example, Chave(12) gives the fixed prefix, then 55001, 000000012, 1, 00000012
            // and 0, so each numero yields its own key.
            return "35261285110000000001" + "55001" + numero.ToString("D9") + "1" + numero.ToString("D8") + "0";
        }

        private static string NFe(string chave)
        {
            // The smallest nfeProc the download needs. The Id carries "NFe" plus the key, and
            // emit/CNPJ is the value the download test later expects in cnpjcpfcodigoemissor.
            return $"<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><NFe><infNFe Id=\"NFe{chave}\" versao=\"4.00\"><emit><CNPJ>11222333000181</CNPJ></emit></infNFe></NFe></nfeProc>";
        }

        [Fact]
        public void EventosEMDe_PelaPartida_QuatroTiposEnviadosNosLotes_MDeSemXmlPedeODownload()
        {
            // Four UF arguments are passed, matching the branches 1 to 4 the events below are
            // spread over.
            Empresa(85, 1, true, "SP", "SP", "SP", "SP");
            Parametros("processarNFe_EventoMDE=true");   // tipo de inclusão do parâmetro TipoInclusaoNFe_EventoMDE (2)
            // Only comXml gets an xmldocumentoeletronico row (tipodocumento 12), so the two MD-e
            // rows differ only in whether the XML is already stored.
            string semXml = Chave(1), comXml = Chave(2);
            Banco.Valor("INSERT INTO manifestacaodestinatario (sequencia, grupo, empresa, filial, chaveacesso, dtinc) " +
                        $"VALUES (8500001, 85, 1, 1, '{semXml}', now()), (8500002, 85, 1, 1, '{comXml}', now()); " +
                        $"INSERT INTO xmldocumentoeletronico (grupo, empresa, filial, sequencia, dtinc, tipodocumento, chaveacesso) VALUES (85, 1, 1, 1, now(), 12, '{comXml}')");
            // um evento de cada tipo (1 a 4), cada um em uma filial, no seu lote de eventos; a filial 1 tem também a MD-e da NF-e já baixada
            foreach (var (sequencia, filial, evento, tipodocumento, documento) in new[] { (1, 1, 1, 141, 8500001), (2, 2, 2, 142, 7), (3, 3, 3, 6, 8), (4, 4, 4, 142, 9), (5, 1, 1, 141, 8500002) })
            {
                // numerolote is 8500 + filial, so event 5 (branch 1, the MD-e for comXml) shares
                // lot 8501 with event 1. Event sequences run from 8501 to 8505, and tipoinclusao 2
                // matches the parameter noted above.
                Banco.Valor("INSERT INTO documentoeletronicoeventoregistrado (sequencia, numerolote, grupodocumento, empresadocumento, ufemissordocumento, filialdocumento, unidadedocumento, " +
                            $"numerosequenciadocumento, tipodocumento, evento, tipoevento, tipoinclusao) VALUES ({8500 + sequencia}, {8500 + filial}, 85, 1, 'SP', {filial}, 1, {documento}, {tipodocumento}, {evento}, 1, 2)");
                // Only the first four events create a lot, one per branch. Event 5 reuses lot
                // 8501, which already exists.
                if (sequencia <= 4)
                    Banco.Valor($"INSERT INTO documentoeletronicolote (grupo, empresa, uf, tipodocumento, numerolote, filial, unidade, usuario) VALUES (85, 1, 'SP', 143, {8500 + filial}, {filial}, 1, 1)");
            }

            // The run must reach three states: all five events at situacaoevento 3, the MD-e
            // without XML marked efetuadordownloadxml = 1, and a log line saying the other XML is
            // already available.
            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("documentoeletronicoeventoregistrado WHERE grupodocumento = 85 AND situacaoevento = 3") == 5
                                                             && Contar("manifestacaodestinatario WHERE sequencia = 8500001 AND efetuadordownloadxml = 1") == 1
                                                             && Log(85, ".processarEventoRegistrado", "já está disponível")), "os eventos não foram processados");

            // The four lots, one per branch, end at situacao 3 with no transmission attempt
            // counted.
            Assert.Equal(4L, Contar("documentoeletronicolote WHERE grupo = 85 AND tipodocumento = 143 AND situacao = 3 AND qtdtentativatransmissao = 0"));
            // Reads the column value for the MD-e whose XML was already stored: it stays 2, while
            // the one without XML gets 1.
            Assert.Equal(2L, Banco.Contar("SELECT efetuadordownloadxml FROM manifestacaodestinatario WHERE sequencia = 8500002"));
        }

        [Fact]
        public void DownloadXML_PelaPartida_BaixadoPelaDistribuicaoOuPeloSIM_NaoEncontradoFicaComErro()
        {
            Empresa(85, 1, true, "SP");
            // Only the XML download by access key is switched on for this run.
            Parametros("DownloadXMLChaveAcesso=true");
            // Three keys, one per outcome: found in the distribution folder, found by SIM, or
            // found nowhere.
            string distribuicao = Chave(11), sim = Chave(12), nenhum = Chave(13);
            // The three download requests 8501 to 8503 are queued for company 1, which also gets a
            // chaveacessosim value.
            Banco.Valor("INSERT INTO dratevioi_empresa_configuracao (grupo, empresa, chaveacessosim) VALUES (85, 1, 'SIM85'); " +
                        "INSERT INTO manutencao.xmldownload (sequencia, grupo, empresa, filial, chaveacesso) " +
                        $"VALUES (8501, 85, 1, 1, '{distribuicao}'), (8502, 85, 1, 1, '{sim}'), (8503, 85, 1, 1, '{nenhum}')");
            Directory.CreateDirectory(PastaSefaz);
            // The file name is 1.xml, not the key, so the key has to be matched from the XML
            // content.
            File.WriteAllText(Path.Combine(PastaSefaz, "1.xml"), NFe(distribuicao));
            Directory.CreateDirectory(PastaSim);
            // In the SIM folder the file is named after the key itself.
            File.WriteAllText(Path.Combine(PastaSim, sim + ".xml"), NFe(sim));

            // Both keys that have a file must reach situacao 2. Request 8503 has no file anywhere
            // and must end at situacao 3 with the "não encontrada no SIM" message.
            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar($"manutencao.xmldownload WHERE grupo = 85 AND situacao = 2 AND chaveacesso IN ('{distribuicao}', '{sim}')") == 2
                                                             && Contar("manutencao.xmldownload WHERE sequencia = 8503 AND situacao = 3 AND mensagem LIKE '%não encontrada no SIM%'") == 1),
                        "os XML não foram procurados");

            // Both downloaded XMLs are stored as tipodocumento 12, with the emitter CNPJ taken
            // from the emit element of the NFe body.
            Assert.Equal(2L, Contar($"xmldocumentoeletronico WHERE grupo = 85 AND tipodocumento = 12 AND cnpjcpfcodigoemissor = '11222333000181' AND chaveacesso IN ('{distribuicao}', '{sim}')"));
        }

        /// <summary>
        /// Group 86 and company 1 are fixed. colunas and valores start with ", " and are appended
        /// to the column and value lists, e.g. PEF(1, 1, 5, 1000, ", dratevioi", ", 2") also sets
        /// dratevioi to 2.
        /// </summary>
        private static void PEF(int sequencia, int filial, int situacao, int valor = 1000, string colunas = "", string valores = "")
        {
            Banco.Valor("INSERT INTO pagamentoeletronicofrete (grupo, empresa, sequencia, filial, unidade, codigousuario, situacao, tipoinclusao, cnpjcpfcontratado, valorfrete" + colunas + ") " +
                        $"VALUES (86, 1, {sequencia}, {filial}, 1, 1, {situacao}, 2, '12345678901', {valor}{valores})");
        }

        [Fact]
        public void PEF_PelaPartida_ContratoRegistradoComContaAPagar_RecusadoContaTentativa_TresTentativasNaoReenvia()
        {
            Empresa(86, 1, true, "SP");
            Parametros("processarPEF=true");   // tipo de inclusão do parâmetro TipoInclusaoPEF (2)
            // Contract 1 starts at situacao 5 with value 1000 and is the only one expected to
            // register.
            PEF(1, 1, 5, 1000, ", dratevioi", ", 2");
            PEF(2, 1, 5, 0);   // recusado pela administradora
            PEF(3, 1, 5);
            // Control rows for contracts 1 and 2 start with no attempts. Contract 3's row already
            // has 3 attempts, the case in which the log reports the limit.
            Banco.Valor("INSERT INTO gerardocumentoautomatico_pef (sequencia, grupo, empresa, sequenciapef, tentativatransmitir) VALUES (8601, 86, 1, 1, 0), (8602, 86, 1, 2, 0), (8603, 86, 1, 3, 3)");

            // Contract 1 must reach situacao 1 with a CIOT number, contract 2's refusal must count
            // one attempt, and the log must show the three-attempt message for contract 3.
            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("pagamentoeletronicofrete WHERE grupo = 86 AND sequencia = 1 AND situacao = 1 AND numerociot IS NOT NULL") == 1
                                                             && Contar("gerardocumentoautomatico_pef WHERE sequencia = 8602 AND tentativatransmitir = 1") == 1
                                                             && Log(86, ".ProcessarPEF", "Já foram efetuadas 3 tentativas")), "os PEF não foram transmitidos");

            // The payable for contract 1 carries diferenciadorsequencia 133 and the same 1000 as
            // its valorfrete.
            Assert.Equal(1000m, (decimal)Banco.Valor("SELECT valor FROM contapagar WHERE grupo = 86 AND diferenciadorsequencia = 133 AND sequencia = 1"));
            Assert.True(Log(86, ".ProcessarPEF", "valor do frete deve ser maior que zero"));
            // The refused contract and the one past the attempt limit both stay at situacao 5.
            Assert.Equal(2L, Contar("pagamentoeletronicofrete WHERE grupo = 86 AND sequencia IN (2, 3) AND situacao = 5"));
            // Starts at 3 and is still 3, so no further attempt was counted for contract 3.
            Assert.Equal(3L, Banco.Contar("SELECT tentativatransmitir FROM gerardocumentoautomatico_pef WHERE sequencia = 8603"));
        }

        [Fact]
        public void PEFEncerramento_PelaPartida_ContratosDeDuasFiliaisEncerradosUmaVez_CanceladoContaTentativa()
        {
            // Two branches, because contracts 11 and 12 belong to branches 1 and 2.
            Empresa(86, 1, true, "SP", "SP");
            Parametros("processarEncerramentoAutomaticoPEF=true");
            PEF(11, 1, 1, 1000, ", numerociot, encerrarautomaticamente", ", '000000008611', 1");
            PEF(12, 2, 1, 1000, ", numerociot, encerrarautomaticamente", ", '000000008612', 1");
            // Contract 13 is at situacao 3 and points at administradora 86. That administradora
            // gets message code 6 below, whose text the log must show.
            PEF(13, 1, 3, 1000, ", numerociot, encerrarautomaticamente, administradorapef", ", '000000008613', 1, 86");   // cancelado
            Banco.Valor("INSERT INTO administradorapef_mensagem (administradorapef, codigomensagem, mensagemauxiliar) VALUES (86, '6', 'Contrato sem viagem em aberto na administradora.')");

            // Both open contracts must get a closing date. Contract 13 must count exactly one
            // closing attempt.
            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("pagamentoeletronicofrete WHERE grupo = 86 AND sequencia IN (11, 12) AND dtencerramento IS NOT NULL") == 2
                                                             && Contar("pagamentoeletronicofrete WHERE grupo = 86 AND sequencia = 13 AND qtdtentativaencerramento = 1") == 1),
                        "os PEF não foram encerrados");

            // No attempt counted on 11 or 12 means each was closed on its first try by its own
            // branch, not retried by the other.
            Assert.Equal(0L, Contar("pagamentoeletronicofrete WHERE grupo = 86 AND sequencia IN (11, 12) AND qtdtentativaencerramento > 0"));   // cada PEF uma vez, pela sua filial
            Assert.True(Log(86, ".ProcessarEncerrarPEF", "Contrato sem viagem em aberto na administradora"));
            // The failed closing leaves contract 13 without dtencerramento.
            Assert.Equal(1L, Contar("pagamentoeletronicofrete WHERE grupo = 86 AND sequencia = 13 AND dtencerramento IS NULL"));
        }

        [Fact]
        public void ValePedagio_PelaPartida_EmitidoConcluido_RecusadoConcluido_FalhaContaAteTresTentativas_NaoEncontradoAbortado()
        {
            Empresa(87, 1, true, "SP");
            // false for the third argument leaves company 2 without configuration, so its
            // vale-pedágio fails at the EDIWS stub.
            Empresa(87, 2, false, "SP");   // sem configuração: o EDIWS falha
            Parametros("processarValePedagio=true", "TempoPadraoProcessamento=2", "TipoIntervaloProcessamento=2");
            // Four rows: 1 pending with value 50, 2 already at situacaointerno 2, 3 pending with
            // value zero, and 4 belonging to the unconfigured company 2.
            foreach (var (empresa, sequencia, situacaointerno, valor) in new[] { (1, 1, 1, 50), (1, 2, 2, 50), (1, 3, 1, 0), (2, 4, 1, 50) })
                Banco.Valor("INSERT INTO valepedagio (grupo, empresa, filial, unidade, diferenciadorsequencia, sequencia, situacaointerno, valor) " +
                            $"VALUES (87, {empresa}, 1, 1, 0, {sequencia}, {situacaointerno}, {valor})");
            // The control row for sequence 5 points at a vale-pedágio that was never inserted. Row
            // 4 starts with 2 attempts, so one more failure brings it to 3.
            foreach (var (empresa, sequencia, tentativas) in new[] { (1, 1, 0), (1, 2, 0), (1, 3, 0), (2, 4, 2), (1, 5, 0) })   // o 5 não existe
                Banco.Valor("INSERT INTO gerardocumentoautomatico_valepedagio (sequencia, grupo, empresa, filial, unidade, diferenciadorsequencia, sequenciadocumento, tentativatransmitir) " +
                            $"VALUES ({8700 + sequencia}, 87, {empresa}, 1, 1, 0, {sequencia}, {tentativas})");

            // Rows 1, 2 and 3 reach situacao 2 whatever their outcome. Row 4 reaches situacao 4,
            // and the missing row 5 shows up only in the log.
            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("gerardocumentoautomatico_valepedagio WHERE grupo = 87 AND sequenciadocumento IN (1, 2, 3) AND situacao = 2") == 3
                                                             && Contar("gerardocumentoautomatico_valepedagio WHERE grupo = 87 AND sequenciadocumento = 4 AND situacao = 4") == 1
                                                             && Log(87, ".ProcessarValePedagio", "Vale pedágio não encontrado")), "os vale-pedágio não foram processados");

            // The emitted one moves from situacaointerno 1 to 2.
            Assert.Equal(2L, Banco.Contar("SELECT situacaointerno FROM valepedagio WHERE grupo = 87 AND sequencia = 1"));   // emitido
            // The zero-value one is refused and keeps situacaointerno 1, though its control row is
            // finished.
            Assert.Equal(1L, Banco.Contar("SELECT situacaointerno FROM valepedagio WHERE grupo = 87 AND sequencia = 3"));   // recusado
            Assert.True(Log(87, ".ProcessarValePedagio", "o valor deve ser maior que zero"));
            // The failure raised row 4's count from 2 to 3, the point at which it was set to
            // situacao 4.
            Assert.Equal(3L, Banco.Contar("SELECT tentativatransmitir FROM gerardocumentoautomatico_valepedagio WHERE grupo = 87 AND sequenciadocumento = 4"));
            // The missing vale-pedágio leaves its control row untouched: still situacao 1 with no
            // attempts.
            Assert.Equal(1L, Contar("gerardocumentoautomatico_valepedagio WHERE grupo = 87 AND sequenciadocumento = 5 AND situacao = 1 AND tentativatransmitir = 0"));
        }

        [Fact]
        public void SemParar_PelaPartida_ExtratoPedidoPorEmpresaAtiva_RecusaLogada()
        {
            // Company 3 is inserted directly with ativoinativo 2 and gets no Empresa setup. The
            // last assertion shows it produces no log line.
            Banco.Valor("INSERT INTO grupo (codigo) VALUES (87); INSERT INTO empresa (grupo, codigo, ativoinativo) VALUES (87, 3, 2)");
            Empresa(87, 1, true, "SP");
            Empresa(87, 2, false, "SP");   // sem configuração: a operadora recusa
            Parametros("processarSemParar=true");

            // Waits only for some Sem Parar log line of group 87, since the extract itself leaves
            // no row to check.
            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("manutencao.logservico WHERE codigoservico = 14 AND grupo = 87 AND rotina LIKE '%.ProcessarSemParar'") > 0),
                        "o extrato não foi pedido");

            Assert.True(Log(87, ".ProcessarSemParar", "Empresa 2 do grupo 87 sem configuração"));
            // Only company 2, the one without configuration, logs anything. Company 1 and the
            // inactive company 3 log nothing.
            Assert.Equal(0L, Contar("manutencao.logservico WHERE codigoservico = 14 AND grupo = 87 AND empresa <> 2"));
        }

        [Fact]
        public void FilaCancelamento_PelaPartida_CadaTipoPeloSeuServico_RecusaEDesconhecidoFicamComErro()
        {
            Empresa(88, 1, true, "SP");
            Parametros("processarFilaCancelamento=true");
            // Seeds one document of each kind: a CT-e and an NFS-e at situacao 3, an open PEF 3,
            // and PEF 4 already closed. It also adds administradora 88's message code 5 and
            // risk-management row 8805.
            Banco.Valor("INSERT INTO conhecimento (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, situacaocte, chaveacessocte) " +
                        "VALUES (88, 1, 1, 1, 0, 1, 1, 3, '35261288110000000157001000000001100000001'); " +
                        "INSERT INTO notafiscalservico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, situacaonfse) VALUES (88, 1, 1, 1, 0, 1, 2, 3); " +
                        "INSERT INTO pagamentoeletronicofrete (grupo, empresa, sequencia, filial, unidade, situacao, numerociot, administradorapef, dtencerramento) " +
                        "VALUES (88, 1, 3, 1, 1, 1, '000000008803', 88, NULL), (88, 1, 4, 1, 1, 1, '000000008804', 88, now()); " +
                        "INSERT INTO administradorapef_mensagem (administradorapef, codigomensagem, mensagemauxiliar) VALUES (88, '5', 'Solicite o estorno à administradora.'); " +
                        "INSERT INTO gerenciamentorisco (sequencia, grupo, empresa, grupodocumentoorigem) VALUES (8805, 88, 1, 88)");
            // Each queue entry reaches its document through tipodocumento and numero: 6 for CT-e
            // 1, 10 for NFS-e 2, 133 for PEFs 3 and 4, and 159 for risk row 8805 (numero carries
            // its sequencia). 999 matches no type.
            foreach (var (sequencia, tipodocumento, numero) in new[] { (1, 6, 1), (2, 10, 2), (3, 133, 3), (4, 133, 4), (5, 159, 8805), (6, 999, 6) })
                Banco.Valor("INSERT INTO filacancelamento (sequencia, grupo, empresa, filial, unidade, tipodocumento, diferenciadornumero, serie, numero, justificativa) " +
                            $"VALUES ({8800 + sequencia}, 88, 1, 1, 1, {tipodocumento}, 0, 1, {numero}, 'Documento emitido em duplicidade')");

            // Done once no entry is left pending at situacao 1, whether it succeeded or failed.
            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("filacancelamento WHERE grupo = 88 AND situacao = 1") == 0), "a fila de cancelamento não foi processada");

            Assert.Equal(4L, Contar("filacancelamento WHERE grupo = 88 AND situacao = 2 AND sequencia IN (8801, 8802, 8803, 8805)"));
            // The queue's justificativa is copied into the CT-e's motivocancelamento.
            Assert.Equal(1L, Contar("conhecimento WHERE grupo = 88 AND numero = 1 AND dtcancelamento IS NOT NULL AND motivocancelamento = 'Documento emitido em duplicidade'"));
            Assert.Equal(1L, Contar("notafiscalservico WHERE grupo = 88 AND numero = 2 AND situacaonfse = 4"));
            // Only the open PEF 3 is cancelled. PEF 4, already closed, fails with the
            // administradora's message code 5.
            Assert.Equal(1L, Contar("pagamentoeletronicofrete WHERE grupo = 88 AND sequencia = 3 AND situacao = 3"));
            Assert.Equal(1L, Contar("gerenciamentorisco WHERE sequencia = 8805 AND dtcancelamento IS NOT NULL"));
            Assert.Equal(1L, Contar("filacancelamento WHERE sequencia = 8804 AND situacao = 3 AND mensagem LIKE '%Solicite o estorno à administradora.%'"));
            // The unknown type ends in error, with the type number in the message.
            Assert.Equal(1L, Contar("filacancelamento WHERE sequencia = 8806 AND situacao = 3 AND mensagem LIKE '%Tipo de documento 999%'"));
        }

        /// <summary>
        /// A null xmlretorno becomes SQL NULL. Any other value is inserted between single quotes as
        /// it stands.
        /// </summary>
        private static void Averbacao(int sequencia, int tipodocumento, int numero, int situacao = 1, string xmlretorno = null)
        {
            Banco.Valor("INSERT INTO averbacaoseguro (grupo, empresa, sequencia, tipodocumento, filialdocumento, unidadedocumento, diferenciadornumerodocumento, seriedocumento, " +
                        "numerodocumento, evento, situacao, filialaverbacao, unidadeaverbacao, usuarioemissor, xmlretorno) " +
                        $"VALUES (89, 1, {sequencia}, {tipodocumento}, 1, 1, 0, 1, {numero}, 1, {situacao}, 1, 1, 1, {(xmlretorno == null ? "NULL" : "'" + xmlretorno + "'")})");
        }

        [Fact]
        public void Averbacao_PelaPartida_DocumentoAutorizadoAverbado_ManifestadoOuEmErroContaTentativa_CTeAverbadoNoRetornoDoLote()
        {
            Empresa(89, 1, true, "SP");
            Parametros("processarAverbacaoNFS=true", "processarAverbacaoMDFe=true", "processarCTe=true");
            // NFS-e 2 is listed in manifest composition number 77. The MDF-e number 3 row has no
            // access key, which the averbação of document 3 runs into.
            Banco.Valor("INSERT INTO notafiscalservico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, situacaonfse) VALUES (89, 1, 1, 1, 0, 1, 1, 3), (89, 1, 1, 1, 0, 1, 2, 3); " +
                        "INSERT INTO manifesto_composicao (grupo, empresa, sequencia, numero, tipodocumento, filialdocumento, unidadedocumento, diferenciadornumerodocumento, seriedocumento, numerodocumento) " +
                        "VALUES (89, 1, 1, 77, 10, 1, 1, 0, 1, 2); " +
                        "INSERT INTO manifestoeletronico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero) VALUES (89, 1, 1, 1, 0, 1, 3)");   // sem chave de acesso
            // NFS-e 1 is authorized and not in any manifest, so it is the plain success case.
            Averbacao(1, 10, 1);
            Averbacao(2, 10, 2);   // NFS-e manifestada
            Averbacao(3, 142, 3);
            // Already in error (situacao 3) with a stored return whose code is 999. The run still
            // counts one attempt for it.
            Averbacao(4, 142, 4, 3, "<retorno><ERRODETALHE><CODIGO>999</CODIGO></ERRODETALHE></retorno>");   // erro sem código a reprocessar
            CTe(89, 1, 1, 5, 9);
            // The CT-e case, averbado from the lot return rather than on its own.
            Averbacao(5, 6, 5);

            // Documents 1 and 5 must reach situacao 2. Each of 2, 3 and 4 must count exactly one
            // attempt.
            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("averbacaoseguro WHERE grupo = 89 AND sequencia IN (1, 5) AND situacao = 2") == 2
                                                             && Contar("averbacaoseguro WHERE grupo = 89 AND sequencia IN (2, 3, 4) AND qtdtentativatransmissao = 1") == 3),
                        "as averbações não foram processadas");

            Assert.Equal(1L, Contar("averbacaoseguro WHERE grupo = 89 AND sequencia = 1 AND xmlretorno LIKE '%<PROTOCOLO>%'"));
            // The manifested NFS-e stays at situacao 1, with the manifest number logged by
            // VerificarDocumentoComposicao.
            Assert.Equal(1L, Contar("averbacaoseguro WHERE grupo = 89 AND sequencia = 2 AND situacao = 1"));
            Assert.True(Log(89, ".ProcessarAverbacao.VerificarDocumentoComposicao", "Documento manifestado (manifesto número: 77)"));
            // The MDF-e without access key ends in error, with code 901 stored in its return XML.
            Assert.Equal(1L, Contar("averbacaoseguro WHERE grupo = 89 AND sequencia = 3 AND situacao = 3 AND xmlretorno LIKE '%<CODIGO>901</CODIGO>%'"));
            Assert.Equal(1L, Contar("conhecimento WHERE grupo = 89 AND numero = 5 AND situacaocte = 3"));
        }

        [Fact]
        public void GerenciamentoRisco_PelaPartida_SolicitacaoEnviadaEAprovada_GerenciadoraInativaContaTentativa_DadosAuxiliaresImportados()
        {
            Empresa(89, 1, true, "SP");
            // Both the request sending and the import of auxiliary data are switched on.
            Parametros("processarGerenciamentoRisco=true", "processarDadosAuxiliaresGerenciadoraRisco=true");   // tipo de inclusão do parâmetro TipoInclusaoGR (3)
            // Gerenciadora 10 is active (1) and 11 inactive (2). Requests 8901 and 8902 use
            // tipoinclusao 3, matching the parameter. Request 8903 uses 5 and must be left alone.
            Banco.Valor("INSERT INTO gerenciadorarisco (grupo, empresa, codigo, ativoinativo) VALUES (89, 1, 10, 1), (89, 1, 11, 2); " +
                        "INSERT INTO gerenciamentorisco (sequencia, grupo, empresa, tipoinclusao, gerenciadorarisco, grupodocumentoorigem) " +
                        "VALUES (8901, 89, 1, 3, 10, 89), (8902, 89, 1, 3, 11, 89), (8903, 89, 1, 5, 10, 89)");

            // The active request must reach situacao 3, and the one for the inactive gerenciadora
            // must count one attempt. The ThreadDadosAuxiliares log must hold exactly 21
            // "importada." lines.
            Assert.True(Banco.ExecutarPartida("Ava_E", () => Contar("gerenciamentorisco WHERE sequencia = 8901 AND situacao = 3") == 1
                                                             && Contar("gerenciamentorisco WHERE sequencia = 8902 AND qtdtentativatransmissao = 1") == 1
                                                             && Contar("manutencao.logservico WHERE codigoservico = 14 AND grupo = 89 AND rotina LIKE '%.ThreadDadosAuxiliares' AND mensagem LIKE '%importada.'") == 21),
                        "o gerenciamento de risco não foi processado");

            Assert.True(Log(89, ".ProcessarGerenciamentoRisco", "Gerenciadora de risco 11 não está ativa"));
            // tipoinclusao 5 does not match, so 8903 keeps situacao 1 and no attempts.
            Assert.Equal(1L, Contar("gerenciamentorisco WHERE sequencia = 8903 AND situacao = 1 AND qtdtentativatransmissao = 0"));
            // No import log line contains ",11)", so nothing was imported for the inactive
            // gerenciadora 11.
            Assert.Equal(0L, Contar("manutencao.logservico WHERE codigoservico = 14 AND grupo = 89 AND rotina LIKE '%.ThreadDadosAuxiliares' AND mensagem LIKE '%,11)%'"));
        }
    }
}

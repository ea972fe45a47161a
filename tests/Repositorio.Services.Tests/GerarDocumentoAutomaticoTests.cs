/*
 * Integration tests run the FensaBex service through Banco.ExecutarPartida against a shared
 * database. Every row they write sits in grupo 100 to 109, on vehicle TST1A00 or under the thread
 * tag teste10, so Limpar can remove it before and after each test. The constructor clears those
 * rows and then writes parameters under codigoservico 10 that switch off six optional queues, so
 * each test turns on only the queue it covers. Helpers insert stored XML and collection records
 * whose flags are set to 1. Each test passes Partida a condition over the result tables, asserts
 * that the run reported true, and then checks the generated rows.
 */
using System;
using Xunit;

namespace Repositorio.Services.Tests
{
    /// <summary>Serviço FensaBex (GerarDocumentoAutomatico) pela partida; linhas de teste nos grupos 100 a 109.</summary>
    public class GerarDocumentoAutomaticoTests : IDisposable
    {
        /// <summary>
        /// Composite format template in which XmlArmazenado replaces {0} with the recipient CNPJ
        /// and {1} with the note number. The serie 2, issuer CNPJ 11111111000111 and total 1500.50
        /// stay fixed, and the tests assert them as the serie, the remetente and the valortotal of
        /// documents built from this XML.
        /// </summary>
        private const string Xml = "<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\"><NFe><infNFe><ide><serie>2</serie><nNF>{1}</nNF><dhEmi>2024-05-10T10:00:00-03:00</dhEmi></ide>" +
            "<emit><CNPJ>11111111000111</CNPJ></emit><dest><CNPJ>{0}</CNPJ></dest><total><ICMSTot><vNF>1500.50</vNF></ICMSTot></total></infNFe></NFe></nfeProc>";

        /// <summary>
        /// Tables that Limpar empties by grupo between 100 and 109, in this order. veiculo is the
        /// one entry deleted by plate TST1A00 instead of by grupo.
        /// </summary>
        private static readonly string[] Tabelas =
        {
            "gerardocumentoautomatico", "gerardocumentoautomatico_coleta", "gerardocumentoautomatico_conhecimento", "gerardocumentoautomatico_notafiscalservico",
            "gerardocumentoautomatico_manifesto", "coleta", "conhecimento", "notafiscalservico", "manifesto", "afretamento", "manifestoeletronico",
            "pagamentoeletronicofrete", "transporte", "redespachocontratado", "programacaoembarque", "gerenciamentorisco", "xmldocumentoeletronico",
            "gerarcoletaautomatico", "despesaoperacional", "fatura", "fatura_baixalote", "manifestacaodestinatario", "manifestacaodestinatario_parametro",
            "notafiscalentrada", "xmlimportacaoautomaticawms", "notafiscalwms", "empresa", "filial", "contapagar", "veiculo"
        };

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and Dispose
        /// runs after it.
        /// </summary>
        public GerarDocumentoAutomaticoTests()
        {
            // Clearing first means rows left by an interrupted earlier run cannot change the
            // counts that the conditions wait for.
            Limpar();
            // Each optional queue is written with format 3 and "false"; a test that covers one of
            // them sets it back to "true" before calling Partida. Dispose does not touch
            // parameters, so a queue left enabled by one test is switched off here by the next.
            foreach (var p in new[] { "HabilitarFilaProcessamentoFilaScripts", "HabilitarGerarColetaAutomatico", "HabilitarDespesaOperacional",
                "HabilitarFilaNotaFiscalEntrada", "HabilitarFaturaBaixa", "HabilitarImportacaoWms" })
                Parametro(p, 3, "false");
            // These three parameters are rewritten on every setup with formats 3, 2 and 1. Because
            // Parametro upserts, only valorparametro changes when the row already exists.
            Parametro("logDebug", 3, "true");
            Parametro("TempoPadraoProcessamento", 2, "60");
            Parametro("EDIWS_RaizUrl", 1, "http://127.0.0.1:8090/");
        }

        public void Dispose()
        {
            // Parameters are left as written; only the data rows and the teste_filascripts table
            // are removed.
            Limpar();
        }

        private static void Limpar()
        {
            // Each table name is interpolated into a DELETE with a grupo filter, so every listed
            // table except veiculo needs a grupo column or the statement fails.
            foreach (var t in Tabelas)
                Banco.Valor(t == "veiculo" ? "DELETE FROM veiculo WHERE placa = 'TST1A00'" : $"DELETE FROM {t} WHERE grupo BETWEEN 100 AND 109");
            // Removes service log rows for codigoservico 10 that match either by grupo or by a
            // contexto starting 100. to 109. (in SIMILAR TO the dot is literal), the form the
            // Etapa theory checks, such as 102.1.1.1. It also removes despesa queue rows whose
            // despesa is gone, the TESTE10 entry-note queue, and the teste10 script queue,
            // deleting the script log first because its rows are found through the queue ids.
            // Last, it drops the scratch table the script test creates.
            Banco.Valor("DELETE FROM manutencao.logservico WHERE codigoservico = 10 AND (grupo BETWEEN 100 AND 109 OR contexto SIMILAR TO '10[0-9].%'); " +
                "DELETE FROM filadespesaoperacional WHERE iddespesaoperacional NOT IN (SELECT id FROM despesaoperacional); " +
                "DELETE FROM xmlemissaonotafiscalentrada WHERE chaveacesso LIKE 'TESTE10%'; " +
                "DELETE FROM manutencao.filaexecucaoscript_log WHERE idfilaexecucaoscript IN (SELECT id FROM manutencao.filaexecucaoscript WHERE identificadorthread = 'teste10'); " +
                "DELETE FROM manutencao.filaexecucaoscript WHERE identificadorthread = 'teste10'; DROP TABLE IF EXISTS public.teste_filascripts");
        }

        private static void Parametro(string nome, int formato, string valor)
        {
            // Upsert on (codigoservico, nomeparametro) for service 10. A new name is inserted with
            // its format; an existing row keeps its formatoparametro and only takes the new
            // valorparametro. Values are spliced into the SQL text, so nome and valor cannot hold
            // a single quote.
            Banco.Valor("INSERT INTO manutencao.gerenciamentoservico_parametro (codigoservico, nomeparametro, formatoparametro, valorparametro) " +
                        $"VALUES (10, '{nome}', {formato}, '{valor}') ON CONFLICT (codigoservico, nomeparametro) DO UPDATE SET valorparametro = EXCLUDED.valorparametro");
        }

        private static void XmlArmazenado(int grupo, long sequencia, string chave, string cnpjDestino = "22222222000122", int numero = 123)
        {
            // Stores the template as tipodocumento 12 for empresa 1, filial 1 under the given
            // sequencia and access key. Recipient 22222222000122 and number 123 apply unless
            // overridden, as the entry-note test does so that TESTE10FILA names the CNPJ given to
            // filial 2.
            Banco.Valor($"INSERT INTO xmldocumentoeletronico (grupo, empresa, filial, sequencia, dtinc, tipodocumento, chaveacesso, conteudoxml) VALUES ({grupo}, 1, 1, {sequencia}, now(), 12, '{chave}', '" +
                string.Format(Xml, cnpjDestino, numero) + "')");
        }

        /// <summary>Registro automático de coleta (grupo, empresa 1, filial 1, unidade 1, coleta 0/1/numero) com os flags informados, e a coleta.</summary>
        private static void RegistroColeta(int grupo, long sequencia, int numero, string flags, string coleta = "")
        {
            // The optional coleta text is split on '=' into extra column names and extra values.
            // For example, "trajeto, codigoadministradorapef=12, 3" adds two columns set to 12 and
            // 3, and "dtbloqueadoservico=now() - interval '15 minutes'" adds one column set to
            // that expression. Text after a second '=' is dropped. Every collection uses TST1A00,
            // driver Motorista, sender 33333333000133 and valormercadoria 100.
            Banco.Valor($"INSERT INTO coleta (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, veiculo, motorista, cnpjcpfcodigoremetente, valormercadoria{(coleta == "" ? "" : ", " + coleta.Split('=')[0])}) " +
                        $"VALUES ({grupo}, 1, 1, 1, 0, 1, {numero}, 'TST1A00', 'Motorista', '33333333000133', 100{(coleta == "" ? "" : ", " + coleta.Split('=')[1])})");
            // The automatic record is inserted with tipodocumento 27 and the collection's key.
            // flags is then used verbatim as the SET list of an UPDATE on that sequencia, so one
            // string can set several flags, such as "gerarmanifesto = 1, gerarafretamento = 1".
            Banco.Valor($"INSERT INTO gerardocumentoautomatico (sequencia, usuariocodigoemissor, tipodocumento, grupo, empresa, filial, unidade, diferenciadornumero, serie, numero) " +
                        $"VALUES ({sequencia}, 5, 27, {grupo}, 1, 1, 1, 0, 1, {numero}); UPDATE gerardocumentoautomatico SET {flags} WHERE sequencia = {sequencia}");
        }

        private static bool Partida(Func<bool> condicao)
        {
            // Passes the condition to Banco.ExecutarPartida under the name FensaBex and returns
            // its bool; every test asserts this result with a message for the case where it is
            // false.
            return Banco.ExecutarPartida("FensaBex", condicao);
        }

        [Fact]
        public void Conhecimento_PelaPartida_GeraCTeENFSeDaColetaCTeDoXmlClienteEDoXml()
        {
            // Two collection-based records: 1000001 asks for a conhecimento and 1000002 for a nota
            // fiscal de serviço.
            RegistroColeta(100, 1000001, 10, "gerarconhecimento = 1");
            RegistroColeta(100, 1000002, 11, "gerarnotafiscalservico = 1");
            XmlArmazenado(100, 7, "CHAVECLIENTE100");
            // Record of tipodocumento 138 with numero 7, the same value as the sequencia of the
            // XML stored just above; it has no diferenciadornumero or serie.
            Banco.Valor("INSERT INTO gerardocumentoautomatico (sequencia, usuariocodigoemissor, tipodocumento, grupo, empresa, filial, unidade, numero, gerarconhecimento) VALUES (1000003, 5, 138, 100, 1, 1, 1, 7, 1)");
            XmlArmazenado(100, 8, "CHAVEXML100");
            // Record with origem 2 that names the stored XML only by its chaveacesso CHAVEXML100.
            Banco.Valor("INSERT INTO gerardocumentoautomatico (sequencia, usuariocodigoemissor, tipodocumento, grupo, empresa, filial, unidade, origem, chaveacesso, gerarconhecimento) VALUES (1000004, 5, 6, 100, 1, 1, 1, 2, 'CHAVEXML100', 1)");

            // Each record sets exactly one of the two flags, so the count of flags at 2 reaches 4
            // only after all four records are processed.
            Assert.True(Partida(() => Banco.Contar("SELECT count(*) FROM gerardocumentoautomatico WHERE grupo = 100 AND (gerarconhecimento = 2 OR gerarnotafiscalservico = 2)") == 4),
                "os documentos não foram gerados");

            // The conhecimento linked to 1000001 through the link table takes the sender
            // 33333333000133 of its collection.
            Assert.Equal("33333333000133", Banco.Valor("SELECT c.cnpjcpfcodigoremetente FROM conhecimento c JOIN gerardocumentoautomatico_conhecimento g USING (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero) WHERE g.sequencia = 1000001"));
            Assert.Equal(1L, Banco.Contar("SELECT count(*) FROM notafiscalservico n JOIN gerardocumentoautomatico_notafiscalservico g USING (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero) WHERE g.sequencia = 1000002"));
            // The conhecimento built from CHAVECLIENTE100 carries the template's vNF 1500.50, and
            // the one from CHAVEXML100 takes the XML issuer as its sender.
            Assert.Equal(1500.50m, Banco.Valor("SELECT valortotal FROM conhecimento WHERE grupo = 100 AND chaveacessonfe = 'CHAVECLIENTE100'"));
            Assert.Equal("11111111000111", Banco.Valor("SELECT cnpjcpfcodigoremetente FROM conhecimento WHERE grupo = 100 AND chaveacessonfe = 'CHAVEXML100'"));
        }

        [Fact]
        public void Carregamento_PelaPartida_GeraManifestoEAfretamentoComValePedagioDaAdministradora()
        {
            // Adds TST1A00 with tipoveiculo 7; RegistroColeta puts every collection on this plate.
            Banco.Valor("INSERT INTO veiculo (placa, tipoveiculo) VALUES ('TST1A00', 7)");
            // The coleta text gives the collection trajeto 12 and codigoadministradorapef 3.
            RegistroColeta(101, 1010001, 10, "gerarmanifesto = 1, gerarafretamento = 1", "trajeto, codigoadministradorapef=12, 3");
            // Gives the record a conhecimento with situacaocte 3. The link row lists the record's
            // sequencia followed by the conhecimento key.
            Banco.Valor("INSERT INTO conhecimento (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, situacaocte) VALUES (101, 1, 1, 1, 0, 1, 55, 3); " +
                        "INSERT INTO gerardocumentoautomatico_conhecimento VALUES (1010001, 101, 1, 1, 1, 0, 1, 55)");

            Assert.True(Partida(() => Banco.Contar("SELECT count(*) FROM afretamento WHERE grupo = 101 AND valorvalepedagio IS NOT NULL") == 1),
                "o manifesto com o vale-pedágio não foi gerado");

            Assert.Equal(1L, Banco.Contar("SELECT count(*) FROM manifesto m JOIN gerardocumentoautomatico_manifesto g USING (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero) " +
                                          "WHERE g.sequencia = 1010001 AND m.numeroafretamento IS NOT NULL AND m.veiculo = 'TST1A00'"));
            // Packs both flags into one number: 2 * 10 + 2 = 22 once both stages finished, while
            // 21 would mean gerarafretamento is still 1.
            Assert.Equal(22L, Banco.Contar("SELECT gerarmanifesto * 10 + gerarafretamento FROM gerardocumentoautomatico WHERE sequencia = 1010001"));
            // 7 * 3.5m * 3 evaluates to the decimal 73.5, which valorvalepedagio must equal
            // exactly.
            Assert.Equal(7 * 3.5m * 3, Banco.Valor("SELECT valorvalepedagio FROM afretamento WHERE grupo = 101"));
        }

        [Fact]
        public void Carregamento_CTeProvisorioOuNaoAutorizado_NaoEManifestado()
        {
            RegistroColeta(101, 1010002, 11, "gerarmanifesto = 1");
            RegistroColeta(101, 1010003, 12, "gerarmanifesto = 1");
            // Collection 11 (record 1010002) is linked to conhecimento 1000056 with situacaocte 3,
            // and collection 12 (record 1010003) to conhecimento 57 with situacaocte 1.
            Banco.Valor("INSERT INTO conhecimento (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, situacaocte) VALUES (101, 1, 1, 1, 0, 1, 1000056, 3), (101, 1, 1, 1, 0, 1, 57, 1); " +
                        "INSERT INTO gerardocumentoautomatico_conhecimento VALUES (1010002, 101, 1, 1, 1, 0, 1, 1000056), (1010003, 101, 1, 1, 1, 0, 1, 57)");

            // Expects one tipolog 1 message for each collection: number 11 with "não estão
            // impressos" and number 12 with "não estão autorizados".
            Assert.True(Partida(() => Banco.Contar("SELECT count(*) FROM manutencao.logservico WHERE grupo = 101 AND tipolog = 1 AND " +
                                                   "(mensagem LIKE '%Coleta número: 11,%não estão impressos%' OR mensagem LIKE '%Coleta número: 12,%não estão autorizados%')") == 2),
                "os documentos não impressos/não autorizados não foram registrados");

            // Neither record yields a manifesto, and both keep gerarmanifesto = 1.
            Assert.Equal(0L, Banco.Contar("SELECT count(*) FROM manifesto WHERE grupo = 101"));
            Assert.Equal(2L, Banco.Contar("SELECT count(*) FROM gerardocumentoautomatico WHERE grupo = 101 AND gerarmanifesto = 1"));
        }

        /// <summary>
        /// Each row uses its own grupo from 102 to 108 and gives the flags to set, the flag column
        /// expected to reach 2, and a table plus WHERE clause that must match exactly one generated
        /// document. The 102 row also sets gerarconhecimento and gerarmanifesto to 2 alongside
        /// gerarmdfe = 1.
        /// </summary>
        [Theory]
        [InlineData(102, "gerarmdfe = 1, gerarconhecimento = 2, gerarmanifesto = 2", "gerarmdfe", "manifestoeletronico WHERE tipodocumentoorigem = 23 AND numeroorigem = 30")]
        [InlineData(103, "gerarpef = 1", "gerarpef", "pagamentoeletronicofrete WHERE tipodocumentoorigem = 23 AND numeroorigem = 30")]
        [InlineData(104, "gerarafretamento = 1, dratevioi = 1", "gerarafretamento", "afretamento WHERE veiculo = 'TST1A00'")]
        [InlineData(105, "gerartransporte = 1, dratevioi = 1", "gerartransporte", "transporte WHERE veiculo = 'TST1A00'")]
        [InlineData(106, "gerarredespacho = 1", "gerarredespacho", "redespachocontratado WHERE cnpjcpfcodigoredespachante = '44444444000144' AND numerocoleta = 10")]
        [InlineData(107, "gerarprogramacaoembarque = 1", "gerarprogramacaoembarque", "programacaoembarque WHERE veiculo = 'TST1A00'")]
        [InlineData(108, "gerargerenciamentorisco = 1", "gerargerenciamentorisco", "gerenciamentorisco WHERE numeroorigem = 30 AND motorista = 'Motorista'")]
        public void Etapa_PelaPartida_GeraODocumentoEMarcaOFlag(int grupo, string flags, string flag, string documento)
        {
            // For example, grupo 102 gives sequencia 1020001, so rows never collide between cases.
            long sequencia = grupo * 10000 + 1;
            // Every case adds redespachante 44444444000144 to the collection, but only the
            // gerarredespacho row (106) checks it.
            RegistroColeta(grupo, sequencia, 10, flags, "cnpjcpfcodigoredespachante='44444444000144'");
            // Manifesto number 30 on TST1A00, linked to the record; the expected documents that
            // filter on numeroorigem = 30 refer to it.
            Banco.Valor($"INSERT INTO manifesto (grupo, empresa, sequencia, filial, unidade, diferenciadornumero, serie, numero, veiculo, motorista) VALUES ({grupo}, 1, 1, 1, 1, 0, 1, 30, 'TST1A00', 'Motorista'); " +
                        $"INSERT INTO gerardocumentoautomatico_manifesto VALUES ({sequencia}, {grupo}, 1, 1, 1, 0, 1, 30)");

            // Reads the flag column itself, so the condition holds once its value is 2.
            Assert.True(Partida(() => Banco.Contar($"SELECT {flag} FROM gerardocumentoautomatico WHERE sequencia = {sequencia}") == 2), "o flag não foi marcado como gerado");

            // documento already ends in a WHERE clause, so the grupo filter is appended with AND.
            Assert.Equal(1L, Banco.Contar($"SELECT count(*) FROM {documento} AND grupo = {grupo}"));
            Assert.True(Banco.Contar($"SELECT count(*) FROM manutencao.logservico WHERE codigoservico = 10 AND rotina = 'ControleExecucaoThread' AND contexto = '{grupo}.1.1.1'") > 0);
        }

        [Fact]
        public void FilaScripts_PelaPartida_ExecutaRepeteEBloqueiaOsSeguintesDoProcesso()
        {
            Parametro("HabilitarFilaProcessamentoFilaScripts", 3, "true");
            // Process 1 has three ordered scripts: order 1 inserts 1, order 2 divides by zero and
            // is the only one with bloquearproximo 1, and order 3 would insert 3. Process 2 has
            // one script on a missing table with quantidadetentativas 3.
            Banco.Valor("CREATE TABLE public.teste_filascripts (id integer); " +
                "INSERT INTO manutencao.filaexecucaoscript (identificadorthread, idprocesso, ordemexecucao, bloquearproximo, sqlcommand, quantidadetentativas) VALUES " +
                "('teste10', 1, 1, 2, 'INSERT INTO public.teste_filascripts VALUES (1)', 1), ('teste10', 1, 2, 1, 'SELECT 1/0', 1), " +
                "('teste10', 1, 3, 2, 'INSERT INTO public.teste_filascripts VALUES (3)', 1), ('teste10', 2, 1, 2, 'SELECT * FROM tabela_inexistente', 3)");

            // Expects three executed scripts (process 1 orders 1 and 2, process 2 order 1) and two
            // log rows, one for each failing script.
            Assert.True(Partida(() => Banco.Contar("SELECT count(*) FROM manutencao.filaexecucaoscript WHERE identificadorthread = 'teste10' AND dtexecucao IS NOT NULL") == 3 &&
                                      Banco.Contar("SELECT count(*) FROM manutencao.filaexecucaoscript_log l JOIN manutencao.filaexecucaoscript s ON s.id = l.idfilaexecucaoscript WHERE s.identificadorthread = 'teste10'") == 2),
                "os scripts não foram executados");

            // Situations ordered by process and order read 2,3,1,1: the first script, the failing
            // blocker, the blocked third script still at 1, and process 2 still at 1 after one of
            // its three tries.
            Assert.Equal("2,3,1,1", Banco.Valor("SELECT string_agg(situacao::text, ',' ORDER BY idprocesso, ordemexecucao) FROM manutencao.filaexecucaoscript WHERE identificadorthread = 'teste10'"));
            Assert.Equal(1L, Banco.Contar("SELECT tentativasrealizadas FROM manutencao.filaexecucaoscript WHERE identificadorthread = 'teste10' AND idprocesso = 2"));
            // Only the value 1 reached the table, because the third script of process 1 never ran.
            Assert.Equal(1L, Banco.Contar("SELECT count(*) FROM public.teste_filascripts"));
        }

        [Fact]
        public void ColetaXmlRecebido_PelaPartida_IncluiAColetaUmaVezPorChave()
        {
            Parametro("HabilitarGerarColetaAutomatico", 3, "true");
            XmlArmazenado(100, 9, "CHAVECOLETA100");
            // Two queue rows share CHAVECOLETA100, and the third names a key that has no stored
            // XML.
            Banco.Valor("INSERT INTO gerarcoletaautomatico (grupo, empresa, filial, unidade, chaveacesso, codigousuario) VALUES " +
                        "(100, 1, 1, 1, 'CHAVECOLETA100', 5), (100, 1, 1, 1, 'CHAVECOLETA100', 5), (100, 1, 1, 1, 'CHAVESEMXML100', 5)");

            Assert.True(Partida(() => Banco.Contar("SELECT count(*) FROM gerarcoletaautomatico WHERE grupo = 100 AND situacao <> 1") == 3), "a fila não foi processada");

            // One collection exists for the key, with the XML issuer as sender.
            Assert.Equal(1L, Banco.Contar("SELECT count(*) FROM coleta WHERE grupo = 100 AND chaveacesso = 'CHAVECOLETA100' AND cnpjcpfcodigoremetente = '11111111000111'"));
            // In id order: situacao 2 with acaoexecutada 1, the duplicate with situacao 2 and
            // acaoexecutada 2, then situacao 3 for the key without XML. coalesce turns its null
            // action into an empty string, which gives "3:".
            Assert.Equal("2:1,2:2,3:", Banco.Valor("SELECT string_agg(situacao || ':' || coalesce(acaoexecutada::text, ''), ',' ORDER BY id) FROM gerarcoletaautomatico WHERE grupo = 100"));
            // Exactly one distinct numerocoleta is recorded across the queue, so the duplicate key
            // adds no second collection number.
            Assert.Equal(1L, Banco.Contar("SELECT count(DISTINCT numerocoleta) FROM gerarcoletaautomatico WHERE grupo = 100 AND numerocoleta IS NOT NULL"));
        }

        [Fact]
        public void DespesaOperacionalEBaixaDeFatura_PelaPartida_GeramContaAPagarELiquidamAFatura()
        {
            Parametro("HabilitarDespesaOperacional", 3, "true");
            Parametro("HabilitarFaturaBaixa", 3, "true");
            // Adds empresa 109, a despesa of 80 queued for user 5, fatura 900 of 250, and two
            // baixa rows: 250 for fatura 900 and 10 for fatura 901, which has no fatura row.
            Banco.Valor("INSERT INTO empresa (grupo, codigo) VALUES (109, 1); " +
                "INSERT INTO despesaoperacional (grupo, empresa, filialdocumento, unidadedocumento, fornecedor, valor, dtdespesa) VALUES (109, 1, 1, 1, '55555555000155', 80, current_date); " +
                "INSERT INTO filadespesaoperacional (iddespesaoperacional, usuariocodigo) SELECT id, 5 FROM despesaoperacional WHERE grupo = 109; " +
                "INSERT INTO fatura (grupo, empresa, filial, unidade, sequencia, numero, valor) VALUES (109, 1, 1, 1, 1, 900, 250); " +
                "INSERT INTO fatura_baixalote (grupo, empresa, filialdocumento, unidadedocumento, numerofatura, valorbaixa, codigousuario) VALUES (109, 1, 1, 1, 900, 250, 5), (109, 1, 1, 1, 901, 10, 5)");

            // Both queues must be done: one conta a pagar, and both baixa rows out of situacao 1.
            Assert.True(Partida(() => Banco.Contar("SELECT count(*) FROM contapagar WHERE grupo = 109") == 1 &&
                                      Banco.Contar("SELECT count(*) FROM fatura_baixalote WHERE grupo = 109 AND situacao <> 1") == 2), "a despesa ou a baixa não foram processadas");

            Assert.Equal(80m, Banco.Valor("SELECT valor FROM contapagar WHERE grupo = 109 AND fornecedor = '55555555000155'"));
            Assert.Equal(2L, Banco.Contar("SELECT f.situacao FROM filadespesaoperacional f JOIN despesaoperacional d ON d.id = f.iddespesaoperacional WHERE d.grupo = 109"));
            // The full 250 baixa settles fatura 900, giving valorpago 250 with situacao 2.
            Assert.Equal(250m, Banco.Valor("SELECT valorpago FROM fatura WHERE grupo = 109 AND situacao = 2"));
            // The baixa for the missing fatura 901 ends in situacao 3.
            Assert.Equal(3L, Banco.Contar("SELECT situacao FROM fatura_baixalote WHERE grupo = 109 AND numerofatura = 901"));
        }

        [Fact]
        public void NotaFiscalEntrada_PelaPartida_LancaDaManifestacaoEDaFilaDeEmissaoEExcluiAPedida()
        {
            Parametro("HabilitarFilaNotaFiscalEntrada", 3, "true");
            // Filial 2 has CNPJ 99999999000199. The parameter rows put 3 for filial 1 and 4 for
            // filial 2 in their fourth column, and these return as unidade in the checks below.
            // Note 77 already exists for TESTE10EXCLUIR, whose emission row asks for exclusion
            // with situacaoexcluir 1.
            Banco.Valor("INSERT INTO empresa (grupo, codigo) VALUES (109, 1); INSERT INTO filial (grupo, empresa, codigo, cnpj) VALUES (109, 1, 2, '99999999000199'); " +
                "INSERT INTO manifestacaodestinatario_parametro VALUES (109, 1, 1, 3, 5), (109, 1, 2, 4, 5); " +
                "INSERT INTO manifestacaodestinatario (sequencia, grupo, empresa, filial, unidade, chaveacesso, dtinc) VALUES (1090001, 109, 1, 1, 1, 'TESTE10MDE', now()); " +
                "INSERT INTO notafiscalentrada (grupo, empresa, numero, chaveacesso) VALUES (109, 1, 77, 'TESTE10EXCLUIR'); " +
                "INSERT INTO xmlemissaonotafiscalentrada (chaveacesso, codigousuario) VALUES ('TESTE10FILA', 5); " +
                "INSERT INTO xmlemissaonotafiscalentrada (chaveacesso, codigousuario, situacaoemissao, situacaoexcluir) VALUES ('TESTE10EXCLUIR', 5, 2, 1)");
            XmlArmazenado(109, 1, "TESTE10MDE", numero: 501);
            // Queue XML numbered 502 whose recipient is filial 2's CNPJ.
            XmlArmazenado(109, 2, "TESTE10FILA", "99999999000199", 502);

            // The note count reaches 2 as the existing note 77, plus two new notes, minus the
            // excluded one. The second part counts TESTE10FILA and TESTE10EXCLUIR once their
            // emission is 2 and their exclusion has left 1.
            Assert.True(Partida(() => Banco.Contar("SELECT count(*) FROM notafiscalentrada WHERE grupo = 109") == 2 &&
                                      Banco.Contar("SELECT count(*) FROM xmlemissaonotafiscalentrada WHERE chaveacesso LIKE 'TESTE10%' AND (situacaoemissao = 2 AND situacaoexcluir <> 1)") == 2),
                "as notas de entrada não foram lançadas ou excluídas");

            // Unidade 3 from filial 1's parameter row, number 501 from the XML, and serie 2 from
            // the template.
            Assert.Equal("3:501:2", Banco.Valor("SELECT unidade || ':' || numero || ':' || serie FROM notafiscalentrada WHERE chaveacesso = 'TESTE10MDE'"));
            // The queued note goes to filial 2, whose CNPJ is the XML recipient, with unidade 4.
            Assert.Equal("2:4", Banco.Valor("SELECT filial || ':' || unidade FROM notafiscalentrada WHERE chaveacesso = 'TESTE10FILA'"));
            Assert.Equal(2L, Banco.Contar("SELECT situacaonotafiscalentrada FROM manifestacaodestinatario WHERE chaveacesso = 'TESTE10MDE'"));
            Assert.Equal(3L, Banco.Contar("SELECT situacaoexcluir FROM xmlemissaonotafiscalentrada WHERE chaveacesso = 'TESTE10EXCLUIR'"));
        }

        [Fact]
        public void NotaFiscalWms_PelaPartida_ImportaOXmlPendente()
        {
            Parametro("HabilitarImportacaoWms", 3, "true");
            Banco.Valor("INSERT INTO empresa (grupo, codigo) VALUES (109, 1); INSERT INTO xmlimportacaoautomaticawms (grupo, empresa, filial, unidade, chaveacesso) VALUES (109, 1, 1, 1, 'TESTE10WMS')");
            XmlArmazenado(109, 3, "TESTE10WMS", numero: 603);

            Assert.True(Partida(() => Banco.Contar("SELECT count(*) FROM xmlimportacaoautomaticawms WHERE grupo = 109 AND situacao = 2") == 1), "o XML não foi importado");

            // The imported note takes number 603 from the XML and is expected under codigousuario
            // 2.
            Assert.Equal(603L, Banco.Contar("SELECT numero FROM notafiscalwms WHERE grupo = 109 AND chaveacesso = 'TESTE10WMS' AND codigousuario = 2"));
        }

        [Fact]
        public void ColetaBloqueadaPeloServico_HaMaisDe10Minutos_ELiberada()
        {
            // Two blocked collections with no generation requested: one blocked 15 minutes ago,
            // the other 2 minutes ago.
            RegistroColeta(100, 1000009, 20, "gerarconhecimento = 0", "dtbloqueadoservico=now() - interval '15 minutes'");
            RegistroColeta(100, 1000010, 21, "gerarconhecimento = 0", "dtbloqueadoservico=now() - interval '2 minutes'");

            Assert.True(Partida(() => Banco.Contar("SELECT count(*) FROM coleta WHERE grupo = 100 AND dtbloqueadoservico IS NULL") == 1), "a coleta não foi liberada");

            // Only collection 21, blocked 2 minutes ago, keeps its dtbloqueadoservico.
            Assert.Equal(1L, Banco.Contar("SELECT count(*) FROM coleta WHERE grupo = 100 AND numero = 21 AND dtbloqueadoservico IS NOT NULL"));
        }
    }
}

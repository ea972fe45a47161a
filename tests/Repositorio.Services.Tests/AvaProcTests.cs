/*
 * Integration tests of the AvaProc service (service code 20) and of TemplateHTML. Each test owns
 * one grupo between 140 and 149, builds documents by concatenating the SQL helpers into one batch
 * for Banco.Valor, runs the service or calls TemplateHTML, and checks logemailenviado,
 * arquivo.exportacaoarquivo, arquivobinario and the status columns of the documents. xUnit makes a
 * new instance for each test, so the constructor and Dispose clear every grupo 140 to 149 row
 * around each test. The helpers only return SQL text, so their order in a batch matters where one
 * row refers to another.
 */
using System;
using System.Text;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.AvaProc;
using Xunit;

namespace Repositorio.Services.Tests
{
    /// <summary>AvaProc (grupos 140 a 149): fila de e-mail dos documentos, redespachos, cópias do PDF; TemplateHTML.</summary>
    public class AvaProcTests : IDisposable
    {
        public AvaProcTests()
        {
            // Clears leftovers from an aborted run before the counts are taken. logDebug and
            // logError are switched on, and the tests later look for messages in
            // manutencao.logservico.
            Apagar();
            // The path is written in lower case. The host in Repositorio.Stubs matches each path
            // segment to files and folders without regard to case.
            Parametro("AvaWebRPT_Url", 1, "http://127.0.0.1:8090/dratevio/ediws/WebRPT.asmx");
            Parametro("EDIWS_RaizUrl", 1, "http://127.0.0.1:8090/");
            Parametro("logDebug", 3, "true");
            Parametro("logError", 3, "true");
        }

        public void Dispose()
        {
            // Resets only the boolean parameters a test may turn on, and sets them to false rather
            // than deleting them. The URL parameters from the constructor stay.
            Apagar();
            foreach (var nome in new[] { "ArmazenarPDFCTe", "ArmazenarPDFNFS", "ArmazenarPDFNFe", "ArmazenarPDFCRT", "exportaViaAvaExportacao", "logDebug", "logError" })
                Parametro(nome, 3, "false");
        }

        private static void Apagar()
        {
            // Attachment rows are found through their parent's sequencia or id, so they are
            // deleted before the loop below removes those parents. The cadastro pattern
            // 14_000000000__ matches every CNPJ that Cnpj builds for grupos 140 to 149 and numbers
            // up to 99, for example 14000000000001.
            var sql = new StringBuilder(
                "DELETE FROM logemailenviado_anexo WHERE sequencia IN (SELECT sequencia FROM logemailenviado WHERE grupo BETWEEN 140 AND 149); " +
                "DELETE FROM arquivo.exportacaoarquivo_arquivobinario WHERE idexportacaoarquivo IN (SELECT id FROM arquivo.exportacaoarquivo WHERE grupo BETWEEN 140 AND 149); " +
                "DELETE FROM documentoeletronicoeventoregistrado WHERE grupodocumento BETWEEN 140 AND 149; " +
                "DELETE FROM gerardocumentoautomatico WHERE sequencia BETWEEN 1400000 AND 1499999; " +
                "DELETE FROM cadastro WHERE cnpjcpfcodigo LIKE '14_000000000__'; " +
                "DELETE FROM conteudoemail_configuracao WHERE assunto LIKE '%(teste AvaProc)'; " +
                "DELETE FROM manutencao.logservico WHERE codigoservico = 20 AND grupo BETWEEN 140 AND 149; ");
            // Every table listed has a grupo column. logemailenviado and exportacaoarquivo are
            // safe to delete here because their attachments were removed above.
            foreach (var tabela in new[] { "logemailenviado", "arquivo.exportacaoarquivo", "conhecimento", "notafiscalsaida", "notafiscalservico", "manifestoeletronico",
                "manifestoeletronico_composicao", "documentoeletronicolote_documento", "cartacorrecao", "crt", "xmldocumentoeletronico", "arquivobinario", "filial",
                "empresa_configuracao", "unidade_parametro", "redespachocontratado", "redespachocontratado_parametro" })
                sql.Append($"DELETE FROM {tabela} WHERE grupo BETWEEN 140 AND 149; ");
            Banco.Valor(sql.ToString());
        }

        /// <summary>
        /// Same upsert as in the auditoria tests but for service 20. The formato is ignored when
        /// the row already exists, and the value must not contain a single quote.
        /// </summary>
        private static void Parametro(string nome, int formato, string valor)
        {
            Banco.Valor("INSERT INTO manutencao.gerenciamentoservico_parametro (codigoservico, nomeparametro, formatoparametro, valorparametro) " +
                        $"VALUES (20, '{nome}', {formato}, '{valor}') ON CONFLICT (codigoservico, nomeparametro) DO UPDATE SET valorparametro = EXCLUDED.valorparametro");
        }

        /// <summary>
        /// The grupo followed by n padded to 11 digits: Cnpj(140, 2) is 14000000000002. Number 99
        /// is the filial.
        /// </summary>
        private static string Cnpj(int g, int n) => $"{g}{n:D11}";
        /// <summary>
        /// Left-pads the number with the digit 3 to 44 characters, so Chave(1401) is forty 3s
        /// followed by 1401. The number stays visible at the end of the key and in the test XML.
        /// </summary>
        private static string Chave(int numero) => numero.ToString().PadLeft(44, '3');

        /// <summary>Filial, e-mail de retorno e cadastros: 1 tomador, 2 remetente (cópias ao cliente conforme os parâmetros), 3 destinatário, 9 sem e-mail.</summary>
        private static string Cadastros(int g, int copiaXml = 2, int copiaPdf = 2)
        {
            // Only the remetente (number 2) takes copiaXml and copiaPdf; the other cadastros are
            // fixed at 2. Test 141 passes 1 for the XML and gets an XML-only copy to the
            // remetente. Number 9 has a NULL e-mail for the missing-address cases.
            return $"INSERT INTO filial (grupo, empresa, codigo, cnpj, razaosocial) VALUES ({g}, 1, 1, '{Cnpj(g, 99)}', 'TRANSPORTES TESTE {g}'); " +
                   $"INSERT INTO empresa_configuracao (grupo, empresa, emailretornodocumentoeletronico) VALUES ({g}, 1, 'retorno{g}@teste.local'); " +
                   "INSERT INTO cadastro (cnpjcpfcodigo, razaosocial, email, enviarxmlcliente, enviarpdfcliente) VALUES " +
                   $"('{Cnpj(g, 1)}', 'TOMADOR {g}', 'tomador{g}@teste.local', 2, 2), ('{Cnpj(g, 2)}', 'REMETENTE {g}', 'remetente{g}@teste.local', {copiaXml}, {copiaPdf}), " +
                   $"('{Cnpj(g, 3)}', 'DESTINATARIO {g}', 'destinatario{g}@teste.local', 2, 2), ('{Cnpj(g, 9)}', 'SEM EMAIL {g}', NULL, 2, 2); ";
        }

        /// <summary>Parâmetros da unidade para CT-e, NFS-e, NF-e, MDF-e e CRT, em produção; envio do PDF: 3 (produção e homologação) ou 0 (não).</summary>
        private static string Unidade(int g, int unidade, int enviarPdf)
        {
            // unnest writes one row per tipodocumento 6, 10, 12, 13 and 142, which the tests use
            // for CT-e, NFS-e, NF-e, CRT and MDF-e. Only the two PDF flags vary, taken from
            // enviarPdf.
            return "INSERT INTO unidade_parametro (grupo, empresa, filial, unidade, tipodocumento, emitirdocumentoeletronico, emitirdocumentoeletronicocce, " +
                   "enviarxmlaposautorizacao, enviarxmlaposautorizacaocce, enviarpdfaposautorizacao, enviarpdfaposautorizacaocce) " +
                   $"SELECT {g}, 1, 1, {unidade}, t, 2, 2, 3, 3, {enviarPdf}, {enviarPdf} FROM unnest(ARRAY[6, 10, 12, 13, 142]) t; ";
        }

        private static string Xml(int g, int tipo, int numero, int evento = 0)
        {
            // sequencia is max+1 over the whole table inside the INSERT itself, so several Xml
            // calls in one batch each see the earlier statements and get distinct numbers. The
            // content embeds the event and the key, for example an xml element with evento 110110
            // around the key of 1401.
            return "INSERT INTO xmldocumentoeletronico (grupo, empresa, filial, sequencia, dtinc, tipodocumento, chaveacesso, conteudoxml, tipoevento) " +
                   $"SELECT {g}, 1, 1, coalesce(max(sequencia), 0) + 1, now(), {tipo}, '{Chave(numero)}', '<xml evento=\"{evento}\">{Chave(numero)}</xml>', {evento} FROM xmldocumentoeletronico; ";
        }

        /// <summary>Documento autorizado em lote (CT-e 6 ou NF-e 12), com o seu XML.</summary>
        private static string Lote(int g, int unidade, int tipo, int numero)
        {
            // numerolote is the document number, which is how the assertions find the lot row. The
            // lot sequence is 1, situacao is 3 and the protocol is fixed.
            return "INSERT INTO documentoeletronicolote_documento (grupo, empresa, uf, tipodocumento, numerolote, sequencia, filialdocumento, unidadedocumento, " +
                   "diferenciadornumerodocumento, seriedocumento, numerosequenciadocumento, chaveacesso, situacao, numeroprotocolo) " +
                   $"VALUES ({g}, 1, 'SP', {tipo}, {numero}, 1, 1, {unidade}, 1, 1, {numero}, '{Chave(numero)}', 3, 135000000000000); " + Xml(g, tipo, numero);
        }

        private static string Cte(int g, int numero, string tomador, string remetente = null, bool autorizado = true)
        {
            // The tomador goes into cnpjcpfcodigopagadorfrete. The remetente defaults to Cnpj(g,
            // 2) and the destinatário is Cnpj(g, 3). With autorizado false, no lot row or XML is
            // written, as for CT-e 1405, which only appears inside the MDF-e.
            return "INSERT INTO conhecimento (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, dtemissao, chaveacessocte, cnpjcpfcodigoremetente, " +
                   $"cnpjcpfcodigodestinatario, cnpjcpfcodigopagadorfrete, codigousuario) VALUES ({g}, 1, 1, 1, 1, 1, {numero}, now(), '{Chave(numero)}', " +
                   $"'{remetente ?? Cnpj(g, 2)}', '{Cnpj(g, 3)}', '{tomador}', 7); " + (autorizado ? Lote(g, 1, 6, numero) : "");
        }

        private static string Nfe(int g, int unidade, int numero)
        {
            // Issued by the filial's CNPJ to Cnpj(g, 1). unidade picks the unidade_parametro rows,
            // so unit 2 of test 140, set with enviarPdf 0, gets an e-mail with only the XML.
            return "INSERT INTO notafiscalsaida (grupo, empresa, filial, unidade, cnpjcpfcodigoemissor, diferenciadornumero, serie, numero, dtemissao, chaveacessonfe, " +
                   $"cnpjcpfcodigodestinatario) VALUES ({g}, 1, 1, {unidade}, '{Cnpj(g, 99)}', 1, 1, {numero}, now(), '{Chave(numero)}', '{Cnpj(g, 1)}'); " + Lote(g, unidade, 12, numero);
        }

        private static string Nfse(int g, int numero, int emissaoEletronica = 1)
        {
            // In test 143, the NFS-e with emissaoEletronica 2 (1432) gets a PDF copy in
            // arquivobinario with tipoarquivo 2. The one with the default 1 (1433) is only marked.
            return "INSERT INTO notafiscalservico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, situacaonfse, chaveacesso, emissaoeletronica, " +
                   $"cnpjcpfcodigotomador) VALUES ({g}, 1, 1, 1, 1, 1, {numero}, 3, '{Chave(numero)}', {emissaoEletronica}, '{Cnpj(g, 1)}'); " + Xml(g, 10, numero);
        }

        private static string Evento(int g, long sequencia, int numeroDocumento, int tipoEvento)
        {
            // Registers an event on CT-e numeroDocumento of the same grupo, plus an XML whose
            // tipoevento is the event code. 110110 goes with the cartacorrecao row, and 110111
            // yields the -canc XML in test 141.
            return "INSERT INTO documentoeletronicoeventoregistrado (sequencia, grupodocumento, empresadocumento, filialdocumento, unidadedocumento, " +
                   "diferenciadornumerodocumento, seriedocumento, numerosequenciadocumento, tipodocumento, tipoevento, situacaoevento) " +
                   $"VALUES ({sequencia}, {g}, 1, 1, 1, 1, 1, {numeroDocumento}, 6, {tipoEvento}, 3); " + Xml(g, 6, numeroDocumento, tipoEvento);
        }

        private static string Anexos(int g, int tipo, int numero, string tabela = "logemailenviado")
        {
            // Returns the attachment names sorted and joined by spaces, for example "CT-e_1401.pdf
            // CT-e_1401.xml". Any tabela other than logemailenviado is not a table name but an
            // extra SQL condition appended to the exportacaoarquivo query, as test 141 passes
            // e.emailfinalidadeenvio = 2.
            return Convert.ToString(Banco.Valor(tabela == "logemailenviado"
                ? "SELECT string_agg(a.nomearquivo, ' ' ORDER BY a.nomearquivo) FROM logemailenviado e JOIN logemailenviado_anexo a USING (sequencia) " +
                  $"WHERE e.grupo = {g} AND e.tipodocumento = {tipo} AND e.numerosequencia = {numero}"
                : "SELECT string_agg(a.nomearquivo, ' ' ORDER BY a.nomearquivo) FROM arquivo.exportacaoarquivo e JOIN arquivo.exportacaoarquivo_arquivobinario a " +
                  $"ON a.idexportacaoarquivo = e.id WHERE e.grupo = {g} AND e.tipodocumento = {tipo} AND e.numerosequencia = {numero} AND {tabela}"));
        }

        [Fact]
        public void AvaProc_PelaPartida_GeraOsEmailsDosDocumentosComXmlEPdf_EMarcaCadaDocumento()
        {
            const int g = 140;
            // CT-e 1401 to tomador 1, NF-e 1402 on unit 1, NFS-e 1403, CT-e 1405 not authorized,
            // CT-e 1407 whose tomador 9 has no e-mail, and NF-e 1408 on unit 2, which does not
            // send the PDF.
            Banco.Valor(Cadastros(g) + Unidade(g, 1, 3) + Unidade(g, 2, 0) +
                Cte(g, 1401, Cnpj(g, 1)) + Nfe(g, 1, 1402) + Nfse(g, 1403) + Cte(g, 1405, Cnpj(g, 1), autorizado: false) + Cte(g, 1407, Cnpj(g, 9)) + Nfe(g, 2, 1408) +
                // MDF-e 1404 com os CT-e 1401 e 1405 (o mesmo tomador) e a CC-e 1406 do CT-e 1401
                "INSERT INTO manifestoeletronico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, situacaomdfe, chaveacessomdfe, ufemissor, usuario) " +
                $"VALUES ({g}, 1, 1, 1, 1, 1, 1404, 3, '{Chave(1404)}', 'SP', 7); " + Xml(g, 142, 1404) +
                "INSERT INTO manifestoeletronico_composicao (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, tipodocumento, filialdocumento, " +
                $"unidadedocumento, diferenciadornumerodocumento, seriedocumento, numerodocumento) VALUES ({g}, 1, 1, 1, 1, 1, 1404, 6, 1, 1, 1, 1, 1401), ({g}, 1, 1, 1, 1, 1, 1404, 6, 1, 1, 1, 1, 1405); " +
                Evento(g, 1400001, 1401, 110110) +
                "INSERT INTO cartacorrecao (grupo, empresa, filial, unidade, diferenciadornumero, numero, ideventocce, sequenciaevento, tipodocumentoorigem, " +
                $"diferenciadornumerodocumentoorigem, seriedocumentoorigem, numerosequenciadocumentoorigem) VALUES ({g}, 1, 1, 1, 1, 1406, 'ID110110{Chave(1401)}01', 1400001, 6, 1, 1, 1401); " +
                // o modelo do banco vale para a NFS-e no lugar de mail/nfs-e.html
                "INSERT INTO conteudoemail_configuracao VALUES (10, 1, 'NFS-e {numero} do tomador {cnpjcpfcodigotomador} (teste AvaProc)', '<p>Nota de serviço {numero}</p>')");

            // The run is judged by the CC-e event reaching situacaoenvioemail 2. The assertions
            // below then read the state of every other document.
            bool processou = Banco.ExecutarPartida("AvaProc", () => Banco.Contar("SELECT count(*) FROM documentoeletronicoeventoregistrado WHERE sequencia = 1400001 AND situacaoenvioemail = 2") == 1);

            Assert.True(processou, "a CC-e não foi processada");
            Assert.Equal("CT-e_1401.pdf CT-e_1401.xml", Anexos(g, 6, 1401));
            // Exactly one CT-e e-mail exists in the grupo, titled "CT-e <number> - <razão social
            // of the filial>" with situacao 1. The single-value query would not hold if CT-e 1407,
            // which has no address, had produced one too.
            Assert.Equal($"tomador{g}@teste.local|retorno{g}@teste.local|CT-e 1401 - TRANSPORTES TESTE {g}|1",
                Banco.Valor($"SELECT concat_ws('|', emailsdestinatarios, emailretorno, titulo, situacao) FROM logemailenviado WHERE grupo = {g} AND tipodocumento = 6"));
            Assert.Contains($"chave de acesso {Chave(1401)}", Convert.ToString(Banco.Valor($"SELECT texto FROM logemailenviado WHERE grupo = {g} AND tipodocumento = 6")));
            var pdf = (byte[])Banco.Valor($"SELECT conteudoarquivo FROM logemailenviado_anexo a JOIN logemailenviado e USING (sequencia) WHERE e.grupo = {g} AND a.nomearquivo = 'CT-e_1401.pdf'");
            // The bytes are decoded as ISO-8859-1, where every byte maps to a character, so
            // searching the PDF text cannot fail on invalid sequences.
            Assert.Contains("NumeroInicial=1401", Encoding.GetEncoding("iso-8859-1").GetString(pdf));
            // Both the XML and the PDF e-mail marks of lot 1401 must be 2.
            Assert.Equal(0L, Banco.Contar($"SELECT count(*) FROM documentoeletronicolote_documento WHERE grupo = {g} AND numerolote = 1401 AND (situacaoenvioemail, situacaoenvioemailpdf) <> (2, 2)"));
            Assert.Equal("NF-e_1402.pdf NF-e_1402.xml", Anexos(g, 12, 1402));
            // NFS-e: título e texto do modelo do banco
            Assert.Equal("NFS-e_1403.pdf NFS-e_1403.xml", Anexos(g, 10, 1403));
            // The join matches notafiscalservico by grupo and number, casting numerosequencia to
            // int. The title and text are the model's with {numero} and {cnpjcpfcodigotomador}
            // replaced, and the NFS-e is marked 2.
            Assert.Equal($"NFS-e 1403 do tomador {Cnpj(g, 1)} (teste AvaProc)|<p>Nota de serviço 1403</p>|2",
                Banco.Valor($"SELECT concat_ws('|', e.titulo, e.texto, n.situacaoenvioemail) FROM logemailenviado e JOIN notafiscalservico n ON (n.grupo, n.numero) = (e.grupo, e.numerosequencia::int) WHERE e.grupo = {g} AND e.tipodocumento = 10"));
            // MDF-e: um e-mail para o tomador; o segundo documento do mesmo dia e destinatário só é marcado
            Assert.Equal("MDF-e_1404.pdf MDF-e_1404.xml", Anexos(g, 142, 1404));
            // 2 covers both composition rows inserted for MDF-e 1404, CT-e 1401 and CT-e 1405.
            Assert.Equal(2L, Banco.Contar($"SELECT count(*) FROM manifestoeletronico_composicao WHERE grupo = {g} AND situacaoenvioemailxml = 2"));
            // The CC-e e-mail is logged under tipodocumento 59 with the cartacorrecao number 1406.
            // Its title names the corrected CT-e 1401.
            Assert.Equal("CC-e_1406.pdf CC-e_1406.xml", Anexos(g, 59, 1406));
            Assert.Equal($"Carta de correção do CT-e 1401 - TRANSPORTES TESTE {g}", Banco.Valor($"SELECT titulo FROM logemailenviado WHERE grupo = {g} AND tipodocumento = 59"));
            // sem e-mail do destinatário: registrado no log e deixado pendente
            Assert.Equal(1L, Banco.Contar($"SELECT count(*) FROM documentoeletronicolote_documento WHERE grupo = {g} AND numerolote = 1407 AND situacaoenvioemail = 1"));
            // Besides staying at 1, lot 1407 leaves a log line about the missing destinatário
            // e-mail.
            Assert.Equal(1L, Banco.Contar($"SELECT count(*) FROM manutencao.logservico WHERE grupo = {g} AND numerosequencia = 1407 AND mensagem LIKE '%e-mail do destinatário%'"));
            // unidade que não envia o PDF: só o XML
            Assert.Equal("NF-e_1408.xml", Anexos(g, 12, 1408));
            // Six e-mails: CT-e 1401, NF-e 1402, NFS-e 1403, MDF-e 1404, CC-e 1406 and NF-e 1408.
            // Neither 1405 nor 1407 gets one.
            Assert.Equal(6L, Banco.Contar($"SELECT count(*) FROM logemailenviado WHERE grupo = {g}"));
        }

        [Fact]
        public void AvaProc_ExportaViaAvaExportacao_EmissaoCancelamentoECopiaAoCliente_VaoParaAFilaDeExportacao()
        {
            const int g = 141;
            // With this parameter on, nothing is written to logemailenviado (checked below), and
            // every message goes to arquivo.exportacaoarquivo instead.
            Parametro("exportaViaAvaExportacao", 3, "true");
            // CT-e 1411 is new. CT-e 1412 is already marked as e-mailed, so only its cancellation
            // event is pending, and its remetente is Cnpj(g, 3), which wants no copy.
            Banco.Valor(Cadastros(g, copiaXml: 1) + Unidade(g, 1, 3) + Cte(g, 1411, Cnpj(g, 1)) + Cte(g, 1412, Cnpj(g, 1), remetente: Cnpj(g, 3)) +
                $"UPDATE documentoeletronicolote_documento SET situacaoenvioemail = 2 WHERE grupo = {g} AND numerolote = 1412; " + Evento(g, 1410001, 1412, 110111));

            bool processou = Banco.ExecutarPartida("AvaProc", () => Banco.Contar($"SELECT count(*) FROM documentoeletronicolote_documento WHERE grupo = {g} AND numerolote = 1411 AND situacaoenviocopiaxml = 2") == 1);

            Assert.True(processou, "a cópia ao cliente não foi gerada");
            Assert.Equal(0L, Banco.Contar($"SELECT count(*) FROM logemailenviado WHERE grupo = {g}"));
            // finalidade 1 is the issue message to the tomador with tipoenvio 1 and bloqueado 2.
            // finalidade 2 below is the cancellation, carrying only the -canc XML, and 6 is the
            // copy to the client.
            Assert.Equal("CT-e_1411.pdf CT-e_1411.xml", Anexos(g, 6, 1411, $"e.emailfinalidadeenvio = 1 AND e.emaildestinatario = 'tomador{g}@teste.local' AND e.tipoenvio = 1 AND e.bloqueado = 2"));
            Assert.Equal("CT-e_1412-canc.xml", Anexos(g, 6, 1412, "e.emailfinalidadeenvio = 2"));
            // The cancellation event is marked as sent in the same run.
            Assert.Equal(2L, Convert.ToInt64(Banco.Valor("SELECT situacaoenvioemail FROM documentoeletronicoeventoregistrado WHERE sequencia = 1410001")));
            // cópia só do XML ao remetente que a quer
            Assert.Equal("CT-e_1411.xml", Anexos(g, 6, 1411, $"e.emailfinalidadeenvio = 6 AND e.emaildestinatario = 'remetente{g}@teste.local'"));
            // The PDF copy stays at 1 because the remetente was registered with copiaPdf 2.
            Assert.Equal(1L, Banco.Contar($"SELECT count(*) FROM documentoeletronicolote_documento WHERE grupo = {g} AND numerolote = 1411 AND situacaoenviocopiapdf = 1"));
        }

        [Fact]
        public void AvaProc_PelaPartida_GeraOsEmailsDosRedespachosContratados()
        {
            const int g = 142;
            // {{numero}} in the interpolated string yields the literal {numero} macro. 14201 and
            // 14203 go to tomador 1 and 14202 to the cadastro without e-mail. 14203 points to
            // gerardocumentoautomatico 1420001, which is inserted later in the same batch.
            Banco.Valor(Cadastros(g) +
                "INSERT INTO redespachocontratado_parametro VALUES " +
                $"({g}, 1, 1, 1, 1, 'Redespacho {{numero}}', '<p>Redespacho {{numero}} contratado de {{cnpjcpfcodigoredespachante}}</p>'); " +
                "INSERT INTO redespachocontratado (grupo, empresa, filial, unidade, diferenciadornumero, numero, cnpjcpfcodigoredespachante, sequenciagerardocumentoautomatico, dtemissao) VALUES " +
                $"({g}, 1, 1, 1, 1, 14201, '{Cnpj(g, 1)}', NULL, now()), ({g}, 1, 1, 1, 1, 14202, '{Cnpj(g, 9)}', NULL, now()), ({g}, 1, 1, 1, 1, 14203, '{Cnpj(g, 1)}', 1420001, now()); " +
                "INSERT INTO gerardocumentoautomatico (sequencia, usuariocodigoemissor, tipodocumento, dratevioi, gerarconhecimento) VALUES (1420001, 7, 6, 2, 9)");

            bool processou = Banco.ExecutarPartida("AvaProc", () =>
                Banco.Contar($"SELECT count(*) FROM manutencao.logservico WHERE grupo = {g} AND mensagem LIKE '%Redespachante {Cnpj(g, 9)} sem e-mail%'") == 1);

            Assert.True(processou, "o redespachante sem e-mail não foi registrado no log");
            // Only 14201 and 14203 get e-mails, ordered by number, with the macros replaced by the
            // number and the redespachante CNPJ. The one linked to gerardocumentoautomatico is
            // sent like the other.
            Assert.Equal($"14201|tomador{g}@teste.local|retorno{g}@teste.local|Redespacho 14201|<p>Redespacho 14201 contratado de {Cnpj(g, 1)}</p>; 14203|tomador{g}@teste.local|retorno{g}@teste.local|Redespacho 14203|<p>Redespacho 14203 contratado de {Cnpj(g, 1)}</p>",
                Banco.Valor($"SELECT string_agg(concat_ws('|', numerosequencia, emailsdestinatarios, emailretorno, titulo, texto), '; ' ORDER BY numerosequencia) FROM logemailenviado WHERE grupo = {g}"));
            // The redespacho without an address stays at 1, and the two sent are marked 2.
            Assert.Equal("14201:2 14202:1 14203:2", Banco.Valor($"SELECT string_agg(numero || ':' || situacaoenvioemail, ' ' ORDER BY numero) FROM redespachocontratado WHERE grupo = {g}"));
        }

        [Fact]
        public void AvaProc_PelaPartida_GuardaACopiaDoPdfDeCadaDocumento()
        {
            const int g = 143;
            // Only CT-e, NFS-e and CRT copies are switched on. NF-e stays off, and Dispose resets
            // all four.
            foreach (var nome in new[] { "ArmazenarPDFCTe", "ArmazenarPDFNFS", "ArmazenarPDFCRT" })
                Parametro(nome, 3, "true");
            // CT-e 1431 to tomador 9, NFS-e 1432 (emissaoEletronica 2) and 1433, both already
            // e-mailed, and CRT 1434, which has no lot or XML.
            Banco.Valor(Cadastros(g) + Unidade(g, 1, 3) + Cte(g, 1431, Cnpj(g, 9)) + Nfse(g, 1432, emissaoEletronica: 2) + Nfse(g, 1433) +
                $"UPDATE notafiscalservico SET situacaoenvioemail = 2 WHERE grupo = {g}; " +
                $"INSERT INTO crt (grupo, empresa, filial, unidade, diferenciadornumero, numero, dtemissao) VALUES ({g}, 1, 1, 1, 1, 1434, now()); " +
                // a cópia antiga do CT-e é trocada
                "INSERT INTO arquivobinario (id, nomearquivo, conteudoarquivo, tipodocumento, grupo, empresa, filial, unidade, diferenciadornumero, serie, numerosequencia, tipoarquivo) " +
                $"VALUES (-{g}, 'antigo.pdf', 'antigo', 6, {g}, 1, 1, 1, 1, 1, 1431, 1)");

            bool processou = Banco.ExecutarPartida("AvaProc", () => Banco.Contar($"SELECT count(*) FROM crt WHERE grupo = {g} AND situacaocopiapdf = 2") == 1);

            Assert.True(processou, "a cópia do CRT não foi gravada");
            // Copies are ordered by tipodocumento: CT-e 6, NFS-e 10 with tipoarquivo 2, and CRT
            // 13. Only rows whose content starts with %PDF are counted, so the old row could not
            // match even if it remained.
            Assert.Equal("6:1431:1:CT-e_1431.pdf 10:1432:2:NFS-e_1432.pdf 13:1434:1:CRT_1434.pdf",
                Banco.Valor($"SELECT string_agg(concat_ws(':', tipodocumento, numerosequencia, tipoarquivo, nomearquivo), ' ' ORDER BY tipodocumento) FROM arquivobinario " +
                            $"WHERE grupo = {g} AND extensao = 'pdf' AND convert_from(substr(conteudoarquivo, 1, 4), 'LATIN1') = '%PDF'"));
            // The old copy of CT-e 1431, with id -143, must be gone, not kept beside the new one.
            Assert.Equal(0L, Banco.Contar($"SELECT count(*) FROM arquivobinario WHERE id = -{g}"));
            // CT-e 1431 is the only lot row in grupo 143.
            Assert.Equal(1L, Banco.Contar($"SELECT count(*) FROM documentoeletronicolote_documento WHERE grupo = {g} AND situacaocopiapdf = 2"));
            Assert.Equal(2L, Banco.Contar($"SELECT count(*) FROM notafiscalservico WHERE grupo = {g} AND situacaocopiapdf = 2"));   // a eletrônica só é marcada
        }

        [Fact]
        public void TemplateHTML_SubstituirMacros_TextoRtfDoEdiAutomaticoViraOTextoEmailDoModelo()
        {
            // Only fills DISPLAY when it is unset or empty, keeping one already given by the
            // environment.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                Environment.SetEnvironmentVariable("DISPLAY", ":99");   // o Xvfb de .ci/setup

            // The RTF has a font table, a bold group and two \par breaks. The assertion expects
            // the font table dropped, the bold text kept as plain text, and the first \par turned
            // into <br /> inside a paragraph.
            var html = new TemplateHTML(0, 0).SubstituirMacros(new ediautomatico { textoemail = @"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0 Arquivo {\b gerado}\par Segunda linha\par}" }, null);

            Assert.Contains("<p>Arquivo gerado<br />Segunda linha", html);
        }
    }
}

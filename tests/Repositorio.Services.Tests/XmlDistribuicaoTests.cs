/*
 * Integration tests for the XML distribution service, run as Ava_XMLDISTRIBUICAOService. Each test
 * writes parameters of service code 8 and seeds documents, stored XML, and queue or request rows
 * through SQL builders. It then starts the service with Banco.ExecutarPartida and checks folders,
 * FTP zips and table states. xUnit builds a new instance per test, so the constructor clears
 * leftovers and sets every flag false before each test, and Dispose does the same after. Each test
 * therefore turns on only the features it exercises, and each uses its own group between 160 and
 * 169.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Repositorio.Services.Tests
{
    /// <summary>Ava_XMLDISTRIBUICAOService (grupos 160 a 169, ids 1600 a 1699): distribuição de XML em pasta e FTP, cópia do PDF, download do SAC, sincronização do armazenamento.</summary>
    public class XmlDistribuicaoTests : IDisposable
    {
        /// <summary>
        /// Pasta receives the distributed XML, PastaPdf the PDF copies, and PastaFtp is read as the
        /// FTP destination. The upload test therefore relies on the FTP server storing its xml160
        /// folder there.
        /// </summary>
        private const string Pasta = "/tmp/xmldistribuicao160", PastaPdf = "/tmp/copiapdf160", PastaFtp = "/var/tmp/repositorio-ftp/xml160";

        public XmlDistribuicaoTests()
        {
            Apagar();
            // Both web endpoints point at a local server on port 8090, which the tests need
            // running; per the first test's comment, the NFS-e XML comes from EDIWS.
            Parametro("EDIWS_RaizUrl", 1, "http://127.0.0.1:8090/");
            Parametro("AvaWebRPT_Url", 1, "http://127.0.0.1:8090/dratevio/ediws/WebRPT.asmx");
            Parametro("XMLDistribuicao_Caminho", 1, Pasta);
            Parametro("TempoCompactacaoArquivo", 2, "1");
            // Every flag starts false, so a feature stays off unless the test itself switches it
            // on, whatever an earlier run left behind.
            foreach (var nome in Flags)
                Parametro(nome, 3, "false");
        }

        public void Dispose()
        {
            Apagar();
            foreach (var nome in Flags)
                Parametro(nome, 3, "false");
        }

        private static readonly string[] Flags = { "XMLDistribuicao_Salvar", "FTP_Enviar", "PDF_Salvar", "processarSACFilaDownload", "processarSincronizacaoArmazenamento",
            "ExcluirItemFilaAposProcessado" };

        /// <summary>
        /// Deletes by group and id range rather than per test, so leftovers of any test here go.
        /// urlwsimpressao is cleared on every aboutjetclass row, and only the row with
        /// versaosistema '16' is removed.
        /// </summary>
        private static void Apagar()
        {
            Banco.Valor("DELETE FROM manutencao.filaxmldistribuicao WHERE grupo BETWEEN 160 AND 169; " +
                        "DELETE FROM manutencao.sac_solicitacaodownload WHERE id BETWEEN 1600 AND 1699; " +
                        "DELETE FROM armazenamentosincronizacao WHERE id BETWEEN 1600 AND 1699; " +
                        "UPDATE public.aboutjetclass SET urlwsimpressao = NULL; DELETE FROM public.aboutjetclass WHERE versaosistema = '16'; " +
                        string.Concat(new[] { "conhecimento", "notafiscalservico", "notafiscalsaida", "manifestoeletronico", "filial", "unidade_parametro", "xmldocumentoeletronico", "fatura" }
                            .Select(t => $"DELETE FROM {t} WHERE grupo BETWEEN 160 AND 169; ")));
            // Leftover zips would spoil the count of two in the FTP test, and a leftover file
            // would look like a pre-existing one in the overwrite test.
            foreach (var pasta in new[] { Pasta, PastaPdf, PastaFtp })
                if (Directory.Exists(pasta)) Directory.Delete(pasta, true);
        }

        private static void Parametro(string nome, int formato, string valor)
        {
            // ON CONFLICT replaces the value of an existing parameter, so the constructor, a test
            // and Dispose can all set the same name.
            Banco.Valor("INSERT INTO manutencao.gerenciamentoservico_parametro (codigoservico, nomeparametro, formatoparametro, valorparametro) " +
                        $"VALUES (8, '{nome}', {formato}, '{valor}') ON CONFLICT (codigoservico, nomeparametro) DO UPDATE SET valorparametro = EXCLUDED.valorparametro");
        }

        /// <summary>
        /// The group followed by n padded to 11 digits: Cnpj(160, 2) is "160" + "00000000002" =
        /// "16000000000002", so each group has its own party numbers.
        /// </summary>
        private static string Cnpj(int g, int n) => $"{g}{n:D11}";
        /// <summary>
        /// Left-pads with '5' to 44 characters: Chave(1601) is forty 5s followed by 1601.
        /// </summary>
        private static string Chave(int numero) => numero.ToString().PadLeft(44, '5');

        /// <summary>Filial 1 (CNPJ ..99) do grupo e o XML guardado do documento (evento 0) ou do seu cancelamento (110111).</summary>
        private static string Filial(int g) => $"INSERT INTO filial (grupo, empresa, codigo, cnpj) VALUES ({g}, 1, 1, '{Cnpj(g, 99)}'); ";

        private static string Xml(int g, int tipo, int numero, int evento = 0)
        {
            // The sequence is one past the highest in the whole table, not per group. The content
            // embeds the event and the key, so a file's text tells the document XML from the
            // cancellation XML.
            return "INSERT INTO xmldocumentoeletronico (grupo, empresa, filial, sequencia, dtinc, tipodocumento, chaveacesso, conteudoxml, tipoevento) " +
                   $"SELECT {g}, 1, 1, coalesce(max(sequencia), 0) + 1, now(), {tipo}, '{Chave(numero)}', '<xml evento=\"{evento}\">{Chave(numero)}</xml>', {evento} " +
                   "FROM xmldocumentoeletronico; ";
        }

        /// <summary>CT-e (remetente ..02, destinatário ..03, tomador ..01) e o seu XML.</summary>
        private static string Cte(int g, int numero, bool cancelado = false, bool comXml = true)
        {
            // A cancelled CT-e gets dtcancelamento now() and a second XML with event 110111. With
            // comXml false the document has no stored XML, which the service reports as an error.
            return "INSERT INTO conhecimento (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, chaveacessocte, cnpjcpfcodigoremetente, " +
                   $"cnpjcpfcodigodestinatario, cnpjcpfcodigopagadorfrete, codigousuario, dtcancelamento) VALUES ({g}, 1, 1, 1, 1, 1, {numero}, '{Chave(numero)}', " +
                   $"'{Cnpj(g, 2)}', '{Cnpj(g, 3)}', '{Cnpj(g, 1)}', 7, {(cancelado ? "now()" : "NULL")}); " + (comXml ? Xml(g, 6, numero) : "") +
                   (cancelado ? Xml(g, 6, numero, 110111) : "");
        }

        private static string Fila(int g, int tipoDocumento, int numero, int tipo = 1, int situacaoPdf = 4, string emissor = null)
        {
            // Event items (tipo 2) carry sequenciaevento 1 and others NULL; the emitter is quoted
            // only when given.
            return "INSERT INTO manutencao.filaxmldistribuicao (tipodocumento, tipo, grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, chaveacesso, " +
                   $"cnpjcpfcodigoemissor, sequenciaevento, situacaopdf) VALUES ({tipoDocumento}, {tipo}, {g}, 1, 1, 1, 1, 1, {numero}, '{Chave(numero)}', " +
                   $"{(emissor == null ? "NULL" : "'" + emissor + "'")}, {(tipo == 2 ? "1" : "NULL")}, {situacaoPdf}); ";
        }

        /// <summary>
        /// Joins one column of the group's queue rows in sequencia order with '|', for compact
        /// equality checks and failure messages.
        /// </summary>
        private static string Itens(int g, string condicao, string campo) =>
            Convert.ToString(Banco.Valor($"SELECT string_agg({campo}::text, '|' ORDER BY sequencia) FROM manutencao.filaxmldistribuicao WHERE grupo = {g} AND {condicao}"));

        [Fact]
        public void XmlDistribuicao_PelaPartida_GravaOsXmlNasPastasEnviaOsZipsAoFtpECopiaOPdf()
        {
            const int g = 160;
            // Apagar removed the FTP folder, so it is created again before the run, and the wait
            // condition also checks that it exists.
            Directory.CreateDirectory(PastaFtp);
            Parametro("XMLDistribuicao_Salvar", 3, "true");
            Parametro("FTP_Enviar", 3, "true");
            Parametro("FTP_Endereco", 1, "127.0.0.1:2121/xml160");
            Parametro("FTP_Usuario", 1, "edi");
            Parametro("FTP_Senha", 1, "edi");
            // Three files per zip: the five XML files here must make two zips, of 3 and 2 entries.
            Parametro("FTP_XMLPORARQUIVOCOMPACTADO", 2, "3");
            Parametro("PDF_Salvar", 3, "true");
            Parametro("PDF_Caminho", 1, PastaPdf);
            Parametro("DrateVioCaminhoSistema", 1, "/tmp");
            // With this flag on, processed items are deleted, so an empty queue for the group is
            // the sign that the run finished.
            Parametro("ExcluirItemFilaAposProcessado", 3, "true");
            Banco.Valor(Filial(g) + Cte(g, 1601, cancelado: true) +
                $"INSERT INTO unidade_parametro (grupo, empresa, filial, unidade, tipodocumento) VALUES ({g}, 1, 1, 1, 6); " +
                "INSERT INTO notafiscalservico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, valorservico, cnpjcpfcodigotomador) " +
                $"VALUES ({g}, 1, 1, 1, 1, 1, 1602, 150, '{Cnpj(g, 4)}'); " +
                "INSERT INTO notafiscalsaida (grupo, empresa, filial, unidade, cnpjcpfcodigoemissor, diferenciadornumero, serie, numero, chaveacessonfe, cnpjcpfcodigodestinatario) " +
                $"VALUES ({g}, 1, 1, 1, '{Cnpj(g, 99)}', 1, 1, 1603, '{Chave(1603)}', '{Cnpj(g, 5)}'); " + Xml(g, 12, 1603) +
                $"INSERT INTO manifestoeletronico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, chaveacessomdfe) VALUES ({g}, 1, 1, 1, 1, 1, 1604, '{Chave(1604)}'); " +
                Xml(g, 142, 1604) +
                // o CT-e com a cópia do PDF e o seu cancelamento, a NFS-e (XML do EDIWS), a NF-e e o MDF-e
                Fila(g, 6, 1601, situacaoPdf: 1) + Fila(g, 6, 1601, tipo: 2) + Fila(g, 10, 1602) + Fila(g, 12, 1603, emissor: Cnpj(g, 99)) + Fila(g, 142, 1604));

            bool processou = Banco.ExecutarPartida("Ava_XMLDISTRIBUICAOService", () => Banco.Contar($"SELECT count(*) FROM manutencao.filaxmldistribuicao WHERE grupo = {g}") == 0
                && Directory.Exists(PastaFtp) && Directory.GetFiles(PastaFtp, "*.zip").Length == 2);

            // On failure, the message lists each remaining item's states and return message.
            Assert.True(processou, "fila: " + Itens(g, "true", "situacao || '/' || situacaoenviodiretorio || '/' || situacaoenvioftp || '/' || situacaopdf || ' ' || coalesce(mensagemretorno, '')"));
            // CT-e files go under CTe and the sender's CNPJ (..02), and their contents must equal
            // the XML seeded by Xml().
            string cte = Path.Combine(Pasta, "CTe", Cnpj(g, 2));
            Assert.Equal($"<xml evento=\"0\">{Chave(1601)}</xml>", File.ReadAllText(Path.Combine(cte, Chave(1601) + "-cte.xml")).Trim());
            Assert.Equal($"<xml evento=\"110111\">{Chave(1601)}</xml>", File.ReadAllText(Path.Combine(cte, Chave(1601) + "-canc.xml")).Trim());
            // The NFS-e file is named from type 10 and its identifying fields and goes under the
            // taker's CNPJ (..04). Its content must carry the service value 150 written as 150.00.
            Assert.Contains("<ValorServicos>150.00</ValorServicos>", File.ReadAllText(Path.Combine(Pasta, "NFe", Cnpj(g, 4), $"10-{g}-1-1-1-1-1-1602")));
            // The NF-e goes under the recipient (..05) and the MDF-e under the branch's own CNPJ
            // (..99).
            Assert.True(File.Exists(Path.Combine(Pasta, "NFe", Cnpj(g, 5), Chave(1603) + "-nfe.xml")));
            Assert.True(File.Exists(Path.Combine(Pasta, "MDFe", Cnpj(g, 99), Chave(1604) + "-mdfe.xml")));
            // Only the CT-e queued with situacaoPdf 1 has its PDF copied, and the copy must start
            // with the PDF signature.
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(PastaPdf, "CTe", Cnpj(g, 2), "CT-e_1601.pdf")));
            // Zips sorted by path, each reduced to its sorted entry names, must give counts of 3
            // then 2 and, taken together, exactly the five distributed names.
            var zips = Directory.GetFiles(PastaFtp, "*.zip").OrderBy(z => z).Select(z => { using (var zip = ZipFile.OpenRead(z)) return zip.Entries.Select(e => e.Name).OrderBy(n => n).ToList(); }).ToList();
            Assert.Equal(new[] { 3, 2 }, zips.Select(z => z.Count));
            Assert.Equal(new[] { $"10-{g}-1-1-1-1-1-1602", Chave(1601) + "-canc.xml", Chave(1601) + "-cte.xml", Chave(1603) + "-nfe.xml", Chave(1604) + "-mdfe.xml" }.OrderBy(n => n),
                zips.SelectMany(z => z).OrderBy(n => n));
        }

        [Fact]
        public void XmlDistribuicao_ArquivoExistenteNaoEReescrito_TipoSemXmlEXmlAusenteFicamComErro()
        {
            const int g = 161;
            Parametro("XMLDistribuicao_Salvar", 3, "true");
            // A file already in place with the text "anterior" must survive the run unchanged.
            string cte = Path.Combine(Pasta, "CTe", Cnpj(g, 2));
            Directory.CreateDirectory(cte);
            File.WriteAllText(Path.Combine(cte, Chave(1611) + "-cte.xml"), "anterior");
            // 1611 has XML and an existing file, 1612 has no XML, and 1613 uses document type 99.
            // FTP stays off, as the constructor left it.
            Banco.Valor(Filial(g) + Cte(g, 1611) + Cte(g, 1612, comXml: false) + Fila(g, 6, 1611) + Fila(g, 6, 1612) + Fila(g, 99, 1613));

            // Deletion after processing stays off here, so the rows remain for inspection and the
            // run counts as done when none has situacao 1.
            bool processou = Banco.ExecutarPartida("Ava_XMLDISTRIBUICAOService",
                () => Banco.Contar($"SELECT count(*) FROM manutencao.filaxmldistribuicao WHERE grupo = {g} AND situacao = 1") == 0);

            Assert.True(processou, "itens pendentes: " + Itens(g, "situacao = 1", "numero"));
            Assert.Equal("2/3/5|3/4/5|3/4/5", Itens(g, "true", "situacao || '/' || situacaoenviodiretorio || '/' || situacaoenvioftp"));
            Assert.Equal("anterior", File.ReadAllText(Path.Combine(cte, Chave(1611) + "-cte.xml")));
            // Messages of the failed items in queue order: first the missing XML of 1612, then the
            // rejected type 99.
            Assert.Equal("Processo Abortado! Não foi possível obter o XML do documento.|ERROS: Tipo documento 99 não homologado.", Itens(g, "situacao = 3", "mensagemretorno"));
        }

        [Fact]
        public void SAC_PelaPartida_GuardaOsXmlEPdfDosDocumentos_ForcaOQueNaoSeAplica_EExcluiASolicitacaoExpirada()
        {
            const int g = 162;
            Parametro("processarSACFilaDownload", 3, "true");
            // Request 1620 expires tomorrow and holds three documents: cancelled CT-e 1621 and
            // CT-e 1622, both on invoice 1620, and CT-e 1623 with neither XML nor invoice. Request
            // 1621 expired a minute ago and holds one document.
            Banco.Valor(Filial(g) + Cte(g, 1621, cancelado: true) + Cte(g, 1622) + Cte(g, 1623, comXml: false) +
                $"INSERT INTO fatura (grupo, empresa, filial, unidade, sequencia, numero, codigousuario) VALUES ({g}, 1, 1, 1, 1, 1620, 7); " +
                "INSERT INTO manutencao.sac_solicitacaodownload (id, dtexpira) VALUES (1620, now() + interval '1 day'), (1621, now() - interval '1 minute'); " +
                "INSERT INTO manutencao.sac_solicitacaodownloaddocumento (id, idsolicitacao, tipodocumento, grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, " +
                $"chaveacesso, filialfatura, unidadefatura, sequenciafatura, numerofatura) VALUES (1620, 1620, 6, {g}, 1, 1, 1, 1, 1, 1621, '{Chave(1621)}', 1, 1, 1, 1620), " +
                $"(1621, 1620, 6, {g}, 1, 1, 1, 1, 1, 1622, '{Chave(1622)}', 1, 1, 1, 1620), (1622, 1620, 6, {g}, 1, 1, 1, 1, 1, 1623, '{Chave(1623)}', NULL, NULL, NULL, NULL), " +
                $"(1623, 1621, 6, {g}, 1, 1, 1, 1, 1, 1622, '{Chave(1622)}', NULL, NULL, NULL, NULL)");

            // Done when no document in the range has 1 in any of its four situations.
            bool processou = Banco.ExecutarPartida("Ava_XMLDISTRIBUICAOService", () => Banco.Contar("SELECT count(*) FROM manutencao.sac_solicitacaodownloaddocumento " +
                "WHERE id BETWEEN 1600 AND 1699 AND 1 IN (situacaoxml, situacaoxmlcancelamento, situacaopdf, situacaofatura)") == 0);

            Assert.True(processou, "documentos do SAC pendentes");
            // The expired request 1621 must be gone.
            Assert.Equal(0, Banco.Contar("SELECT count(*) FROM manutencao.sac_solicitacaodownload WHERE id = 1621"));
            // situações (xml/cancelamento/pdf/fatura): o CT-e cancelado não tem fatura; o não cancelado, o XML do cancelamento; sem XML, erro
            Assert.Equal("1620:2/2/2/4|1621:2/4/2/2|1622:3/4/2/4", Convert.ToString(Banco.Valor("SELECT string_agg(id || ':' || situacaoxml || '/' || situacaoxmlcancelamento " +
                "|| '/' || situacaopdf || '/' || situacaofatura, '|' ORDER BY id) FROM manutencao.sac_solicitacaodownloaddocumento WHERE idsolicitacao = 1620")));
            // Document 1620 stores both XML names and contents and the CT-e PDF. Only the PDF's
            // first four bytes are decoded, to check the %PDF signature.
            Assert.Equal($"{Chave(1621)}-cte.xml <xml evento=\"0\">{Chave(1621)}</xml> {Chave(1621)}-canc.xml <xml evento=\"110111\">{Chave(1621)}</xml> CT-e_1621.pdf %PDF",
                Banco.Valor("SELECT concat_ws(' ', nomearquivoxml, conteudoarquivoxml, nomearquivoxmlcancelamento, conteudoarquivoxmlcancelamento, nomearquivopdfdocumento, " +
                            "convert_from(substr(conteudoarquivopdfdocumento, 1, 4), 'LATIN1')) FROM manutencao.sac_solicitacaodownloaddocumento WHERE id = 1620"));
            // Document 1621 keeps the invoice PDF under the name DOC7_1.pdf.
            Assert.Equal("DOC7_1.pdf %PDF", Banco.Valor("SELECT nomearquivopdffatura || ' ' || convert_from(substr(conteudoarquivopdffatura, 1, 4), 'LATIN1') " +
                                                      "FROM manutencao.sac_solicitacaodownloaddocumento WHERE id = 1621"));
            // The report text must hold the parameters taken from the fatura row: group 162,
            // company, branch and unit 1, sequence 1 and user 7.
            Assert.Equal(1L, Banco.Contar("SELECT count(*) FROM manutencao.sac_solicitacaodownloaddocumento WHERE id = 1621 AND position(" + // o relatório da própria fatura
                "'(Grupo=162) '' (Empresa=1) '' (Filial=1) '' (Unidade=1) '' (Sequencia=1) '' (Usuario=7)' in convert_from(conteudoarquivopdffatura, 'LATIN1')) > 0"));
            // Only document 1622, the CT-e without XML, gets a log entry, and it carries the abort
            // message.
            Assert.Equal("1622:Processo Abortado! Não foi possível obter o XML do documento.", Banco.Valor("SELECT string_agg(idsolicitacaodownloaddoc || ':' || mensagem, '|') " +
                                                                                                       "FROM manutencao.sac_solicitacaodownloadlog WHERE idsolicitacaodownload = 1620"));
        }

        [Fact]
        public void SincronizacaoArmazenamento_PelaPartida_EnviaCadaItemPendenteAoServidorDeImpressao()
        {
            Parametro("processarSincronizacaoArmazenamento", 3, "true");
            // An aboutjetclass row is created only when the table is empty, and then every row
            // gets the local printing URL.
            Banco.Valor("INSERT INTO public.aboutjetclass (versaosistema) SELECT '16' WHERE NOT EXISTS (SELECT 1 FROM public.aboutjetclass); " +
                        "UPDATE public.aboutjetclass SET urlwsimpressao = 'http://127.0.0.1:8090/DratevioIWS/Impressao.ashx'; " +
                        "INSERT INTO armazenamentosincronizacao (id) VALUES (1600), (1601)");

            // Done when both items 1600 and 1601 have situacao 2 and a dtsincronizacao set.
            bool processou = Banco.ExecutarPartida("Ava_XMLDISTRIBUICAOService",
                () => Banco.Contar("SELECT count(*) FROM armazenamentosincronizacao WHERE id BETWEEN 1600 AND 1699 AND situacao = 2 AND dtsincronizacao IS NOT NULL") == 2);

            Assert.True(processou, "os itens do armazenamento não foram sincronizados");
        }
    }
}

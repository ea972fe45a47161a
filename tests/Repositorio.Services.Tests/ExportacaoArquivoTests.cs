/*
 * Integration tests for the MelbeLixSvc3 export queue. Each test inserts rows into
 * arquivo.exportacaoarquivo with ids between 11000 and 11999, attaches files to them and runs the
 * service through Banco.ExecutarPartida until the rows reach an expected situacao. It then checks
 * what was delivered (mail files in a local pickup folder, files in the folders read back as FTP,
 * SFTP and directory destinations, replies stored in the database) and the per-row log. The
 * constructor clears leftovers, sets the service parameters and inserts units for groups 110 and
 * 111 plus a blob for group 110. Dispose clears the same data again. The assertions treat situacao
 * 1 as pending, 2 as sent and 3 as error.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Repositorio.Services.Tests
{
    /// <summary>MelbeLixSvc3: envio da fila arquivo.exportacaoarquivo (grupos 110-114, ids 11000-11999) e remoção de arquivos antigos.</summary>
    public class ExportacaoArquivoTests : IDisposable
    {
        /// <summary>
        /// Folders where the tests read back what the local servers received. The mail folder and
        /// the SFTP root are shared, so Limpar deletes only entries tied to group 110 there.
        /// </summary>
        private const string PastaSmtp = "/var/tmp/repositorio-smtp/new";
        private const string PastaFtp = "/var/tmp/repositorio-ftp/exp110";
        private const string PastaSftp = "/var/tmp/repositorio-sftp";
        /// <summary>
        /// Destination for directory exports (tipoenvio 2) under the system temp path. Limpar
        /// deletes it whole.
        /// </summary>
        private static readonly string PastaDiretorio = Path.Combine(Path.GetTempPath(), "teste-exportacao-110");

        /// <summary>
        /// Child tables (log, file links, parameters) are emptied before the queue rows, then
        /// binaries, units and blobs for groups 110-114. The id range covers every id used here,
        /// including arquivobinario ids, which reuse the queue row id.
        /// </summary>
        private const string Apagar =
            "DELETE FROM arquivo.exportacaoarquivo_log WHERE idexportacaoarquivo BETWEEN 11000 AND 11999; " +
            "DELETE FROM arquivo.exportacaoarquivo_arquivobinario WHERE idexportacaoarquivo BETWEEN 11000 AND 11999; " +
            "DELETE FROM arquivo.exportacaoarquivo_parametro WHERE idexportacaoarquivo BETWEEN 11000 AND 11999; " +
            "DELETE FROM arquivo.exportacaoarquivo WHERE id BETWEEN 11000 AND 11999; DELETE FROM public.arquivobinario WHERE id BETWEEN 11000 AND 11999; " +
            "DELETE FROM public.unidade WHERE grupo BETWEEN 110 AND 114; DELETE FROM public.blob_empresa WHERE grupo BETWEEN 110 AND 114";

        /// <summary>
        /// Limpar runs first so rows left by an interrupted run cannot collide with the fixed ids.
        /// Of the processing flags for service 35, only the export queue is enabled. The removal
        /// test flips that, and the hourly-limit test raises QuantidadeEmailHora from 0 to 1.
        /// </summary>
        public ExportacaoArquivoTests()
        {
            Limpar();
            Parametro("ProcessarExportacaoArquivo", 3, "true");
            Parametro("ProcessarExportacaoDocumento", 3, "false");
            Parametro("ProcessarPreExportacaoArquivo", 3, "false");
            Parametro("ProcessarGeracaoEmailOcorrencia", 3, "false");
            Parametro("ProcessarRemoverArquivosAntigos", 3, "false");
            Parametro("QuantidadeEmailHora", 2, "0");
            // Group 110 has a sending account. Group 111 has NULL account name and password, which
            // the missing-account test relies on. Group 112 gets no unit, so its lookup fails. The
            // group 110 blob is what the first test expects embedded as logoEmpresa.
            Banco.Valor("INSERT INTO public.unidade (grupo, empresa, filial, codigo, email, nomecontaemail, senhacontaemail, servidorsmtp, servidorsmtpporta, autenticacaossl, autenticacaosmtp) " +
                        "VALUES (110, 1, 1, 1, 'contato@empresa110.example', 'exportacao@empresa110.example', 'senha', '127.0.0.1', 2525, 2, 2), " +
                        "(111, 1, 1, 1, 'contato@empresa111.example', NULL, NULL, '127.0.0.1', 2525, 2, 2); " +
                        "INSERT INTO public.blob_empresa VALUES (110, 1, '\\x89504e470d0a1a0a'::bytea)");
        }

        public void Dispose()
        {
            // Same cleanup as the constructor. xUnit calls Dispose even when an assertion fails.
            Limpar();
        }

        private static void Limpar()
        {
            Banco.Valor(Apagar);
            // These two folders belong only to these tests, so they are removed recursively.
            foreach (var pasta in new[] { PastaDiretorio, PastaFtp })
                if (Directory.Exists(pasta)) Directory.Delete(pasta, true);
            // Only SFTP files matching exp110* are removed, because the root is shared.
            foreach (var arquivo in Directory.Exists(PastaSftp) ? Directory.GetFiles(PastaSftp, "exp110*") : new string[0])
                File.Delete(arquivo);
            // Mail files are kept unless their text contains "Teste 110". Every subject used in
            // this class starts with that text.
            foreach (var arquivo in Directory.Exists(PastaSmtp) ? Directory.GetFiles(PastaSmtp) : new string[0])
                if (File.ReadAllText(arquivo).Contains("Teste 110")) File.Delete(arquivo);
        }

        /// <summary>
        /// Upsert keyed by (codigoservico, nomeparametro), so a test can override a constructor
        /// value by calling it again. Only valorparametro is updated; formatoparametro keeps the
        /// first insert's value.
        /// </summary>
        private static void Parametro(string nome, int formato, string valor)
        {
            Banco.Valor("INSERT INTO manutencao.gerenciamentoservico_parametro (codigoservico, nomeparametro, formatoparametro, valorparametro) " +
                        $"VALUES (35, '{nome}', {formato}, '{valor}') ON CONFLICT (codigoservico, nomeparametro) DO UPDATE SET valorparametro = EXCLUDED.valorparametro");
        }

        /// <summary>Registro da fila (grupo 110) com as colunas de destino informadas ("coluna, ..." e "valor, ...").</summary>
        private static void Registro(long id, int tipoenvio, string colunas, string valores, int grupo = 110, string dtinc = "now()")
        {
            // Every row starts at situacao 1, bloqueado 2, envioarquivook 2 and zero attempts,
            // with empresa, filial and unidade fixed at 1, so grupo alone picks the unit. colunas
            // and valores are spliced in as given, so they must match in count and order. dtinc is
            // a raw SQL expression such as "now() - interval '40 days'".
            Banco.Valor("INSERT INTO arquivo.exportacaoarquivo (id, grupo, empresa, filial, unidade, tipoenvio, situacao, bloqueado, envioarquivook, numerotentativaenvio, dtinc, " + colunas + ") " +
                        $"VALUES ({id}, {grupo}, 1, 1, 1, {tipoenvio}, 1, 2, 2, 0, {dtinc}, {valores})");
        }

        /// <summary>Arquivo do registro: no próprio registro, ou em arquivobinario quando idBinario é informado.</summary>
        private static void ArquivoDoRegistro(long id, string nome, string extensao, string conteudo, long? idBinario = null, string dtinc = "now()")
        {
            // Without idBinario the bytes go inline with tipoarmazenamento 2. With it, a
            // public.arquivobinario row holds the bytes and the link row uses tipoarmazenamento 1
            // and points to it. tamanho is conteudo.Length, for example 12 for "numero;valor".
            if (idBinario == null)
                Banco.Valor("INSERT INTO arquivo.exportacaoarquivo_arquivobinario (idexportacaoarquivo, tipoarquivo, situacao, tipoarmazenamento, nomearquivo, extensao, tamanho, conteudoarquivo, dtinc) " +
                            $"VALUES ({id}, 1, 1, 2, '{nome}', '{extensao}', {conteudo.Length}, convert_to('{conteudo}', 'UTF8'), {dtinc})");
            else
                Banco.Valor($"INSERT INTO public.arquivobinario VALUES ({idBinario}, '{nome}', '{extensao}', {conteudo.Length}, convert_to('{conteudo}', 'UTF8'), {dtinc}); " +
                            "INSERT INTO arquivo.exportacaoarquivo_arquivobinario (idexportacaoarquivo, tipoarquivo, situacao, tipoarmazenamento, idarquivobinario, dtinc) " +
                            $"VALUES ({id}, 1, 1, 1, {idBinario}, {dtinc})");
        }

        /// <summary>
        /// Read through Banco.Contar, so situacao comes back as a long for comparison with 1, 2 or
        /// 3.
        /// </summary>
        private static long Situacao(long id)
        {
            return Banco.Contar($"SELECT situacao FROM arquivo.exportacaoarquivo WHERE id = {id}");
        }

        /// <summary>
        /// Joins all log messages of the row in id order with " | ", so Contains can match any of
        /// several messages. string_agg gives SQL NULL when the row has no log.
        /// </summary>
        private static string Log(long id)
        {
            return (string)Banco.Valor($"SELECT string_agg(mensagem, ' | ' ORDER BY id) FROM arquivo.exportacaoarquivo_log WHERE idexportacaoarquivo = {id}");
        }

        /// <summary>
        /// Substring match on the whole file text. "Teste 110" therefore matches every mail of this
        /// class, and "Teste 110 sem" matches all three failure subjects.
        /// </summary>
        private static string[] Emails(string assunto)
        {
            return Directory.Exists(PastaSmtp) ? Directory.GetFiles(PastaSmtp).Select(File.ReadAllText).Where(x => x.Contains(assunto)).ToArray() : new string[0];
        }

        [Fact]
        public void Email_PelaPartida_EnviaComAnexosELogotipoParaDestinatarioCopiaECopiaOculta()
        {
            // Row 11001 has recipient, copy, blind copy, reply address and HTML content (emailtipo
            // 2).
            Registro(11001, 1, "emaildestinatario, emailcopia, emailcopiaoculta, emailretorno, emailassunto, emailconteudo, emailtipo, emailenviaurlanexo",
                "'cliente@destino.example', 'copia@destino.example', 'oculta@destino.example', 'retorno@empresa110.example', 'Teste 110 e-mail', '<p>Segue o relatório</p>', 2, 2");
            // Two attachments: one stored inline, one in arquivobinario. Row 11007 adds a second
            // mail from the same unit, so the logo check covers more than one message.
            ArquivoDoRegistro(11001, "relatorio.txt", "txt", "conteudo do relatorio");
            ArquivoDoRegistro(11001, "fatura", "csv", "numero;valor", 11001);
            Registro(11007, 1, "emaildestinatario, emailassunto, emailconteudo, emailtipo, emailenviaurlanexo", "'cliente@destino.example', 'Teste 110 segundo e-mail', 'x', 1, 2");

            // Waits until both rows are marked sent.
            bool enviou = Banco.ExecutarPartida("MelbeLixSvc3", () => Situacao(11001) == 2 && Situacao(11007) == 2);

            Assert.True(enviou, "o e-mail não foi enviado: " + Log(11001));
            var email = Assert.Single(Emails("Teste 110 e-mail"));
            // The three addresses are expected together as one list, while no Bcc: header may
            // appear.
            Assert.Contains("cliente@destino.example, copia@destino.example, oculta@destino.example", email);
            Assert.DoesNotContain("Bcc:", email);
            // The sender is the unit's nomecontaemail value, not its email column.
            Assert.Contains("From: exportacao@empresa110.example", email);
            Assert.Contains("relatorio.txt", email);
            // The binary-stored attachment "fatura" with extension csv must appear as fatura.csv,
            // so name and extension are joined.
            Assert.Contains("fatura.csv", email);
            Assert.Contains("logoEmpresa", email);
            Assert.All(Emails("Teste 110"), x => Assert.Contains("iVBORw0KGgo=", x)); // o logotipo inteiro em cada e-mail da unidade
            // The message id the service saved on the row must appear in the delivered mail.
            Assert.Contains((string)Banco.Valor("SELECT emailidmensagem FROM arquivo.exportacaoarquivo WHERE id = 11001"), email);
            // Contar returns numerotentativaenvio here, not a row count. After one successful send
            // it is 1 and dtenvio is set.
            Assert.Equal(1L, Banco.Contar("SELECT numerotentativaenvio FROM arquivo.exportacaoarquivo WHERE id = 11001 AND dtenvio IS NOT NULL"));
        }

        [Fact]
        public void Email_SemDestinatarioOuSemContaOuUnidadeDeEnvio_FicaComErroENaoEnvia()
        {
            // Three separate failure causes: 11002 has no recipient, 11003 is in group 111 (unit
            // without sending account), and 11006 is in group 112 (no unit row).
            Registro(11002, 1, "emailassunto, emailconteudo, emailtipo, emailenviaurlanexo", "'Teste 110 sem destinatário', 'x', 1, 2");
            Registro(11003, 1, "emaildestinatario, emailassunto, emailconteudo, emailtipo, emailenviaurlanexo", "'cliente@destino.example', 'Teste 110 sem conta', 'x', 1, 2", grupo: 111);
            Registro(11006, 1, "emaildestinatario, emailassunto, emailconteudo, emailtipo, emailenviaurlanexo", "'cliente@destino.example', 'Teste 110 sem unidade', 'x', 1, 2", grupo: 112);

            bool marcou = Banco.ExecutarPartida("MelbeLixSvc3", () => Situacao(11002) == 3 && Situacao(11003) == 3 && Situacao(11006) == 3);

            Assert.True(marcou, "os registros não foram marcados com erro");
            Assert.Contains("E-mail de destino não definido", Log(11002));
            Assert.Contains("E-mail conta de envio não informado", Log(11003));
            // The message carries the row's grupo, empresa, filial and unidade joined with dots,
            // here 112.1.1.1.
            Assert.Contains("Não foi possivel encontrar o cadastro da unidade, GEFU: 112.1.1.1", Log(11006));
            Assert.Empty(Emails("Teste 110 sem"));
            // The missing-account failure still counts one attempt and leaves dtenvio NULL.
            Assert.Equal(1L, Banco.Contar("SELECT numerotentativaenvio FROM arquivo.exportacaoarquivo WHERE id = 11003 AND dtenvio IS NULL"));
        }

        [Fact]
        public void Email_LimitePorHora_EnviaAteOLimiteEDeixaORestoPendente()
        {
            // With a limit of one mail per hour, the assertions expect 11004 to take the only
            // slot. 11005 must stay pending at situacao 1 with no mail written.
            Parametro("QuantidadeEmailHora", 2, "1");
            Registro(11004, 1, "emaildestinatario, emailassunto, emailconteudo, emailtipo, emailenviaurlanexo", "'cliente@destino.example', 'Teste 110 limite A', 'x', 1, 2");
            Registro(11005, 1, "emaildestinatario, emailassunto, emailconteudo, emailtipo, emailenviaurlanexo", "'cliente@destino.example', 'Teste 110 limite B', 'x', 1, 2");

            bool enviou = Banco.ExecutarPartida("MelbeLixSvc3", () => Situacao(11004) == 2);

            Assert.True(enviou, "o primeiro e-mail não foi enviado: " + Log(11004));
            Assert.Single(Emails("Teste 110 limite A"));
            Assert.Empty(Emails("Teste 110 limite B"));
            Assert.Equal(1L, Situacao(11005));
        }

        [Fact]
        public void Diretorio_PelaPartida_GravaOArquivoDoRegistroEDosFilhos()
        {
            // 11010 is flagged registropai 1, and 11011 points to it through
            // idexportacaoarquivopai. Both must end sent with both files in the same folder. The
            // child's file comes from arquivobinario.
            Registro(11010, 2, "diretorioexportacao, registropai", $"'{PastaDiretorio}', 1");
            Registro(11011, 2, "diretorioexportacao, idexportacaoarquivopai", $"'{PastaDiretorio}', 11010");
            ArquivoDoRegistro(11010, "pai.txt", "txt", "arquivo do pai");
            ArquivoDoRegistro(11011, "filho", "txt", "arquivo do filho", 11011);
            Directory.CreateDirectory(PastaDiretorio);

            bool gravou = Banco.ExecutarPartida("MelbeLixSvc3", () => Situacao(11010) == 2 && Situacao(11011) == 2);

            Assert.True(gravou, "os arquivos não foram gravados: " + Log(11010) + Log(11011));
            Assert.Equal("arquivo do pai", File.ReadAllText(Path.Combine(PastaDiretorio, "pai.txt")));
            Assert.Equal("arquivo do filho", File.ReadAllText(Path.Combine(PastaDiretorio, "filho.txt")));
        }

        [Fact]
        public void Ftp_PelaPartida_CriaAPastaEGravaOArquivo()
        {
            // tipoenvio 3 to the local FTP on port 2121. The remote path exp110/saida is read back
            // under PastaFtp. Limpar deleted that folder, so saida does not exist before the run.
            Registro(11020, 3, "ftpservidor, ftpporta, ftpusuario, ftpsenha, ftpcaminhopasta, ftptipoconexao", "'127.0.0.1', 2121, 'edi', 'edi', 'exp110/saida', 1");
            ArquivoDoRegistro(11020, "notas.txt", "txt", "linha 1\r\nlinha 2");

            bool enviou = Banco.ExecutarPartida("MelbeLixSvc3", () => Situacao(11020) == 2);

            Assert.True(enviou, "o arquivo não foi enviado: " + Log(11020));
            // The CRLF inside the content must arrive unchanged.
            Assert.Equal("linha 1\r\nlinha 2", File.ReadAllText(Path.Combine(PastaFtp, "saida", "notas.txt")));
        }

        [Fact]
        public void Sftp_PelaPartida_GravaOArquivo()
        {
            // tipoenvio 4 on port 2222, with the absolute PastaSftp as the remote folder. The
            // binary-stored file becomes exp110-cte.xml, which matches the pattern Limpar removes.
            Registro(11030, 4, "ftpservidor, ftpporta, ftpusuario, ftpsenha, ftpcaminhopasta, ftptipoconexao", $"'127.0.0.1', 2222, 'sftpexp', 'sftpexp', '{PastaSftp}', 1");
            ArquivoDoRegistro(11030, "exp110-cte", "xml", "<cte/>", 11030);

            bool enviou = Banco.ExecutarPartida("MelbeLixSvc3", () => Situacao(11030) == 2);

            Assert.True(enviou, "o arquivo não foi enviado: " + Log(11030));
            Assert.Equal("<cte/>", File.ReadAllText(Path.Combine(PastaSftp, "exp110-cte.xml")));
        }

        [Fact]
        public void Diretorio_TamanhoDiferenteAposGravar_ApagaOArquivoEMarcaErro()
        {
            // o destino é um link para /dev/null: a gravação "funciona", mas o arquivo gravado fica com 0 bytes
            Registro(11012, 2, "diretorioexportacao", $"'{PastaDiretorio}'");
            ArquivoDoRegistro(11012, "perdido.txt", "txt", "conteudo que se perde");
            Directory.CreateDirectory(PastaDiretorio);
            // The symlink is created with ln before the run, so the service writes through it and
            // the size it reads back differs from the stored tamanho.
            System.Diagnostics.Process.Start("ln", $"-s /dev/null {PastaDiretorio}/perdido.txt").WaitForExit();

            bool marcou = Banco.ExecutarPartida("MelbeLixSvc3", () => Situacao(11012) == 3);

            Assert.True(marcou, "o registro não foi marcado com erro: " + Log(11012));
            Assert.Contains("O arquivo perdido.txt foi corrompido", Log(11012));
            // No entry starting with perdido may remain, including the link itself.
            Assert.Empty(Directory.GetFileSystemEntries(PastaDiretorio, "perdido*"));
        }

        [Fact]
        public void WebService_PelaPartida_EnviaComParametrosEAutenticacaoEGuardaORetorno()
        {
            // Three tipoenvio 5 rows against a local receiver. 11050 has user, password and a
            // parameter. 11051 has wstipoautenticacao 1 and no credentials, and must end in error.
            // 11052 uses wstipoconteudo 3 with a PDF-like body.
            Registro(11050, 5, "wsurlenvio, wsresourseenvio, wsmetodoenvio, wstipoconteudo, wstipoautenticacao, wsusuario, wssenha, wstipoclient",
                "'http://127.0.0.1:8090/Exportacao/', 'Recebimento.ashx', 2, 2, 2, 'cliente110', 'senha', 2");
            Registro(11051, 5, "wsurlenvio, wsresourseenvio, wsmetodoenvio, wstipoconteudo, wstipoautenticacao, wstipoclient",
                "'http://127.0.0.1:8090/Exportacao/', 'Recebimento.ashx', 2, 2, 1, 2");
            Registro(11052, 5, "wsurlenvio, wsresourseenvio, wsmetodoenvio, wstipoconteudo, wstipoautenticacao, wsusuario, wssenha, wstipoclient",
                "'http://127.0.0.1:8090/Exportacao/', 'Recebimento.ashx', 2, 3, 2, 'cliente110', 'senha', 2");
            // The parameter belongs to 11050 only and is expected back as "lote=7".
            Banco.Valor("INSERT INTO arquivo.exportacaoarquivo_parametro (idexportacaoarquivo, nome, valor, tipo) VALUES (11050, 'lote', '7', 1)");
            ArquivoDoRegistro(11050, "pedido", "json", "{\"numero\":1}");
            ArquivoDoRegistro(11051, "pedido", "json", "{\"numero\":2}");
            ArquivoDoRegistro(11052, "danfe", "pdf", "%PDF-1.4 ação");

            // Waits for 11050 and 11052 sent and 11051 in error.
            bool enviou = Banco.ExecutarPartida("MelbeLixSvc3", () => Situacao(11050) == 2 && Situacao(11051) == 3 && Situacao(11052) == 2);

            Assert.True(enviou, "o envio ao web service não terminou: " + Log(11050) + " / " + Log(11051));
            // The reply is stored as an extra file row of 11050 with tipoarquivo 2 and situacao 2.
            string retorno = (string)Banco.Valor("SELECT convert_from(conteudoarquivo, 'UTF8') FROM arquivo.exportacaoarquivo_arquivobinario " +
                                                 "WHERE idexportacaoarquivo = 11050 AND tipoarquivo = 2 AND situacao = 2");
            // The receiver echoes path, user, content type, parameters, body size and the hex
            // SHA-1 of the body. {"numero":1} is sent as is, so the size is 12 and the hash is
            // over those 12 bytes.
            Assert.Equal("{\"recurso\":\"/Exportacao/Recebimento.ashx\",\"usuario\":\"cliente110\",\"tipo\":\"application/json\",\"parametros\":\"lote=7\",\"tamanho\":12," +
                         "\"sha1\":\"" + string.Concat(System.Security.Cryptography.SHA1.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes("{\"numero\":1}")).Select(b => b.ToString("x2"))) + "\"}", retorno);
            Assert.Contains("Retorno do web service: " + retorno, Log(11050));
            Assert.True(Log(11051).Contains("Autenticação Basic necessária"), Log(11051));
            // For wstipoconteudo 3 the body is the Base64 of the file's UTF-8 bytes. The expected
            // size is therefore the Base64 length, and the hash is taken over the Base64 text,
            // with empty parameters and type application/pdf.
            string pdf = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("%PDF-1.4 ação"));
            Assert.Contains("\"tipo\":\"application/pdf\",\"parametros\":\"\",\"tamanho\":" + pdf.Length + ",\"sha1\":\"" +
                string.Concat(System.Security.Cryptography.SHA1.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(pdf)).Select(b => b.ToString("x2"))), Log(11052));
        }

        [Fact]
        public void RemocaoArquivosAntigos_PelaPartida_RemoveSoOsArquivosDosRegistrosAntigos()
        {
            // Turns export off and removal on, with a 30-day age limit.
            Parametro("ProcessarExportacaoArquivo", 3, "false");
            Parametro("ProcessarRemoverArquivosAntigos", 3, "true");
            Parametro("DiaAnteriorRemoverArquivo", 2, "30");
            // Only 11040 is older than 30 days. The file rows themselves are created with now(),
            // so the age that counts is the queue row's dtinc.
            Registro(11040, 2, "diretorioexportacao", "'/tmp'", dtinc: "now() - interval '40 days'");
            Registro(11041, 2, "diretorioexportacao", "'/tmp'", dtinc: "now() - interval '2 days'");
            ArquivoDoRegistro(11040, "antigo.txt", "txt", "antigo");
            ArquivoDoRegistro(11040, "antigo-binario.txt", "txt", "antigo", 11040);
            ArquivoDoRegistro(11041, "recente.txt", "txt", "recente", 11041);

            // Waits until 11040 has no file links. Its arquivobinario row must be gone too, while
            // 11041's link and binary stay.
            bool removeu = Banco.ExecutarPartida("MelbeLixSvc3", () => Banco.Contar("SELECT count(*) FROM arquivo.exportacaoarquivo_arquivobinario WHERE idexportacaoarquivo = 11040") == 0);

            Assert.True(removeu, "os arquivos antigos não foram removidos");
            Assert.Equal(0L, Banco.Contar("SELECT count(*) FROM public.arquivobinario WHERE id = 11040"));
            Assert.Equal(1L, Banco.Contar("SELECT count(*) FROM arquivo.exportacaoarquivo_arquivobinario WHERE idexportacaoarquivo = 11041"));
            Assert.Equal(1L, Banco.Contar("SELECT count(*) FROM public.arquivobinario WHERE id = 11041"));
            // Removal of the binary-stored file is logged against the queue row by file name.
            Assert.Contains("Arquivo antigo-binario.txt removido", Log(11040));
        }
    }
}

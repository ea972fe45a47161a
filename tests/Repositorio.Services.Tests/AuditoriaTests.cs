/*
 * Integration tests of Auditoria_Detalhada against the database. Each test builds its own audited
 * table with CriarTabelaAuditada, runs the procedure one or more times, and then checks the rows
 * in autoria.auditoriadetalhe, the control row, the triggers and the parameters of service 19.
 * Apagar runs again in every finally block, so a failed assertion leaves no table, copy or control
 * row behind. Parameters are shared upserted rows, so each test that changes one also sets it
 * back.
 */
using System;
using Repositorio.Services.PelvivioAuditoria;
using Xunit;

namespace Repositorio.Services.Tests
{
    public class AuditoriaTests
    {
        /// <summary>Tabela auditada de teste: a tabela e a sua linha de controle (modificado, para criar o gatilho na próxima execução).</summary>
        internal static void CriarTabelaAuditada(string tabela)
        {
            // Apagar runs first so that a table or control row left by an interrupted run cannot
            // make CREATE TABLE or the control INSERT fail. The name is pasted into the SQL
            // unquoted, so it must be a plain identifier. The table has only the columns id and
            // situacao, and the detail-row counts in the tests rely on that.
            Apagar(tabela);
            Banco.Valor($"CREATE TABLE public.{tabela} (id int PRIMARY KEY, situacao text); " +
                        $"INSERT INTO autoria.auditoriadetalhe_controle (tabela, schematabela, ativo, modificado) VALUES ('{tabela}', 'public', true, true)");
        }

        /// <summary>
        /// Deletes the rows that refer to the table before its control row, then drops both the
        /// public table and its copy in autoria_copia. The plain DELETEs and DROP TABLE IF EXISTS
        /// do nothing on a table that was never created, so the same call works both before
        /// creation and in each finally.
        /// </summary>
        internal static void Apagar(string tabela)
        {
            Banco.Valor($"DELETE FROM public.embarque_shipment WHERE tabela = '{tabela}'; DELETE FROM public.embarque_tabela WHERE tabela = '{tabela}'; " +
                        $"DELETE FROM autoria.auditoriadetalhe WHERE tabela = '{tabela}'; DELETE FROM autoria.auditoriadetalhe_controle WHERE tabela = '{tabela}'; " +
                        $"DROP TABLE IF EXISTS public.{tabela}; DROP TABLE IF EXISTS autoria_copia.{tabela}");
        }

        /// <summary>
        /// Upserts a parameter of service 19. ON CONFLICT on (codigoservico, nomeparametro)
        /// replaces only valorparametro, so the formato given here is ignored for a row that
        /// already exists. The value is quoted into the SQL without escaping and must not contain a
        /// single quote.
        /// </summary>
        private static void Parametro(string nome, int formato, string valor)
        {
            Banco.Valor("INSERT INTO manutencao.gerenciamentoservico_parametro (codigoservico, nomeparametro, formatoparametro, valorparametro) " +
                        $"VALUES (19, '{nome}', {formato}, '{valor}') ON CONFLICT (codigoservico, nomeparametro) DO UPDATE SET valorparametro = EXCLUDED.valorparametro");
        }

        /// <summary>
        /// Counts the detail rows for the table. In these tests one INSERT of the two-column row
        /// gives 2, and INSERT plus UPDATE gives 4.
        /// </summary>
        private static long Detalhes(string tabela)
        {
            return Banco.Contar($"SELECT count(*) FROM autoria.auditoriadetalhe WHERE tabela = '{tabela}'");
        }

        [Fact]
        public void AvaAuditoria_PelaPartida_AlteracaoAuditadaChegaNaAuditoriaDetalhada()
        {
            const string tabela = "teste_auditoria_partida";
            CriarTabelaAuditada(tabela);
            try
            {
                new Auditoria_Detalhada().ExecutarProcedimento();   // tabela modificada: cria a cópia e o gatilho
                // Checks that the first run clears the control row's modificado flag before any
                // data change is made to the table.
                Assert.False((bool)Banco.Valor($"SELECT modificado FROM autoria.auditoriadetalhe_controle WHERE tabela = '{tabela}'"));
                Banco.Valor($"INSERT INTO public.{tabela} VALUES (1, 'A'); UPDATE public.{tabela} SET situacao = 'F' WHERE id = 1");

                // The condition is 4 detail rows: the INSERT's 2 (one per column, as the
                // HorarioEspecifico test shows) plus the UPDATE's 2. A smaller count means not all
                // changes were moved.
                Assert.True(Banco.ExecutarPartida("AvaAuditoria", () => Detalhes(tabela) == 4), "a alteração não chegou à auditoria detalhada");
                Assert.Equal("A", Banco.Valor($"SELECT valoranterior FROM autoria.auditoriadetalhe WHERE tabela = '{tabela}' AND operacao = 'U' AND campo = 'situacao'"));
                Assert.Equal("F", Banco.Valor($"SELECT valornovo FROM autoria.auditoriadetalhe WHERE tabela = '{tabela}' AND operacao = 'U' AND campo = 'situacao'"));
                // The control row must record the largest sequencia written for this table.
                Assert.Equal(Banco.Contar($"SELECT max(sequencia) FROM autoria.auditoriadetalhe WHERE tabela = '{tabela}'"),
                             Banco.Contar($"SELECT ultimasequencia FROM autoria.auditoriadetalhe_controle WHERE tabela = '{tabela}'"));
                Assert.Equal(0L, Banco.Contar($"SELECT count(*) FROM autoria_copia.{tabela}"));   // excluirRegistroAuditoriaCopia
            }
            finally
            {
                Apagar(tabela);
            }
        }

        [Fact]
        public void NovaVersaoDoSistema_RefazAuditoriaDasTabelas_EReescreveParametro()
        {
            const string tabela = "teste_auditoria_versao";
            CriarTabelaAuditada(tabela);
            // modificado is turned off so that the trigger counted at the end can only come from
            // the version change, not from the table being marked as modified.
            Banco.Valor($"UPDATE autoria.auditoriadetalhe_controle SET modificado = false WHERE tabela = '{tabela}'");
            // Inserts version 9.8.7 only when aboutjetclass is empty, so an existing row is kept.
            // The final comparison reads whatever row LIMIT 1 returns, and the finally block
            // deletes only 9.8.7.
            Banco.Valor("INSERT INTO public.aboutjetclass SELECT '9', '8', '7' WHERE NOT EXISTS (SELECT 1 FROM public.aboutjetclass)");
            // Stores a value different from any real version string, so the run sees a version
            // change.
            Parametro("VersaoDratevio", 1, "versao anterior");
            try
            {
                new Auditoria_Detalhada().ExecutarProcedimento();

                // After the run, the parameter holds
                // versaosistema.releasesistema.subreleasesistema, for example 9.8.7 when the test
                // inserted that row.
                Assert.Equal(Banco.Valor("SELECT versaosistema || '.' || releasesistema || '.' || subreleasesistema FROM public.aboutjetclass LIMIT 1"),
                             Banco.Valor("SELECT valorparametro FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 19 AND nomeparametro = 'VersaoDratevio'"));
                // Exactly one trigger named trg_auditoria_<tabela> must exist, so rebuilding it
                // must not duplicate it.
                Assert.Equal(1L, Banco.Contar($"SELECT count(*) FROM pg_trigger WHERE tgname = 'trg_auditoria_{tabela}'"));
            }
            finally
            {
                Banco.Valor("DELETE FROM public.aboutjetclass WHERE (versaosistema, releasesistema, subreleasesistema) = ('9', '8', '7')");
                Apagar(tabela);
            }
        }

        [Fact]
        public void HorarioEspecifico_SoProcessaNaHoraAnteriorAoHorario()
        {
            const string tabela = "teste_auditoria_horario";
            CriarTabelaAuditada(tabela);
            try
            {
                // The first run only prepares the table, since its control row is marked modified.
                // The single INSERT after it is the pending change that the later runs may turn
                // into 2 detail rows.
                new Auditoria_Detalhada().ExecutarProcedimento();
                Banco.Valor($"INSERT INTO public.{tabela} VALUES (1, 'A')");
                Parametro("executarHorarioEspecifico", 3, "true");

                // Three hours ahead lies outside the hour before the configured time, so this run
                // must write nothing. H:mm writes hours without a leading zero, for example 9:05.
                Parametro("horarioEspecifico", 1, DateTime.Now.AddHours(3).ToString("H:mm", System.Globalization.CultureInfo.InvariantCulture));
                new Auditoria_Detalhada().ExecutarProcedimento();
                Assert.Equal(0L, Detalhes(tabela));

                // Two minutes ahead falls within the hour before the configured time, so this run
                // processes the pending INSERT into 2 rows.
                Parametro("horarioEspecifico", 1, DateTime.Now.AddMinutes(2).ToString("H:mm", System.Globalization.CultureInfo.InvariantCulture));
                new Auditoria_Detalhada().ExecutarProcedimento();
                Assert.Equal(2L, Detalhes(tabela));
            }
            finally
            {
                // Turns the time restriction back off and sets 2:00 again, because these rows of
                // service 19 would otherwise restrict later runs.
                Parametro("executarHorarioEspecifico", 3, "false");
                Parametro("horarioEspecifico", 1, "2:00");
                Apagar(tabela);
            }
        }
    }
}

/*
 * Runs the cleanup service (code 2) on five tables of 50 dated rows, each under its own deletion
 * schedule. The test expects only schedules with an open window, an enabled weekday and an
 * existing date field to lose rows older than 30 days. Apagar runs before setup and in finally so
 * reruns start empty.
 */
using System;
using Xunit;

namespace Repositorio.Services.Tests
{
    public class LimpezaTests
    {
        private const string Apagar =
            "DELETE FROM manutencao.agendamentodelecaoregistro WHERE sequencia IN (9101, 9102, 9103, 9104, 9105); DELETE " + Aviso + "; " +
            "DROP TABLE IF EXISTS public.teste_limpeza_a, public.teste_limpeza_b, public.teste_limpeza_c, public.teste_limpeza_d, public.teste_limpeza_e";

        /// <summary>
        /// The comma after 9104 keeps other sequences that begin with those digits from matching.
        /// The fragment starts with FROM so it can follow both DELETE and SELECT count(*).
        /// </summary>
        private const string Aviso = "FROM manutencao.logservico WHERE codigoservico = 2 AND mensagem LIKE '%condição para o agendamento de sequencia 9104,%'";

        private static string Tabela(string nome)
        {
            // Rows are dated g days plus 12 hours back, for g = 1..50. With 30 days kept, g = 30
            // is 30 days 12 hours old and already past the limit, so g = 30..50 (21 rows) go and
            // 29 remain.
            return $"CREATE TABLE public.{nome} (id serial PRIMARY KEY, dtinclusao timestamp NOT NULL); " +
                   $"INSERT INTO public.{nome} (dtinclusao) SELECT now() - make_interval(days => g, hours => 12) FROM generate_series(1, 50) g;";
        }

        private static string Agendamento(int sequencia, string tabela, string inicio, string fim, string semanaSemHoje = null)
        {
            // DayOfWeek counts from Sunday = 0, matching the array order, so this picks today's
            // column. When semanaSemHoje is given, that column is inserted as 2, which the test
            // treats as today unchecked.
            string dia = new[] { "executardomingo", "executarsegunda", "executarterca", "executarquarta", "executarquinta", "executarsexta", "executarsabado" }[(int)DateTime.Now.DayOfWeek];
            return "INSERT INTO manutencao.agendamentodelecaoregistro (sequencia, nometabela, campodatafiltro, qtddiapermanece, qtddelecaoregistro, hrexecucaoinicial, hrexecucaofinal, executarvacuumanalyze, executarreindex" +
                   (semanaSemHoje != null ? ", " + dia : "") + $") VALUES ({sequencia}, 'public.{tabela}', 'dtinclusao', 30, 7, {inicio}, {fim}, 1, 1" + (semanaSemHoje != null ? ", 2" : "") + ");";
        }

        [Fact]
        public void CleanService_PelaPartida_ExcluiSoOsRegistrosAntigosDoAgendamentoNaJanela()
        {
            Banco.Valor(Apagar);
            // Schedules: a spans a whole day, b opens in two hours, c has today unchecked, d
            // filters on a missing column, and e ends before it starts. Only a and e are expected
            // to be cleaned.
            Banco.Valor(Tabela("teste_limpeza_a") + Tabela("teste_limpeza_b") + Tabela("teste_limpeza_c") + Tabela("teste_limpeza_d") + Tabela("teste_limpeza_e") +
                Agendamento(9101, "teste_limpeza_a", "'2000-01-01 00:00:00'", "'2000-01-01 23:59:59'") +
                Agendamento(9102, "teste_limpeza_b", "now() + interval '2 hours'", "now() + interval '3 hours'") +
                Agendamento(9103, "teste_limpeza_c", "'2000-01-01 00:00:00'", "'2000-01-01 23:59:59'", semanaSemHoje: "sim") +
                Agendamento(9104, "teste_limpeza_d", "'2000-01-01 00:00:00'", "'2000-01-01 23:59:59'").Replace("'dtinclusao'", "'naoexiste'") +
                Agendamento(9105, "teste_limpeza_e", "now() - interval '1 minute'", "now() - interval '2 minutes'"));   // janela que passa da meia-noite
            // Clearing dtultimaexecucao lets the final NotNull assert show that this run stamped
            // it.
            Banco.Valor("UPDATE manutencao.gerenciamentoservico SET dtultimaexecucao = NULL WHERE codigoservico = 2");
            try
            {
                // Waiting until the 9104 warning is a second old gives the service time to log it
                // again before the assert expecting exactly one entry.
                bool limpou = Banco.ExecutarPartida("CleanService", () => Banco.Contar("SELECT count(*) FROM public.teste_limpeza_a") == 29 &&
                    Banco.Contar("SELECT count(*) FROM public.teste_limpeza_e") == 29 &&
                    Banco.Contar("SELECT count(*) " + Aviso + " AND datahora < now() - interval '1 second'") > 0);   // o aviso já tem um segundo

                Assert.True(limpou, "os registros antigos não foram excluídos");
                Assert.Equal(0L, Banco.Contar("SELECT count(*) FROM public.teste_limpeza_a WHERE dtinclusao < now() - interval '30 days'"));
                Assert.Equal(50L, Banco.Contar("SELECT count(*) FROM public.teste_limpeza_b"));   // fora da janela
                Assert.Equal(50L, Banco.Contar("SELECT count(*) FROM public.teste_limpeza_c"));   // dia da semana desmarcado
                Assert.Equal(50L, Banco.Contar("SELECT count(*) FROM public.teste_limpeza_d"));   // condição não montada: campo inexistente
                Assert.Equal(1L, Banco.Contar("SELECT count(*) " + Aviso));   // avisada uma vez, sem repetir até o fim da janela
                Assert.NotNull(Banco.Valor("SELECT dtultimaexecucao FROM manutencao.gerenciamentoservico WHERE codigoservico = 2"));
            }
            finally
            {
                Banco.Valor(Apagar);
            }
        }
    }
}

/*
 * Runs raw SQL against the ConnDB connection string to prepare and check test rows. It polls a
 * condition with a timeout and launches Repositorio.WinServices.exe under mono, so a test can wait
 * for database effects and then stop the process. Contar wraps Valor, and ExecutarPartida relies
 * on Esperar. The assembly attribute turns off xUnit parallelization, so tests that share these
 * tables and folders run one at a time.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Repositorio.Services.Tests
{
    /// <summary>SQL direto no banco de teste, para preparar e conferir as linhas de cada teste.</summary>
    public static class Banco
    {
        public static object Valor(string sql)
        {
            using (var con = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString))
            {
                con.Open();
                using (var cmd = new NpgsqlCommand(sql, con))
                {
                    var valor = cmd.ExecuteScalar();
                    // ExecuteScalar yields the first column of the first row. A SQL NULL arrives
                    // as DBNull and is mapped to null, so callers need only a plain null check.
                    return valor is DBNull ? null : valor;
                }
            }
        }

        public static long Contar(string sql)
        {
            // Convert.ToInt64 turns null into 0, so a query that returns no row or NULL counts as
            // zero.
            return Convert.ToInt64(Valor(sql));
        }

        public static bool Esperar(Func<bool> condicao, int segundos = 60)
        {
            var limite = DateTime.Now.AddSeconds(segundos);
            // The condition is evaluated at least once, even with segundos 0. After that it is
            // re-checked every 250 ms, and false is returned only once the deadline has passed
            // with the condition still false.
            while (!condicao())
            {
                if (DateTime.Now > limite) return false;
                Thread.Sleep(250);
            }
            return true;
        }

        /// <summary>Executa a partida (Repositorio.WinServices.exe) com os serviços informados até a condição valer; para com Enter.</summary>
        public static bool ExecutarPartida(string servicos, Func<bool> condicao, int segundos = 90)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Repositorio.WinServices.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + servicos)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Path.GetTempPath(), "repositorio-eventlog"); // como o README a executa
            using (var processo = Process.Start(info))
            {
                // The process is stopped whatever the outcome. A timed-out condition still sends
                // Enter and waits for exit before returning false.
                bool ok = Esperar(condicao, segundos);
                processo.StandardInput.WriteLine();
                // If the process is still running after 60 seconds, the test fails here rather
                // than returning the condition result.
                Assert.True(processo.WaitForExit(60000), "a partida não parou com Enter");
                return ok;
            }
        }
    }
}

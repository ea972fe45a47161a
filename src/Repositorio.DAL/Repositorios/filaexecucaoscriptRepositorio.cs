/*
 * Runs queued SQL scripts and turns the outcome into a retExecutaScript instead of an exception.
 */
using System;
using Repositorio.Entidades.FensaBex.FilaScripts;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class filaexecucaoscriptRepositorio : RepositorioBase<filaexecucaoscript>
    {
        public filaexecucaoscriptRepositorio() { }
        public filaexecucaoscriptRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public filaexecucaoscriptRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Executa o comando SQL do script da fila; o erro volta no retorno.</summary>
        public retExecutaScript ExecutarSQLCommand(string pSqlCommand)
        {
            // The text runs as given, with no parameters. Any exception is caught, and its message
            // is returned with erro true. Success reports OK even when no row was affected,
            // because Executar's result is ignored.
            try
            {
                Contexto.Executar(pSqlCommand);
                return new retExecutaScript { erro = false, mensagem = "OK" };
            }
            catch (Exception ex)
            {
                return new retExecutaScript { erro = true, mensagem = ex.Message };
            }
        }
    }
}

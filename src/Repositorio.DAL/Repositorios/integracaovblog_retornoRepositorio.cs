/*
 * Stores each request and response of an integration query as a new integracaovblog_retorno row,
 * numbered from a database sequence.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class integracaovblog_retornoRepositorio : RepositorioBase<integracaovblog_retorno>
    {
        public integracaovblog_retornoRepositorio() { }
        public integracaovblog_retornoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public integracaovblog_retornoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Grava o envio e o retorno de uma consulta à ZENRIVIK com a próxima sequência.</summary>
        public void IncluirZENRIVIKRetorno(integracaovblog_retorno pRetorno)
        {
            // The sequence is assigned here and replaces any value the caller set. The row is then
            // saved at once, so each call writes one row immediately.
            pRetorno.sequencia = Sequence("integracaovblog_retorno", "public");
            Adicionar(pRetorno);
            SaveAll();
        }
    }
}

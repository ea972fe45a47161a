/*
 * Repository for ocorrencia_emailconfiguracao rows. It can run arbitrary SQL text and return
 * untyped rows. Its constructors let it share a BancoContexto or take a log callback.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class ocorrencia_emailconfiguracaoRepositorio : RepositorioBase<ocorrencia_emailconfiguracao>
    {
        public ocorrencia_emailconfiguracaoRepositorio() { }
        public ocorrencia_emailconfiguracaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public ocorrencia_emailconfiguracaoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Executa o SQL configurado (parâmetros @p...) e devolve as linhas como dicionários.</summary>
        public IEnumerable<IDictionary<string, object>> dynamicListFromSql(string pSql, Dictionary<string, object> pParametros)
        {
            // The SQL text and the named parameters reach ConsultarDinamico unchanged, so the
            // caller's SQL alone decides which columns each row dictionary holds.
            return Contexto.ConsultarDinamico(pSql, pParametros);
        }
    }
}

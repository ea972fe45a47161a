/*
 * Writes ediprogramacao_log entries through the shared context.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class ediprogramacao_logRepositorio : RepositorioBase<EdiProgramacao_Log>
    {
        public ediprogramacao_logRepositorio() { }
        public ediprogramacao_logRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public ediprogramacao_logRepositorio(Action<string> pLog) : base(pLog) { }

        public void insereListaRegistroLog(IList<EdiProgramacao_Log> pLista)
        {
            // One INSERT runs per entry and only sequencia and mensagem are written. An empty list
            // does nothing, and a null one throws when the loop starts.
            foreach (var registro in pLista)
                Contexto.Executar("INSERT INTO public.ediprogramacao_log (sequencia, mensagem) VALUES (@p0, @p1)", new object[] { registro.sequencia, registro.mensagem });
        }
    }
}

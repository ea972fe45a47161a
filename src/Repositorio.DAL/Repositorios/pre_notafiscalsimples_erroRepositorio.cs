/*
 * Repository for pre_notafiscalsimples_erro rows that records validation errors of a pre-note and
 * clears them by note id. Its constructors let it share a BancoContexto or take a log callback.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class pre_notafiscalsimples_erroRepositorio : RepositorioBase<pre_notafiscalsimples_erro>
    {
        public pre_notafiscalsimples_erroRepositorio() { }
        public pre_notafiscalsimples_erroRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public pre_notafiscalsimples_erroRepositorio(Action<string> pLog) : base(pLog) { }

        public void insereErro(string pMensagem, int pIdNota, int pTipo, int pTipoRegra)
        {
            // The int pIdNota is widened to long, the type excluiErro takes for the same column.
            Contexto.Executar("INSERT INTO public.pre_notafiscalsimples_erro (idnota, mensagem, tipo, tiporegra) VALUES (@p0, @p1, @p2, @p3)",
                new object[] { (long)pIdNota, pMensagem, pTipo, pTipoRegra });
        }

        public void excluiErro(long pIdNota)
        {
            // Removes every error row of the note at once. A note with no errors leaves the table
            // unchanged.
            Contexto.Executar("DELETE FROM public.pre_notafiscalsimples_erro WHERE idnota = @p0", new object[] { pIdNota });
        }
    }
}

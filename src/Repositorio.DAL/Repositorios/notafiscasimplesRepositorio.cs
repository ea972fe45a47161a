/*
 * Repository for notafiscalsimples rows. It computes the next note sequence through the base's Get
 * filter. It also copies the results of the internal or external calculation functions onto a
 * note. Its constructors let it share a BancoContexto or take a log callback.
 */
using System;
using System.Linq;
using Repositorio.Entidades.Funcoes;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class notafiscasimplesRepositorio : RepositorioBase<notafiscalsimples>
    {
        public notafiscasimplesRepositorio() { }
        public notafiscasimplesRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public notafiscasimplesRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Próxima sequência de nota simples da unidade e diferenciador da pré-nota.</summary>
        public int buscaProximaSequencia(pre_notafiscalsimples pPreNota)
        {
            // DefaultIfEmpty(0) keeps Max from throwing when the unit has no notes yet, so the
            // first sequence is 1. An existing maximum of 41 gives 42. A null
            // diferenciadorsequencia on the pre-note is matched as 0.
            return Get(x => x.grupo == pPreNota.grupo && x.empresa == pPreNota.empresa && x.filial == pPreNota.filial && x.unidade == pPreNota.unidade &&
                x.diferenciadorsequencia == (pPreNota.diferenciadorsequencia ?? 0)).Select(x => x.sequencia).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>Km rodado, média de consumo e custo por km calculados depois da inclusão dos itens.</summary>
        public notafiscalsimples atualizaValoresAposInsercao(notafiscalsimples pNota, fnc_calcula_notaFiscalsimplesinterna pInterna, fnc_calcula_notafiscalsimplesexterna pExterna)
        {
            // The external result takes precedence for kmrodado and mediaconsumo. Either result
            // may be null, and the field ends up null when both are.
            pNota.kmrodado = pExterna?.kmrodado ?? pInterna?.kmrodado;
            pNota.mediaconsumo = pExterna?.mediaconsumo ?? pInterna?.mediaconsumo;
            // custokm comes only from the external result, so with just an internal result it is
            // set to null. The same pNota instance is mutated and returned.
            pNota.custokm = pExterna?.custokm;
            return pNota;
        }
    }
}

/*
 * Repository for moeda_cambio rows with one lookup of the latest exchange rate, built on the
 * base's Get filter. Its constructors let it share a BancoContexto or take a log callback.
 */
using System;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class moeda_cambioRepositorio : RepositorioBase<moeda_cambio>
    {
        public moeda_cambioRepositorio() { }
        public moeda_cambioRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public moeda_cambioRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Último câmbio da moeda padrão (1); 1 quando a moeda padrão não tem câmbio.</summary>
        public decimal buscaValorAtualMoedaPadrao()
        {
            // The cast to decimal? lets FirstOrDefault yield null on an empty result, so ?? 1
            // applies. Without the cast it would yield 0. Rates dated after today are ignored.
            return Get(x => x.moeda == 1 && x.data <= DateTime.Today).OrderByDescending(x => x.data).Select(x => (decimal?)x.valor).FirstOrDefault() ?? 1;
        }
    }
}

/*
 * Marks interchange identifiers as processed, with one insert serving as both the duplicate test
 * and the record.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class ediprocessadoRepositorio : RepositorioBase<ediprocessado>
    {
        public ediprocessadoRepositorio() { }
        public ediprocessadoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public ediprocessadoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Registra o identificador do intercâmbio como importado; true quando ele já estava registrado.</summary>
        public bool ediImportado(string pIdentificador)
        {
            // With ON CONFLICT DO NOTHING, a conflicting identifier inserts no row, so the count
            // is 0 and the method returns true. A new identifier inserts a row and the method
            // returns false.
            return Contexto.Executar("INSERT INTO public.ediprocessado (identificador) VALUES (@p0) ON CONFLICT DO NOTHING", new object[] { pIdentificador }) == 0;
        }
    }
}

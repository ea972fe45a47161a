/*
 * Repository for manifesto rows with one LINQ lookup built on the base's Get filter. Its
 * constructors let it share a BancoContexto or take a log callback.
 */
using System;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class manifestoRepositorio : RepositorioBase<manifesto>
    {
        public manifestoRepositorio() { }
        public manifestoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public manifestoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Motorista do último manifesto do veículo até a data.</summary>
        public string buscarMotorista(int pGrupo, int pEmpresa, string pPlaca, DateTime pData)
        {
            // Ordering newest dtemissao first makes FirstOrDefault return the driver of the latest
            // match, or null when there is none. The comparison uses the full DateTime, so a pData
            // at midnight excludes manifests issued later that same day.
            return Get(x => x.grupo == pGrupo && x.empresa == pEmpresa && x.veiculo == pPlaca && x.dtemissao <= pData)
                .OrderByDescending(x => x.dtemissao).Select(x => x.motorista).FirstOrDefault();
        }
    }
}

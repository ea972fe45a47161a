/*
 * Calls fnc_redespachocontratadoautomatico_enviaremail for one sequence number and returns every
 * resulting row, mapped by column name onto the return type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_redespachocontratadoautomatico_enviaremail : FuncaoBase
    {
        public fnc_redespachocontratadoautomatico_enviaremail() { }
        public fnc_redespachocontratadoautomatico_enviaremail(BancoContexto pContexto) : base(pContexto) { }
        public fnc_redespachocontratadoautomatico_enviaremail(Action<string> pLog) : base(pLog) { }

        /// <summary>Grava os e-mails dos redespachos gerados pelo registro automático; devolve os erros, ou vazio.</summary>
        public List<fnc_redespachocontratadoautomatico_enviaremailRetorno> Executar(long pSequencia)
        {
            // The long sequence is bound as @p0, and the call runs in whatever transaction the
            // context holds.
            return Consultar<fnc_redespachocontratadoautomatico_enviaremailRetorno>("fnc_redespachocontratadoautomatico_enviaremail", pSequencia);
        }
    }
}

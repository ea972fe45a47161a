/*
 * Repository for manifestacaodestinatario_parametro rows with no extra queries. Its constructors
 * either take a shared BancoContexto or a log callback and pass it to the base, or rely on the
 * base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class manifestacaodestinatario_parametroRepositorio : RepositorioBase<manifestacaodestinatario_parametro>
    {
        public manifestacaodestinatario_parametroRepositorio() { }
        public manifestacaodestinatario_parametroRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public manifestacaodestinatario_parametroRepositorio(Action<string> pLog) : base(pLog) { }
    }
}

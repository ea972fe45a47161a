using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class auditoriadetalhe_controleRepositorio : RepositorioBase<auditoriadetalhe_controle>
    {
        public auditoriadetalhe_controleRepositorio() { }
        public auditoriadetalhe_controleRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public auditoriadetalhe_controleRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Nova versão do sistema: garante a estrutura de auditoria e marca as tabelas auditadas para refazer os seus objetos.</summary>
        public void AtualizarEstruturaTabela()
        {
            Contexto.Executar("SELECT fnc_schema_auditoria()");
            Contexto.Executar("UPDATE autoria.auditoriadetalhe_controle SET modificado = true WHERE ativo");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_conhecimento_importarxml_gerarcteFuncao : FuncaoBase
    {
        public fnc_conhecimento_importarxml_gerarcteFuncao() { }
        public fnc_conhecimento_importarxml_gerarcteFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_conhecimento_importarxml_gerarcteFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Gera o CT-e do XML importado de chave informada na unidade e usuário da configuração; devolve as chaves do CT-e ou o erro.</summary>
        public fnc_conhecimento_importarxml_gerarcte Executar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pUsuarioEmissor, string pChaveAcesso, int pIdConfiguracao)
        {
            return Consultar<fnc_conhecimento_importarxml_gerarcte>("fnc_conhecimento_importarxml_gerarcte", pGrupo, pEmpresa, pFilial, pUnidade, pUsuarioEmissor, pChaveAcesso, pIdConfiguracao).FirstOrDefault();
        }
    }
}

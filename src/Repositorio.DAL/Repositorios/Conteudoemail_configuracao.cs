/*
 * Reads e-mail templates by document type and purpose, then fills either the body or the subject
 * through the database function fnc_conteudoemail_substituirvariaveis. Both public substitution
 * methods first look up the template with BuscarPorTipoDocumentoFinalidade, then pass the chosen
 * text and the document keys to the private SubstituiVariaveis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;

namespace Repositorio.DAL.Repositorios
{
    /// <summary>Modelos de e-mail do banco (conteudoemail_configuracao) e a troca das suas variáveis pelos campos do documento.</summary>
    public class Conteudoemail_configuracao : RepositorioBase<Entidades.Repositorios.Conteudoemail_configuracao>
    {
        public Conteudoemail_configuracao() { }
        public Conteudoemail_configuracao(BancoContexto pContexto) : base(pContexto) { }
        public Conteudoemail_configuracao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// The filter combines the two keys with AND, so both must match. If no template matches,
        /// the sequence is empty.
        /// </summary>
        public IEnumerable<Entidades.Repositorios.Conteudoemail_configuracao> BuscarPorTipoDocumentoFinalidade(int pTipoDocumento, int pFinalidade)
        {
            return Get(x => x.tipodocumento == pTipoDocumento && x.idconteudoemailfinalidade == pFinalidade);
        }

        /// <summary>
        /// Fills the conteudoemail field of the template. When several templates match, only the
        /// first one Get returns is used. When none matches, the ?. operator makes the text null.
        /// </summary>
        public string SubstituiVariaveisConteudo(int pTipoDocumento, int pFinalidade, int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, int? pDiferenciadorNumero,
            int? pSerie, int? pNumero, string pCnpjCpfCodigoEmissor)
        {
            return SubstituiVariaveis(BuscarPorTipoDocumentoFinalidade(pTipoDocumento, pFinalidade).FirstOrDefault()?.conteudoemail, pTipoDocumento, pGrupo, pEmpresa,
                pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero, pCnpjCpfCodigoEmissor);
        }

        /// <summary>
        /// Works the same way as SubstituiVariaveisConteudo but reads the assunto field, so the
        /// body and the subject each need their own lookup query.
        /// </summary>
        public string SubstituiVariaveisAssunto(int pTipoDocumento, int pFinalidade, int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, int? pDiferenciadorNumero,
            int? pSerie, int? pNumero, string pCnpjCpfCodigoEmissor)
        {
            return SubstituiVariaveis(BuscarPorTipoDocumentoFinalidade(pTipoDocumento, pFinalidade).FirstOrDefault()?.assunto, pTipoDocumento, pGrupo, pEmpresa,
                pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero, pCnpjCpfCodigoEmissor);
        }

        /// <summary>Troca cada {coluna} do texto pelo valor da coluna do documento (fnc_conteudoemail_substituirvariaveis).</summary>
        private string SubstituiVariaveis(string pTexto, int pTipoDocumento, int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, int? pDiferenciadorNumero,
            int? pSerie, int? pNumero, string pCnpjCpfCodigoEmissor)
        {
            // The ten values bind in order to @p0 through @p9. A missing template's null text
            // becomes an empty string before the call, so the function always receives a non-null
            // text argument. Convert.ToString then turns a null scalar into an empty string.
            return Convert.ToString(Contexto.ExecutarEscalar("SELECT fnc_conteudoemail_substituirvariaveis(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                new object[] { pTexto ?? "", pTipoDocumento, pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero, pCnpjCpfCodigoEmissor }));
        }
    }
}

/*
 * Calls fnc_exportacaoarquivo_processar_retornows with an export ID and a return-file ID, and
 * keeps only the first result row.
 */
using System;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_exportacaoarquivo_processar_retornowsFuncao : FuncaoBase
    {
        public fnc_exportacaoarquivo_processar_retornowsFuncao() { }
        public fnc_exportacaoarquivo_processar_retornowsFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_exportacaoarquivo_processar_retornowsFuncao(Action<string> pLog) : base(pLog) { }

        public fnc_exportacaoarquivo_processar_retornows Executar(long pIdExportacaoArquivo, long pIdArquivoRetorno)
        {
            return Consultar<fnc_exportacaoarquivo_processar_retornows>("fnc_exportacaoarquivo_processar_retornows", pIdExportacaoArquivo, pIdArquivoRetorno).FirstOrDefault();
        }
    }
}

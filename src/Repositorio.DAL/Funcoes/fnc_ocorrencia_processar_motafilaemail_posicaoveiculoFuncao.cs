/*
 * Reads one text value from the database function
 * fnc_ocorrencia_processar_motafilaemail_posicaoveiculo, given the id of an item in the e-mail
 * queue. The call runs as a scalar SELECT on the inherited Contexto.
 */
using System;
using System.Linq;
using Repositorio.DAL.Contexto;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_ocorrencia_processar_motafilaemail_posicaoveiculoFuncao : FuncaoBase
    {
        public fnc_ocorrencia_processar_motafilaemail_posicaoveiculoFuncao() { }
        public fnc_ocorrencia_processar_motafilaemail_posicaoveiculoFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_ocorrencia_processar_motafilaemail_posicaoveiculoFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Conteúdo do e-mail do item da fila de ocorrência.</summary>
        public string Executar(long pIdOcorrenciaFilaEmail)
        {
            // The id binds positionally to @p0. The as string cast yields null when the scalar is
            // anything other than a string, for example a database null, so callers must allow for
            // null.
            return Contexto.ExecutarEscalar("SELECT fnc_ocorrencia_processar_motafilaemail_posicaoveiculo(@p0)", new object[] { pIdOcorrenciaFilaEmail }) as string;
        }
    }
}

using System;
using System.Xml.Serialization;

using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using Repositorio.DAL.Repositorios;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        #region Métodos Compartilhados

        /// <summary>
        /// Atualiza a quantidade de tentativas de transmissão, gravando log de aviso se o lote não puder ser atualizado
        /// </summary>
        /// <param name="pErro">True: Ocorreu algum erro no processamento false: transmissão realizada com sucesso</param>
        /// <param name="pTransacao">Transação em uso</param>
        /// <param name="plog">Log para gravação dos avisos</param>
        /// <param name="pDocEleLote">Lote que este sendo processado</param>
        /// <param name="docEleLoteDoc">Lote relacionado ao documento</param>
        private void RegistraQtdDeTentativas(bool pErro, Transacao pTransacao, LogIncluir plog, documentoeletronicolote pDocEleLote = null, documentoeletronicolote_documento docEleLoteDoc = null)
        {
            // False means the transmission succeeded and nothing is written.
            if (pErro)
            {
                documentoeletronicolote lDocEleLote = new documentoeletronicolote();
                try
                {
                    using (documentoeletronicoloteRepositorio lRepositorio = new documentoeletronicoloteRepositorio(pTransacao.getContext()))
                    {
                        // docEleLoteDoc takes precedence over pDocEleLote, so at least one of the
                        // two must be given. Key order is grupo, empresa, uf, tipodocumento,
                        // numerolote. numerolote goes through Convert.ToInt32, which throws for a
                        // value out of int range. That lands in the catch below.
                        if (docEleLoteDoc != null)
                        {
                            lDocEleLote = lRepositorio.Find(new object[] { docEleLoteDoc.grupo, docEleLoteDoc.empresa, docEleLoteDoc.uf, docEleLoteDoc.tipodocumento, Convert.ToInt32(docEleLoteDoc.numerolote) });
                        }
                        else
                        {
                            lDocEleLote = lRepositorio.Find(new object[] { pDocEleLote.grupo, pDocEleLote.empresa, pDocEleLote.uf, pDocEleLote.tipodocumento, Convert.ToInt32(pDocEleLote.numerolote) });
                        }

                        if (lDocEleLote != null)
                        {
                            // Adds exactly one per failed call and writes only this column.
                            lDocEleLote.qtdtentativatransmissao = lDocEleLote.qtdtentativatransmissao + 1;
                            lRepositorio.Atualizar(lDocEleLote, new string[] { "qtdtentativatransmissao" });
                            lRepositorio.SaveAll();
                        }
                    }
                }
                catch (Exception)
                {
                    // Tratamento para caso o relacionameto com o lote por algum motivo não tenha funcionado
                    if (docEleLoteDoc != null)
                    {
                        // The method name in the log tells which caller's data was used:
                        // SincronizarLoteDocumento for a document link, processarLote for a lot.
                        plog.GravarLog(enuTipoLog.Warning, ToString() + ".SincronizarLoteDocumento", "", null, 158, docEleLoteDoc.grupo, docEleLoteDoc.empresa, docEleLoteDoc.filialdocumento, docEleLoteDoc.unidadedocumento, null, docEleLoteDoc.tipodocumento, docEleLoteDoc.numerolote, docEleLoteDoc.uf, null);
                    }
                    else
                    {
                        plog.GravarLog(enuTipoLog.Warning, ToString() + ".processarLote", "", null, 158, pDocEleLote.grupo, pDocEleLote.empresa,
                            pDocEleLote.filial, pDocEleLote.unidade, null, pDocEleLote.tipodocumento, pDocEleLote.numerolote, pDocEleLote.uf, null);
                    }
                }
            }
        }
        #endregion
    }
}

namespace Repositorio.Services.ProcessamentoDocumentoEletronico.Enum
{
    /// <summary>Situação do lote de documentos eletrônicos depois do envio ao EDIWS (documentoeletronicolote.situacao).</summary>
    public enum SituacaoLote
    {
        /// <summary>
        /// Only declared value; stored as 2 in the situacao column.
        /// </summary>
        EnviadoSucesso = 2
    }
}

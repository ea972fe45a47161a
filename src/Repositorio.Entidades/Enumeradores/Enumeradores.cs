namespace Repositorio.Entidades.Enumeradores
{
    /// <summary>Tipo de geração da exportação de documento (geraedi).</summary>
    public enum enuExportacaoEDITipoGeracao { EDI = 1 }

    public enum enuLoteExportacaoEDIOrigem { BANCO = 1 }

    public enum enuLoteExportacaoEDITipoGeracao { EDI = 1 }

    public enum enuLoteExportacaoEDISituacao { EDITADA = 1 }

    /// <summary>Como o arquivo de uma exportação de documento é gerado (tipoexportacao).</summary>
    public enum enuExportacaoDocumentoTipoExportacao { RELATORIO = 1, LATROMI = 2, CAQUEDI = 3 }
}

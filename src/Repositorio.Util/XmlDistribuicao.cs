namespace Repositorio.Util
{
    /// <summary>Situação do item da fila de distribuição de XML (filaxmldistribuicao.situacao) e da sua cópia do PDF (situacaopdf).</summary>
    public enum enumSituacaoFilaXmlDistribuicao { Pendente = 1, Sucesso = 2, Erro = 3, Forcado = 4 }

    /// <summary>Situação de cada envio do item (situacaoenviodiretorio, situacaoenvioftp); EmProcessamento = a definir pelos parâmetros do serviço.</summary>
    public enum enumSituacaoEnvioFilaXmlDistribuicao { Pendente = 1, EmProcessamento = 2, EnviadoSucesso = 3, Erro = 4, Desabilitado = 5 }

    /// <summary>XML do item da fila: o do documento ou o do seu cancelamento (filaxmldistribuicao.tipo).</summary>
    public enum enumtipoFilaXmlDistribuicao { Emissao = 1, Cancelamento = 2 }

    /// <summary>Composição da fatura (fatura.composicao): o rascunho não tem PDF.</summary>
    public enum enuFaturaComposicao { Rascunho = 1 }
}

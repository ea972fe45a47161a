namespace Repositorio.Entidades.Funcoes
{
    /// <summary>Retorno da geração dos e-mails dos redespachos de um registro automático: vazio, ou o erro.</summary>
    public class fnc_redespachocontratadoautomatico_enviaremailRetorno
    {
        /// <summary>
        /// Named after the function, since PostgreSQL names a scalar function's result column this
        /// way.
        /// </summary>
        public string fnc_redespachocontratadoautomatico_enviaremail { get; set; }
    }
}

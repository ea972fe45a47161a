namespace Repositorio.Entidades.Funcoes
{
    /// <summary>Retorno da geração do e-mail de um redespacho contratado: vazio, ou o erro.</summary>
    public class fnc_redespachocontratado_enviaremailRetorno
    {
        /// <summary>
        /// Named after the function, since PostgreSQL names a scalar function's result column this
        /// way.
        /// </summary>
        public string fnc_redespachocontratado_enviaremail { get; set; }
    }
}

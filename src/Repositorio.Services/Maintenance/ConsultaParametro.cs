/*
 * Reads and registers per-service configuration parameters stored in
 * gerenciamentoservico_parametro and its list table, and runs a few maintenance routines against
 * the database. Each operation that touches the database builds its repository or function object
 * over the context given to the constructor or, when none was given, with that object's
 * parameterless constructor, and disposes it when done. SetAtualizarInformacoesServico sets an
 * instance flag that later RetornaValor and RetornaValorLista calls read. While the flag is true,
 * an existing parameter row has its descriptive columns overwritten with the arguments of each
 * call; otherwise only missing rows are written. A missing parameter is inserted with the supplied
 * default, so the first read of a name creates its row.
 */
#region Using
using System;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Repositorios;
using Repositorio.DAL.Repositorios;
using System.Configuration;
using System.Collections.Generic;
using Repositorio.DAL.Funcoes;
#endregion Using

namespace Repositorio.Services.Maintenance
{
    /// <summary>
    /// Inheriting lets the nested enums, such as enuFormatoCampo, be named without the Enums
    /// prefix.
    /// </summary>
    public class ConsultaParametro : Enums
    {
        #region Definição de Atributos
        /// <summary>
        /// Optional context supplied by the caller; when it is null each operation creates its
        /// data-access objects with their parameterless constructors, otherwise all of them are
        /// built over this one context.
        /// </summary>
        private BancoContexto ctxExterno;
        /// <summary>
        /// Starts false and only SetAtualizarInformacoesServico changes it, so that method must run
        /// before RetornaValor or RetornaValorLista for the refresh of existing rows to happen.
        /// </summary>
        private bool bAtualizarInformacoesServico = false;
        #endregion Definição de Atributos

        #region Construtor 01
        /// <summary>
        /// A call written as new ConsultaParametro() binds here rather than to the constructor with
        /// the optional argument; both leave ctxExterno null.
        /// </summary>
        public ConsultaParametro()
        {

        }
        #endregion Construtor 01

        #region Construtor 02
        /// <summary>
        /// Every repository and function object created later by this instance receives this
        /// context, so their reads and writes go through the caller's context.
        /// </summary>
        public ConsultaParametro(BancoContexto pctxExterno = null)
        {
            ctxExterno = pctxExterno;
        }
        #endregion Construtor 02

        #region Sessão de Métodos

        #region Definir Comportamento Atualizar Descricao
        /// <summary>
        /// Stores the flag for later reads and, only when it is true, deletes each listed parameter
        /// name of pCodigoServico that exists, then sets that service's AtualizarInformacoesServico
        /// parameter to "false". With a false flag the method returns without touching the
        /// database, even if pParametroRemover holds names.
        /// </summary>
        public void SetAtualizarInformacoesServico(int pCodigoServico, bool pAtualizarInformacoesServico, List<string> pParametroRemover = null)
        {
            bAtualizarInformacoesServico = pAtualizarInformacoesServico;

            if (bAtualizarInformacoesServico)
            {
                try
                {
                    gerenciamentoservico_parametroRepositorio _gerenciamentoservico_parametroRepositorio = null;
                    
                    if(ctxExterno == null)
                    {
                        _gerenciamentoservico_parametroRepositorio = new gerenciamentoservico_parametroRepositorio();
                    }
                    else
                    {
                        _gerenciamentoservico_parametroRepositorio = new gerenciamentoservico_parametroRepositorio(ctxExterno);
                    }

                    gerenciamentoservico_parametro _gerenciamentoservico_parametro;

                    #region Remover os Parametros passados pelo Método
                    // A null list skips removal; a name whose Find yields null has no row for this
                    // service and is passed over.
                    if (pParametroRemover != null)
                    {
                        foreach (var item in pParametroRemover)
                        {
                            if(_gerenciamentoservico_parametroRepositorio.Find(pCodigoServico, item) != null)
                            {
                                _gerenciamentoservico_parametroRepositorio.Excluir(x => x.codigoservico == pCodigoServico && x.nomeparametro == item);
                                // Saves once per deleted name rather than once after the loop.
                                _gerenciamentoservico_parametroRepositorio.SaveAll();
                            }
                        }
                        
                    }
                    #endregion Remover os Parametros passados pelo Método

                    // Only valorparametro is written back, and only when the row exists; a service
                    // without an AtualizarInformacoesServico row is left unchanged.
                    _gerenciamentoservico_parametro = _gerenciamentoservico_parametroRepositorio.Find(pCodigoServico, "AtualizarInformacoesServico");

                    if (_gerenciamentoservico_parametro != null)
                    {
                        _gerenciamentoservico_parametro.valorparametro = "false";
                        _gerenciamentoservico_parametroRepositorio.Atualizar(_gerenciamentoservico_parametro, new string[] { "valorparametro" });
                        _gerenciamentoservico_parametroRepositorio.SaveAll();
                    }
                    _gerenciamentoservico_parametroRepositorio.Dispose();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        #endregion Definir Comportamento Atualizar Descricao

        #region Verificar Schema de Manutencao
        /// <summary>
        /// Runs the database routine fnc_schema_manutencao with no arguments; the function object
        /// is disposed in finally, so it is released whether the call succeeds or throws.
        /// </summary>
        public void VerificarSchemaManutencao()
        {
            fnc_schema_manutencaoFuncao _fnc_schema_manutencaoFuncao = null;

            try
            {
                if(ctxExterno == null)
                {
                    _fnc_schema_manutencaoFuncao = new fnc_schema_manutencaoFuncao();
                }
                else
                {
                    _fnc_schema_manutencaoFuncao = new fnc_schema_manutencaoFuncao(ctxExterno);
                }
                

                _fnc_schema_manutencaoFuncao.ExecuteProc("fnc_schema_manutencao");

            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _fnc_schema_manutencaoFuncao.Dispose();
            }
        }
        #endregion Verificar Schema de Manutencao

        #region Ação Primeira Execução
        /// <summary>
        /// When pPrimeiraExecucao is true, runs fnc_acao_servico for the service and then sets its
        /// primeiraExecucao parameter to "false"; afterwards, in every case, copies the "versao"
        /// app setting into the service's gerenciamentoservico row. Exceptions from the first part
        /// reach the caller; exceptions from the version update do not.
        /// </summary>
        public void AcaoPrimeiraExecucao(int pCodigoServico, bool pPrimeiraExecucao)
        {
            if (pPrimeiraExecucao)
            {
                fnc_schema_manutencaoFuncao _fnc_schema_manutencaoFuncao = null;
                gerenciamentoservico_parametroRepositorio _gerenciamentoservico_parametroRepositorio = null;

                try
                {
                    if(ctxExterno == null)
                    {
                        _fnc_schema_manutencaoFuncao = new fnc_schema_manutencaoFuncao();
                    }
                    else
                    {
                        _fnc_schema_manutencaoFuncao = new fnc_schema_manutencaoFuncao(ctxExterno);
                    }
                    

                    // Runs before the parameter is reset, so if this routine throws,
                    // primeiraExecucao keeps its stored value. The code goes as its decimal text,
                    // e.g. service 9 is passed as "9".
                    _fnc_schema_manutencaoFuncao.ExecuteProc("fnc_acao_servico", pCodigoServico.ToString());


                    if(ctxExterno == null)
                    {
                        _gerenciamentoservico_parametroRepositorio = new gerenciamentoservico_parametroRepositorio();
                    }
                    else
                    {
                        _gerenciamentoservico_parametroRepositorio = new gerenciamentoservico_parametroRepositorio(ctxExterno);
                    }
                    

                    gerenciamentoservico_parametro _gerenciamentoservico_parametro = _gerenciamentoservico_parametroRepositorio.Find(pCodigoServico, "primeiraExecucao");
                    _gerenciamentoservico_parametro.valorparametro = "false";
                    // Atualizar is called here without a column list, unlike the other updates in
                    // this class.
                    _gerenciamentoservico_parametroRepositorio.Atualizar(_gerenciamentoservico_parametro);
                    _gerenciamentoservico_parametroRepositorio.SaveAll();

                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    _fnc_schema_manutencaoFuncao.Dispose();
                    _gerenciamentoservico_parametroRepositorio.Dispose();
                }
            }

            #region Atualizar Versão em gerenciamentoservico
            // This outer catch is empty and takes every exception from the inner block, the
            // rethrown one included, so a failed version update never stops the method.
            try
            {
                gerenciamentoservicoRepositorio _gerenciamentoservicoRepositorio = null;

                try
                {
                    if (ctxExterno == null)
                    {
                        _gerenciamentoservicoRepositorio = new gerenciamentoservicoRepositorio();
                    }
                    else
                    {
                        _gerenciamentoservicoRepositorio = new gerenciamentoservicoRepositorio(ctxExterno);
                    }

                    gerenciamentoservico _gerenciamentoservico = _gerenciamentoservicoRepositorio.Find(pCodigoServico);
                    // AppSettings returns null for a missing "versao" key and ToString on it then
                    // throws; the outer catch absorbs that, so nothing is saved.
                    _gerenciamentoservico.versao = ConfigurationManager.AppSettings["versao"].ToString();

                    // An empty version is assigned to the entity but never saved, because
                    // Atualizar and SaveAll run only for a non-empty value.
                    if (!String.IsNullOrEmpty(_gerenciamentoservico.versao))
                    {
                        _gerenciamentoservicoRepositorio.Atualizar(_gerenciamentoservico, new string[] { "versao" });
                        _gerenciamentoservicoRepositorio.SaveAll();
                    }

                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    _gerenciamentoservicoRepositorio.Dispose();
                }
            } 
            catch
            {

            }
            #endregion Atualizar Versão em gerenciamentoservico
        }
        #endregion Ação Primeira Execução

        #region Atualizar Data Última Execução
        /// <summary>
        /// Passes the service code and the optional timestamp, null included, to the update
        /// function. The outer catch is empty and wraps everything, including creating and
        /// disposing the function object, so the caller never receives an exception from this
        /// method.
        /// </summary>
        public void AtualizarDataUltimaExecucao(int pCodigoServico, DateTime? pDataUltimaExecucao = null)
        {
            try
            {
                fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao _fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao = null;

                try
                {
                    if(ctxExterno == null)
                    {
                        _fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao = new fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao();
                    }
                    else
                    {
                        _fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao = new fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(ctxExterno);
                    }
                    
                    _fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao.Executar(pCodigoServico, pDataUltimaExecucao);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    _fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao.Dispose();
                }
            }
            catch
            {
            }
        }
        #endregion Atualizar Data Última Execução

        #region Retorna Valor Serviço
        /// <summary>
        /// The three shorter overloads only supply defaults (Visivel true, Agrupador null) and
        /// forward to the full overload below, keeping Ordenacao as given.
        /// </summary>
        public object RetornaValor(int nCodigoServico, enuFormatoCampo FormatoCampo, string NomeParametro, string DescricaoParametro, string ValorPadrao, int Ordenacao = 0)
        {
            return RetornaValor(nCodigoServico, FormatoCampo, NomeParametro, DescricaoParametro, ValorPadrao, true, null, Ordenacao);
        }

        public object RetornaValor(int nCodigoServico, enuFormatoCampo FormatoCampo, string NomeParametro, string DescricaoParametro, string ValorPadrao, bool Visivel, int Ordenacao = 0)
        {
            return RetornaValor(nCodigoServico, FormatoCampo, NomeParametro, DescricaoParametro, ValorPadrao, Visivel, null, Ordenacao);
        }

        public object RetornaValor(int nCodigoServico, enuFormatoCampo FormatoCampo, string NomeParametro, string DescricaoParametro, string ValorPadrao, string Agrupador, int Ordenacao = 0)
        {
            return RetornaValor(nCodigoServico, FormatoCampo, NomeParametro, DescricaoParametro, ValorPadrao, true, Agrupador, Ordenacao);
        }

        /// <summary>
        /// Looks up the row for the service and name. If absent, inserts it with ValorPadrao and
        /// returns that default; otherwise returns the stored value, first refreshing description,
        /// format, visibility, group and order when bAtualizarInformacoesServico is set. The stored
        /// value of an existing row is never changed here, and the string is then converted
        /// according to FormatoCampo.
        /// </summary>
        public object RetornaValor(int nCodigoServico, enuFormatoCampo FormatoCampo, string NomeParametro, string DescricaoParametro, string ValorPadrao, bool Visivel, string Agrupador, int Ordenacao = 0)
        {
            // Returned unchanged, as a plain object, only when FormatoCampo matches none of the
            // cases below.
            object ret = new object();

            string strValor;
            gerenciamentoservico_parametroRepositorio _gerenciamentoservico_parametroRepositorio = null;



            try
            {
                if(ctxExterno == null)
                {
                    _gerenciamentoservico_parametroRepositorio = new gerenciamentoservico_parametroRepositorio();
                }
                else
                {
                    _gerenciamentoservico_parametroRepositorio = new gerenciamentoservico_parametroRepositorio(ctxExterno);
                }
                

                // FirstOrDefault keeps the first match if several rows share the same service and
                // name.
                gerenciamentoservico_parametro parametro = _gerenciamentoservico_parametroRepositorio.Get(x => x.codigoservico == nCodigoServico && x.nomeparametro == NomeParametro).FirstOrDefault();

                if (parametro == null)
                {
                    // Scalar parameters are stored with lista 2, list parameters from
                    // RetornaValorLista with lista 1; visivel stores true as 1 and false as 2.
                    _gerenciamentoservico_parametroRepositorio.Adicionar(new gerenciamentoservico_parametro
                    {
                        codigoservico = nCodigoServico,
                        nomeparametro = NomeParametro,
                        descricaoparametro = DescricaoParametro,
                        formatoparametro = (int)FormatoCampo,
                        valorparametro = ValorPadrao,
                        lista = 2,
                        visivel = Visivel ? 1 : 2,
                        agrupador = Agrupador,
                        ordenacao = Ordenacao
                    });

                    _gerenciamentoservico_parametroRepositorio.SaveAll();

                    // The default just inserted is returned without rereading the row.
                    strValor = ValorPadrao;
                }
                else
                {
                    // valorparametro is not among the refreshed columns, so a value edited in the
                    // database survives every call, whatever default is passed.
                    if(bAtualizarInformacoesServico)
                    {
                        parametro.descricaoparametro = DescricaoParametro;
                        parametro.formatoparametro = (int)FormatoCampo;
                        parametro.visivel = Visivel ? 1 : 2;
                        parametro.agrupador = Agrupador;
                        parametro.ordenacao = Ordenacao;

                        _gerenciamentoservico_parametroRepositorio.Atualizar(parametro, new string[] {"descricaoparametro", "formatoparametro", "visivel", "agrupador", "ordenacao"});
                        _gerenciamentoservico_parametroRepositorio.SaveAll();
                    }

                    strValor = parametro.valorparametro;
                }

                // For example, Integer with the stored text "30" returns a boxed int 30. Numeric
                // and DateTime parse with the current culture; text that does not parse throws
                // FormatException, and a value too large for Int32 throws OverflowException, both
                // rethrown to the caller. A null string gives null, 0, false or DateTime.MinValue
                // depending on the case.
                switch (FormatoCampo)
                {
                    case enuFormatoCampo.Varchar:
                        ret = Convert.ToString(strValor);
                        break;

                    case enuFormatoCampo.Integer:
                        ret = Convert.ToInt32(strValor);
                        break;
                    case enuFormatoCampo.Boolean:
                        ret = Convert.ToBoolean(strValor);
                        break;
                    case enuFormatoCampo.Numeric:
                        ret = Convert.ToDecimal(strValor);
                        break;
                    case enuFormatoCampo.DateTime:
                        ret = Convert.ToDateTime(strValor);
                        break;

                    case enuFormatoCampo.BigInt:
                        ret = Convert.ToInt64(strValor);
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // In finally, so the repository is released on success and on failure.
                _gerenciamentoservico_parametroRepositorio.Dispose();
            }

            return ret;
        }
        #endregion Retorna Valor Serviço

        #region Retorna Valor Lista Serviço
        /// <summary>
        /// Like RetornaValor, the shorter overloads fill Visivel true and Agrupador null and
        /// forward to the full overload.
        /// </summary>
        public List<object> RetornaValorLista(int nCodigoServico, enuFormatoCampo FormatoCampo, string NomeParametro, string DescricaoParametro, string ValorPadrao)
        {
            return RetornaValorLista(nCodigoServico, FormatoCampo, NomeParametro, DescricaoParametro, ValorPadrao, true, null);
        }

        public List<object> RetornaValorLista(int nCodigoServico, enuFormatoCampo FormatoCampo, string NomeParametro, string DescricaoParametro, string ValorPadrao, bool Visivel)
        {
            return RetornaValorLista(nCodigoServico, FormatoCampo, NomeParametro, DescricaoParametro, ValorPadrao, Visivel, null);
        }

        public List<object> RetornaValorLista(int nCodigoServico, enuFormatoCampo FormatoCampo, string NomeParametro, string DescricaoParametro, string ValorPadrao, string Agrupador)
        {
            return RetornaValorLista(nCodigoServico, FormatoCampo, NomeParametro, DescricaoParametro, ValorPadrao, true, Agrupador);
        }

        /// <summary>
        /// Makes sure a list parameter exists and returns all its items converted according to
        /// FormatoCampo. The first call inserts the header row and one item holding ValorPadrao, so
        /// it returns a one-element list; later calls return whatever items are stored for the
        /// service and name, which may be none.
        /// </summary>
        public List<object> RetornaValorLista(int nCodigoServico, enuFormatoCampo FormatoCampo, string NomeParametro, string DescricaoParametro, string ValorPadrao, bool Visivel, string Agrupador) 
        {
            List<object> ret = new List<object>();

            gerenciamentoservico_parametroRepositorio _gerenciamentoservico_parametroRepositorio = null;
            gerenciamentoservico_parametro_listaRepositorio _gerenciamentoservico_parametro_listaRepositorio = null;

            try
            {
                _gerenciamentoservico_parametroRepositorio = (ctxExterno == null) ? new gerenciamentoservico_parametroRepositorio() : new gerenciamentoservico_parametroRepositorio(ctxExterno);
                // When ctxExterno is given, both repositories are built over that same context.
                _gerenciamentoservico_parametro_listaRepositorio = (ctxExterno == null) ? new gerenciamentoservico_parametro_listaRepositorio() : new gerenciamentoservico_parametro_listaRepositorio(ctxExterno);

                gerenciamentoservico_parametro _gerenciamentoservico_parametro = _gerenciamentoservico_parametroRepositorio.Get(x => x.codigoservico == nCodigoServico && x.nomeparametro == NomeParametro).FirstOrDefault();

                if (_gerenciamentoservico_parametro == null)
                {
                    // The header row gets no valorparametro or ordenacao; the default value goes
                    // to the list table instead.
                    _gerenciamentoservico_parametroRepositorio.Adicionar(new gerenciamentoservico_parametro
                    {
                        codigoservico = nCodigoServico,
                        nomeparametro = NomeParametro,
                        descricaoparametro = DescricaoParametro,
                        formatoparametro = (int)FormatoCampo,
                        lista = 1,
                        visivel = Visivel ? 1 : 2,
                        agrupador = Agrupador
                    });

                    // The header is saved before the item is added through the second repository.
                    _gerenciamentoservico_parametroRepositorio.SaveAll();

                    _gerenciamentoservico_parametro_listaRepositorio.Adicionar(new gerenciamentoservico_parametro_lista
                    {
                        codigoservico = nCodigoServico,
                        nomeparametro = NomeParametro,
                        valorparametro = ValorPadrao
                    });

                    _gerenciamentoservico_parametro_listaRepositorio.SaveAll();
                }
                else
                {
                    // Same refresh as in RetornaValor except ordenacao, which this method never
                    // sets.
                    if(bAtualizarInformacoesServico)
                    {
                        _gerenciamentoservico_parametro.descricaoparametro = DescricaoParametro;
                        _gerenciamentoservico_parametro.formatoparametro = (int)FormatoCampo;
                        _gerenciamentoservico_parametro.visivel = (Visivel) ? 1 : 2;
                        _gerenciamentoservico_parametro.agrupador = Agrupador;

                        _gerenciamentoservico_parametroRepositorio.Atualizar(_gerenciamentoservico_parametro, new string[] { "descricaoparametro", "formatoparametro", "visivel", "agrupador" });
                        _gerenciamentoservico_parametroRepositorio.SaveAll();
                    }
                }

                 // Items are read after any insert, so a newly added default is included; they
                 // come back in the order Get yields them.
                 foreach (var item in _gerenciamentoservico_parametro_listaRepositorio.Get(x => x.codigoservico == nCodigoServico && x.nomeparametro == NomeParametro))
                {
                    // Each item is converted as in RetornaValor; when FormatoCampo matches no
                    // case, the item is left out of the result.
                    switch (FormatoCampo)
                    {
                        case enuFormatoCampo.Varchar:
                            ret.Add(Convert.ToString(item.valorparametro));
                            break;

                        case enuFormatoCampo.Integer:
                            ret.Add(Convert.ToInt32(item.valorparametro));
                            break;
                        case enuFormatoCampo.Boolean:
                            ret.Add(Convert.ToBoolean(item.valorparametro));
                            break;
                        case enuFormatoCampo.Numeric:
                            ret.Add(Convert.ToDecimal(item.valorparametro));
                            break;
                        case enuFormatoCampo.DateTime:
                            ret.Add(Convert.ToDateTime(item.valorparametro));
                            break;
                        case enuFormatoCampo.BigInt:
                            ret.Add(Convert.ToInt64(item.valorparametro));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                _gerenciamentoservico_parametroRepositorio.Dispose();
                _gerenciamentoservico_parametro_listaRepositorio.Dispose();
            }

            return ret;
        }
        #endregion Retorna Valor Lista Serviço        

        #endregion Sessão de Métodos
    }
}

/*
 * Runs one scheduling pass of the electronic-document service inside a Transacao. It creates a
 * database log, loads or periodically reloads the system parameters into ParametroSistema, runs a
 * database function with the service code, and stores the web-service root in cUrlWebService with
 * a trailing "/". It then checks a fixed series of parameter flags. For each enabled process whose
 * key is not yet in ControleExecucaoThread, it starts a dedicated thread for that process's
 * routine and records a ControleEmissao entry for it. ParametroSistema, its load time and
 * ControleExecucaoThread are instance state kept between calls, so a later call reuses the loaded
 * parameters and skips any key already listed.
 */
using Repositorio.DAL.Contexto;
using Repositorio.Entidades;
using System;
using System.Linq;
using System.Threading;
using Repositorio.DAL.Funcoes;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Services.Maintenance;
using Repositorio.Util;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        /// <summary>
        /// Each call makes a single pass and returns without waiting for the threads it starts.
        /// Anything thrown outside the inner parameter block ends up in the outer catch at the
        /// bottom.
        /// </summary>
        public void ExecutarProcedimento()
        {
            try
            {
                // The transaction's context is shared by the log, the parameter load and the
                // database function call, and it is disposed when this block ends. The worker
                // delegates below capture only this instance, not tr, so the threads they start
                // can keep running after disposal.
                using (Transacao tr = new Transacao())
                {
                    // Declared before the inner try so that the catch and the dispatch code after
                    // it can still write to the same log.
                    LogIncluir dbloglocal = null;
                    try
                    {
                        // Binds the log to service code Ava_E and to this call's transaction
                        // context.
                        dbloglocal = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, tr.getContext());
                        // Hands the log's GravaLog method to the transaction as its procedure log,
                        // which is only possible once dbloglocal has been created on the line
                        // above.
                        tr.SetProcedureLog(dbloglocal.GravaLog);
                        // First pass: nothing is loaded yet, so the parameters are built from the
                        // database and the load time is stamped. Later passes take the else
                        // branch.
                        if (ParametroSistema == null)
                        {
                            ParametroSistema = new Maintenance.Ava_E(EventoWindowsLog, EventoWindowsFonte, tr.getContext());
                            dtHoraCarregamentoParametro = DateTime.Now;
                        }
                        else
                        {
                            var culture = new System.Globalization.CultureInfo("pt-BR");

                            // Age of the loaded parameters, measured against the last successful
                            // load or reload.
                            TimeSpan diferencaHoraCarregamento = DateTime.Now - dtHoraCarregamentoParametro;
                            // TempoPadraoParametrosRecarregar is read as minutes. With a value of
                            // 5 and a load at 10:00:00, a pass at 10:04:59 keeps the parameters
                            // and a pass at 10:05:00 reloads them, because the test is >=. A value
                            // of 0 reloads on every pass.
                            if (diferencaHoraCarregamento >= new TimeSpan(0, ParametroSistema.TempoPadraoParametrosRecarregar, 0))
                            {
                                // Reloads into the existing object with this pass's context. If
                                // this throws, the timestamp below is not updated, so the next
                                // pass tries the reload again.
                                ParametroSistema.CarregarParametros(tr.getContext());
                                // Reset only after a successful reload, which restarts the
                                // interval from now.
                                dtHoraCarregamentoParametro = DateTime.Now;
                            }
                        }

                        // Runs the database function with the service code from the freshly
                        // checked parameters and null as the second argument. It sits inside the
                        // same try, so a failure here is logged below and the URL step after it is
                        // skipped.
                        new fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(tr.getContext()).Executar(ParametroSistema.CodigoServico, null);

                        //preenche na variavel a raiz para chamada do webserive de emissao
                        cUrlWebService = ParametroSistema.EDIWS_RaizUrl;

                        // Verifica se campo de url do serviço web está terminando com caracter "/" //
                        if (cUrlWebService.Substring(cUrlWebService.Length - 1, 1) != "/")
                        {
                            // A root ending in "ws" becomes "ws/", and a root already ending in
                            // "/" is left as is. An empty root makes Substring(-1, 1) throw
                            // ArgumentOutOfRangeException, which the catch below logs, and
                            // cUrlWebService stays empty.
                            cUrlWebService = cUrlWebService + "/";
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is only logged, not rethrown, so the thread dispatch below
                        // still runs with whatever ParametroSistema currently holds: the previous
                        // load, a partial result, or null on a first pass that failed.
                        dbloglocal.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarProcedimento_ErroCarregarParametros", ex, true, EventoWindowsLog, EventoWindowsFonte);
                    }

                    // Called after the parameter step whether or not it failed, and before any of
                    // the checks below read ControleExecucaoThread.
                    RemoveThreadLista(dbloglocal);

                    //CTe
                    if (ParametroSistema.processarCTe)
                    {
                        // Starts the CTe routine only when no entry has both processo and controle
                        // equal to "CTE". String == is ordinal and case-sensitive, so any code
                        // that looks up or removes this entry must use exactly the same spelling.
                        if (ControleExecucaoThread.Where(x => x.processo == "CTE" && x.controle == "CTE").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            // Both fields carry the same key, and the presence check above
                            // requires both to match.
                            control.processo = "CTE";
                            control.controle = "CTE";
                            // Stamps when this thread was started for this entry.
                            control.dtexecucao = DateTime.Now;
                            // A new Thread is a foreground thread by default, so while it runs it
                            // keeps the process alive. The anonymous delegate runs the routine
                            // with no arguments and reads its state from this instance.
                            control.thrd = new Thread(delegate ()
                            {
                                ExecutarProcedimentoCTe();
                            });
                            // The thread starts before its entry is added to the list, so the
                            // routine may already be running when the entry appears.
                            control.thrd.Start();

                            // From this point on, later passes see the "CTE" key and skip starting
                            // a second CTe thread while the entry stays in the list.
                            ControleExecucaoThread.Add(control);
                            // Debug record of the added entry, with the process and control keys
                            // as the leading values, the middle slots passed as null, and
                            // "ADICIONADO" as the last value.
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    if (ParametroSistema.processarCTeAguardandoProcessamento)
                    {
                        // Key "CTEAG", gated by processarCTeAguardandoProcessamento. It gets its
                        // own thread, separate from the "CTE" one, so both can run at the same
                        // time when both flags are on.
                        if (ControleExecucaoThread.Where(x => x.processo == "CTEAG" && x.controle == "CTEAG").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "CTEAG";
                            control.controle = "CTEAG";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                // The delegate calls ThreadCTE_AguardandoProcessamento, not an
                                // ExecutarProcedimento method as the CTe block does.
                                ThreadCTE_AguardandoProcessamento();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //NFS
                    if (ParametroSistema.processarNFSe)
                    {
                        // Key "NFSE", gated by processarNFSe. It follows the same check, start,
                        // add and log order as the CTe block.
                        if (ControleExecucaoThread.Where(x => x.processo == "NFSE" && x.controle == "NFSE").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "NFSE";
                            control.controle = "NFSE";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                // Runs the NFS-e routine on its own thread.
                                ExecutarProcedimentoNFSe();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //NFe
                    if (ParametroSistema.processarNFe)
                    {
                        // Key "NFE", gated by processarNFe. It is independent of the "MDE" key
                        // below, even though both deal with NF-e.
                        if (ControleExecucaoThread.Where(x => x.processo == "NFE" && x.controle == "NFE").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "NFE";
                            control.controle = "NFE";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ExecutarProcedimentoNFe();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //IntegraçãoFusion
                    if (ParametroSistema.processarIntegracaoFUSION)
                    {
                        // Key "INTEGRACAOFUSION", gated by processarIntegracaoFUSION.
                        if (ControleExecucaoThread.Where(x => x.processo == "INTEGRACAOFUSION" && x.controle == "INTEGRACAOFUSION").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "INTEGRACAOFUSION";
                            control.controle = "INTEGRACAOFUSION";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ExecutarProcedimentoIntegracaoFusion();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //INTEGRAÇÃO MDE
                    if (ParametroSistema.processarNFe_EventoMDE)
                    {
                        // Key "MDE", gated by processarNFe_EventoMDE. The routine started is
                        // ExecutarProcedimentoMDe.
                        if (ControleExecucaoThread.Where(x => x.processo == "MDE" && x.controle == "MDE").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "MDE";
                            control.controle = "MDE";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ExecutarProcedimentoMDe();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //PEF
                    if (ParametroSistema.processarPEF)
                    {
                        // Key "PEF", gated by processarPEF.
                        if (ControleExecucaoThread.Where(x => x.processo == "PEF" && x.controle == "PEF").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "PEF";
                            control.controle = "PEF";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ExecutarProcedimentoPEF();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //PEF Encerramento
                    if(ParametroSistema.processarEncerramentoAutomaticoPEF)
                    {
                        // Key "EncerramentoPEF" is written in mixed case, unlike most keys here. A
                        // lookup spelled "ENCERRAMENTOPEF" would not match it.
                        if (ControleExecucaoThread.Where(x => x.processo == "EncerramentoPEF" && x.controle == "EncerramentoPEF").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "EncerramentoPEF";
                            control.controle = "EncerramentoPEF";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                // Runs the PEF closing routine, separate from the "PEF" thread
                                // started above.
                                ExecutarProcedimentoPEFEncerramento();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }


                    //MDFe
                    if (ParametroSistema.processarMDFe)
                    {
                        // Key "MDFE", gated by processarMDFe.
                        if (ControleExecucaoThread.Where(x => x.processo == "MDFE" && x.controle == "MDFE").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "MDFE";
                            control.controle = "MDFE";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ExecutarProcedimentoMDFe();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //MDFe Encerramento
                    if (ParametroSistema.processarEncerramentoAutomaticoMDFE)
                    {
                        // Key "MDFEEncerramento", gated by processarEncerramentoAutomaticoMDFE. It
                        // is in mixed case and runs ThreadMDFeEncerramento independently of the
                        // "MDFE" thread.
                        if (ControleExecucaoThread.Where(x => x.processo == "MDFEEncerramento" && x.controle == "MDFEEncerramento").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "MDFEEncerramento";
                            control.controle = "MDFEEncerramento";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ThreadMDFeEncerramento();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //GERENCIAMENTO RISCO
                    if (ParametroSistema.processarGerenciamentoRisco)
                    {
                        // Key "GERENCIAMENTORISCO", gated by processarGerenciamentoRisco. It is
                        // separate from the "DadosAuxiliares" key further down.
                        if (ControleExecucaoThread.Where(x => x.processo == "GERENCIAMENTORISCO" && x.controle == "GERENCIAMENTORISCO").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "GERENCIAMENTORISCO";
                            control.controle = "GERENCIAMENTORISCO";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ExecutarProcedimentoGerenciamentoRisco();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //BAIXAR XML POR CHAVE ACESSO
                    if (ParametroSistema.DownloadXMLChaveAcesso)
                    {
                        // Key "DOWNLOADXML", gated by DownloadXMLChaveAcesso. This flag name has
                        // no "processar" prefix, unlike the others.
                        if (ControleExecucaoThread.Where(x => x.processo == "DOWNLOADXML" && x.controle == "DOWNLOADXML").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "DOWNLOADXML";
                            control.controle = "DOWNLOADXML";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ThreadDownloadXML();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //FILA CANCELAMENTO
                    if (ParametroSistema.processarFilaCancelamento)
                    {
                        // Key "FILACANCELAMENTO", gated by processarFilaCancelamento.
                        if (ControleExecucaoThread.Where(x => x.processo == "FILACANCELAMENTO" && x.controle == "FILACANCELAMENTO").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "FILACANCELAMENTO";
                            control.controle = "FILACANCELAMENTO";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ThreadFilaCancelamento();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //AVERBACAO DE CARGA
                    if (ParametroSistema.processarAverbacaoCTe || ParametroSistema.processarAverbacaoNFS || ParametroSistema.processarAverbacaoMDFe || ParametroSistema.processarAverbacaoColeta)
                    {
                        // A single "AVERBACAO" thread serves all four averbação flags. It starts
                        // when any one of CTe, NFS, MDFe or Coleta is enabled, and turning on more
                        // flags does not add further threads.
                        if (ControleExecucaoThread.Where(x => x.processo == "AVERBACAO" && x.controle == "AVERBACAO").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "AVERBACAO";
                            control.controle = "AVERBACAO";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                // The same routine is started whichever flag triggered the block.
                                ExecutarProcedimentoAverbacao();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                     //GNRE
                     if (ParametroSistema.processarGNRE)
                    {
                        // Key "GNRE", gated by processarGNRE.
                        if (ControleExecucaoThread.Where(x => x.processo == "GNRE" && x.controle == "GNRE").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "GNRE";
                            control.controle = "GNRE";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ExecutarProcedimentoGNRE();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //DADOS AUXILIARES GERENCIADORA RISCO
                    if (ParametroSistema.processarDadosAuxiliaresGerenciadoraRisco)
                    {
                        // Key "DadosAuxiliares" is in mixed case and gated by
                        // processarDadosAuxiliaresGerenciadoraRisco.
                        if (ControleExecucaoThread.Where(x => x.processo == "DadosAuxiliares" && x.controle == "DadosAuxiliares").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "DadosAuxiliares";
                            control.controle = "DadosAuxiliares";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ExecutarProcedimentoDadosAuxiliares();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    //REINF
                    if (ParametroSistema.processarREINF)
                    {
                        // Key "REINF", gated by processarREINF.
                        if (ControleExecucaoThread.Where(x => x.processo == "REINF" && x.controle == "REINF").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "REINF";
                            control.controle = "REINF";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ThreadREINF();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }

                    // Integração SemParar
                    if (ParametroSistema.processarSemParar)
                    {
                        // Key "SEMPARAR", gated by processarSemParar. It is separate from the
                        // "VALEPEDAGIO" key below.
                        if (ControleExecucaoThread.Where(x => x.processo == "SEMPARAR" && x.controle == "SEMPARAR").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "SEMPARAR";
                            control.controle = "SEMPARAR";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ThreadSemParar();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }


                    // Integração ValePedagio
                    if (ParametroSistema.processarValePedagio)
                    {
                        // Key "VALEPEDAGIO", gated by processarValePedagio. This is the last
                        // process checked in a pass.
                        if (ControleExecucaoThread.Where(x => x.processo == "VALEPEDAGIO" && x.controle == "VALEPEDAGIO").FirstOrDefault() == null)
                        {
                            ControleEmissao control = new ControleEmissao();
                            control.processo = "VALEPEDAGIO";
                            control.controle = "VALEPEDAGIO";
                            control.dtexecucao = DateTime.Now;
                            control.thrd = new Thread(delegate ()
                            {
                                ExecutarProcedimentoValePedagio();
                            });
                            control.thrd.Start();

                            ControleExecucaoThread.Add(control);
                            dbloglocal.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", control.processo, control.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the inner parameter block, including a null
                // ParametroSistema reaching the flag checks and errors from disposing the
                // transaction. dbloglocal is out of scope here, so the exception is written to the
                // Windows event log as an Error entry instead.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }
    }
}

/*
 * Holds one BancoContexto for its whole lifetime and forwards Begin, Commit, Rollback and the log
 * callback to it; Dispose disposes that context.
 */
using System;

namespace Repositorio.DAL.Contexto
{
    /// <summary>
    /// Unidade de trabalho dos serviços: um contexto de banco e, quando iniciada com Begin, uma transação.
    /// </summary>
    public class Transacao : IDisposable
    {
        private readonly BancoContexto contexto = new BancoContexto();

        public Transacao()
        {
        }

        public Transacao(Action<string> pProcedureLog)
        {
            contexto.Log = pProcedureLog;
        }

        /// <summary>
        /// Returns the same context on every call. Passing it to a FuncaoBase(BancoContexto)
        /// subclass lets that call share this transaction, and the context is left for this object
        /// to dispose.
        /// </summary>
        public BancoContexto getContext()
        {
            return contexto;
        }

        public void SetProcedureLog(Action<string> pProcedureLog)
        {
            contexto.Log = pProcedureLog;
        }

        public void Begin()
        {
            contexto.Begin();
        }

        public void Commit()
        {
            contexto.Commit();
        }

        public void Rollback()
        {
            contexto.Rollback();
        }

        public void Dispose()
        {
            contexto.Dispose();
        }
    }
}

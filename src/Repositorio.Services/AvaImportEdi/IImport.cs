/*
 * Base type for EDI importers. executeImport handles one file for a schedule and returns its log
 * rows, and executeProcessing runs schedule-level work. OnComplete raises Complete with the file,
 * the schedule and the rows, and does nothing when no handler is attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.Services.AvaImportEdi
{
    public abstract class IImport
    {
        public event EventHandler<EdiExecuteCompleteEventArgs> Complete;
        public abstract IList<EdiProgramacao_Log> executeImport(FileInfo file, ediprogramacao agenda);

        protected virtual void OnComplete(FileInfo fileinfo, ediprogramacao agenda, IList<EdiProgramacao_Log> retorno)
        {
            if (this.Complete != null)
                this.Complete(this, new EdiExecuteCompleteEventArgs()
                {
                    Fileinfo = fileinfo,
                    Agenda = agenda,
                    Retorno = retorno
                });
        }

        public abstract void executeProcessing(ediprogramacao ediProgramacao);
    }
}

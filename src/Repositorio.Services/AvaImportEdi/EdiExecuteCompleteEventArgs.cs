/*
 * Carries the data of an importer's Complete event: the log rows produced, the imported file and
 * its schedule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.Services.AvaImportEdi
{
    public class EdiExecuteCompleteEventArgs : EventArgs
    {
        public IList<EdiProgramacao_Log> Retorno { get; set; }
        public FileInfo Fileinfo { get; set; }
        public ediprogramacao Agenda { get; set; }

    }
}

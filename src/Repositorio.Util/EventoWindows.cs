/*
 * Writes a message, and optionally exception details, to the system event log under a source name.
 * It registers the source under a log the first time that source is seen. The two shorter
 * overloads pass a null description and delegate to the full method.
 */
using System;
using System.Diagnostics;

namespace Repositorio.Util
{
    /// <summary>
    /// Grava no log de eventos do sistema (no Mono, MONO_EVENTLOG_TYPE=local:pasta guarda os eventos em arquivos).
    /// </summary>
    public static class EventoWindows
    {
        public static void GravarEvento(string pEventoWindowsLog, string pEventoWindowsFonte, string pDescricao, EventLogEntryType pTipoEvento = EventLogEntryType.Error, Exception pException = null)
        {
            string texto = pDescricao ?? "";
            // Exception details go on a new line after the description, or stand alone when the
            // description is empty.
            if (pException != null)
                texto += (texto.Length > 0 ? Environment.NewLine : "") + string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}",
                    pException.Message, pException.InnerException, pException.StackTrace);
            try
            {
                // The source defaults to "Repositorio.Services" and the log defaults to
                // "Application".
                string fonte = string.IsNullOrEmpty(pEventoWindowsFonte) ? "Repositorio.Services" : pEventoWindowsFonte;
                if (!EventLog.SourceExists(fonte))
                    EventLog.CreateEventSource(fonte, string.IsNullOrEmpty(pEventoWindowsLog) ? "Application" : pEventoWindowsLog);
                // The text is cut to its first 30000 characters before it is written.
                EventLog.WriteEntry(fonte, texto.Length > 30000 ? texto.Substring(0, 30000) : texto, pTipoEvento);
            }
            catch (Exception ex)
            {
                // Any failure, such as being unable to create the source, is written to standard
                // error instead, so logging never throws to the caller.
                Console.Error.WriteLine("[{0}] {1} {2}{3}(evento não gravado: {4})", pEventoWindowsFonte, pTipoEvento, texto, Environment.NewLine, ex.Message);
            }
        }

        public static void GravarEvento(string EventoWindowsLog, string EventoWindowsFonte, EventLogEntryType EntryType, Exception exception)
        {
            GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EntryType, exception);
        }

        public static void GravarEvento(string EventoWindowsLog, string EventoWindowsFonte, Exception _exception)
        {
            GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, _exception);
        }
    }
}

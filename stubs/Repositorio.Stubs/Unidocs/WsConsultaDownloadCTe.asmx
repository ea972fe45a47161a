<%@ WebService Language="C#" Class="Repositorio.Stubs.WsConsultaDownloadCTe, Repositorio.Stubs" %>

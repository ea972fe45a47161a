<%@ WebService Language="C#" Class="Repositorio.Stubs.NFeDistribuicaoDFe, Repositorio.Stubs" %>

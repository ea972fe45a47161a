<%@ WebService Language="C#" Class="Repositorio.Stubs.CTeDistribuicaoDFe, Repositorio.Stubs" %>

<%@ WebService Language="C#" Class="Repositorio.Stubs.SolriRa, Repositorio.Stubs" %>

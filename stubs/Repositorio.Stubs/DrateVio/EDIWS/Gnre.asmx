<%@ WebService Language="C#" Class="Repositorio.Stubs.Gnre, Repositorio.Stubs" %>

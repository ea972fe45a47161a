<%@ WebService Language="C#" Class="Repositorio.Stubs.PEF, Repositorio.Stubs" %>

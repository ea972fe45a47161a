<%@ WebService Language="C#" Class="Repositorio.Stubs.SimConsulta, Repositorio.Stubs" %>

<%@ WebService Language="C#" Class="Repositorio.Stubs.SeniorResultadosExames, Repositorio.Stubs" %>

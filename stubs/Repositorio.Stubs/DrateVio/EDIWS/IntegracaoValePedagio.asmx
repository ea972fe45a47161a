<%@ WebService Language="C#" Class="Repositorio.Stubs.IntegracaoValePedagio, Repositorio.Stubs" %>

<%@ WebService Language="C#" Class="Repositorio.Stubs.WebRPT, Repositorio.Stubs" %>

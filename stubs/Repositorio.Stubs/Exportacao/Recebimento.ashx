<%@ WebHandler Language="C#" Class="Repositorio.Stubs.Recebimento, Repositorio.Stubs" %>

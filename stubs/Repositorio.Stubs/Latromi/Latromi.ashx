<%@ WebHandler Language="C#" Class="Repositorio.Stubs.Latromi, Repositorio.Stubs" %>

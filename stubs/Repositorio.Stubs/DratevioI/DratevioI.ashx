<%@ WebHandler Language="C#" Class="Repositorio.Stubs.DratevioI, Repositorio.Stubs" %>

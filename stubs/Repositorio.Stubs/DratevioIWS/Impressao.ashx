<%@ WebHandler Language="C#" Class="Repositorio.Stubs.DratevioIWS, Repositorio.Stubs" %>

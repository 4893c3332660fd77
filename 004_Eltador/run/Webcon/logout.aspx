<%@ Page Language="C#" AutoEventWireup="false" Inherits="Eltador.logout" %>

<%@ Page Language="C#" Inherits="WebSign.WebSign" AutoEventWireup="false" %>

<%@ Page Language="C#" Inherits="WebSign.PicSign" AutoEventWireup="false" %>

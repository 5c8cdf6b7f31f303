<%@ Page Language="C#" Inherits="MagSite.DefaultPage" AutoEventWireup="true" %>

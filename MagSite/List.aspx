<%@ Page Language="C#" Inherits="MagSite.List" AutoEventWireup="true" %>

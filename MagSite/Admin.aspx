<%@ Page Language="C#" Inherits="MagSite.Admin" AutoEventWireup="true" %>

<%@ Page Language="C#" Inherits="MagSite.Content" AutoEventWireup="true" %>

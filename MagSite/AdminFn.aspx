<%@ Page Language="C#" Inherits="MagSite.AdminFn" AutoEventWireup="true" %>

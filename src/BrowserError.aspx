<%@ Page Language="C#" AutoEventWireup="true" CodeFile="BrowserError.aspx.cs" Inherits="BrowserError" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Olieudskiller - Browser</title>
</head>
<body>
    <p>Din browser understøttes ikke.<br />Brug venligst en nyere browser.</p>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" CodeFile="UploadPicture.aspx.cs" Inherits="UploadPicture" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Olieudskiller - Upload billede</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Billede: <asp:FileUpload ID="Fileupload_Pictures" runat="server" /></p>
        <p>Kommentar: <asp:TextBox ID="TextBox_Comment" runat="server" /></p>
        <asp:Button ID="Button_SavePicture" runat="server" Text="Gem billede" OnClick="Button_SavePicture_Click" />
    </form>
</body>
</html>

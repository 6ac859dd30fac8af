<%@ Page Language="C#" %>
<%-- Test-only page: test.sh puts it into src/ while the tests run. It sets what the part of the program
     that picks a separator and Default.aspx set before UploadPicture.aspx opens. --%>
<%
    Session["sep_seq_no"] = Request.QueryString["sep_seq_no"];
    Session["Language"] = Request.QueryString["Language"];
%>

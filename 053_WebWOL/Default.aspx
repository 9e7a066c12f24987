<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="src/_Default.aspx.cs" Inherits="WebWOL._Default" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Wake-on-LAN</title>
</head>
<body>
    <form id="form1" runat="server">
        <ajaxToolkit:ToolkitScriptManager ID="ToolkitScriptManager1" runat="server" />
        <ajaxToolkit:TextBoxWatermarkExtender ID="Watermark1" runat="server" />
        <ajaxToolkit:TextBoxWatermarkExtender ID="Watermark2" runat="server" />

        <asp:Literal ID="PipeWarning" runat="server" Text="<p>The wake-up was not sent.</p>" />
        <asp:Literal ID="PipeError" runat="server" Text="<p>The web console can't communicate with the Core Console service.</p>" />

        <asp:Label ID="SelectLbl" runat="server" Text="Show:" />
        <asp:RadioButtonList ID="RadioButtonListUsrOrAll" runat="server" AutoPostBack="true"
            OnSelectedIndexChanged="RadioButtonListUsrOrAll_SelectedIndexChanged">
            <asp:ListItem Value="userWks" Text="Workstations in the link" />
            <asp:ListItem Value="allManaged" Text="All managed workstations" />
        </asp:RadioButtonList>

        <asp:Label ID="ErrorPlaceholder" runat="server" ForeColor="Red" />

        <asp:UpdatePanel ID="UpdatePanelButtonWakeUp1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Button ID="ButtonWakeUp" runat="server" Text="Wake up" OnClick="ButtonWakeUp_OnClick" />
                <asp:Button ID="btnUpdate" runat="server" Text="Refresh" OnClick="btnUpdate_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>

        <asp:Table ID="tblControls" runat="server">
            <asp:TableRow>
                <asp:TableCell>
                    <asp:DropDownList ID="ComboFilter" runat="server" AutoPostBack="true"
                        OnSelectedIndexChanged="ComboFilter_SelectedIndexChanged" OnPreRender="Watermark" />
                </asp:TableCell>
                <asp:TableCell>
                    <asp:TextBox ID="TextBoxMultiPurpose1" runat="server" />
                    <asp:TextBox ID="TextBoxMultiPurpose2" runat="server" />
                </asp:TableCell>
                <asp:TableCell>
                    <asp:Button ID="ButtonSearch" runat="server" Text="Search" OnClick="ButtonSearch_Click" />
                </asp:TableCell>
                <asp:TableCell>
                    <asp:UpdatePanel ID="UpdatePanelTextBoxSelectedCount" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <asp:Literal ID="LiteralSelectedWksCount" runat="server" Text="Selected workstations: " />
                            <asp:Literal ID="TextBoxSelectedCount" runat="server" />
                        </ContentTemplate>
                    </asp:UpdatePanel>
                </asp:TableCell>
            </asp:TableRow>
        </asp:Table>

        <asp:UpdatePanel ID="wksUpdatePanel" runat="server">
            <ContentTemplate>
                <%-- The column order is WebWOL._Default.ColPosition. --%>
                <asp:GridView ID="grdWks" runat="server" AutoGenerateColumns="false" AllowPaging="true"
                    DataKeyNames="MachineId,MachineName"
                    OnDataBound="GrdWks_OnDataBound" OnPageIndexChanging="GrdWks_OnPageIndexChanging"
                    OnRowDataBound="GrdWks_OnRowDataBound">
                    <Columns>
                        <asp:TemplateField>
                            <HeaderTemplate>
                                <asp:CheckBox ID="SelectAll" runat="server" AutoPostBack="true" OnCheckedChanged="SelectAll_OnCheckedChanged" />
                            </HeaderTemplate>
                            <ItemTemplate>
                                <asp:CheckBox ID="SelectWks" runat="server" AutoPostBack="true" OnCheckedChanged="SelectWks_OnCheckedChanged" />
                            </ItemTemplate>
                        </asp:TemplateField>
                        <asp:BoundField DataField="IpAddresses" HeaderText="IpAddresses" />
                        <asp:BoundField DataField="MacAddresses" HeaderText="MacAddress" />
                        <asp:BoundField DataField="MachineName" HeaderText="Name" />
                        <asp:TemplateField HeaderText="LastCoreEvent">
                            <ItemTemplate><%# FormatCoreEventId(Eval("LastCoreEvent"), Eval("MachineId")) %></ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField>
                            <HeaderTemplate><%# FormatHeader("Relay") %></HeaderTemplate>
                            <ItemTemplate>
                                <asp:Image ID="RelayImage" runat="server" ImageUrl='<%# SetImage(Eval("Relay")) %>' />
                            </ItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <asp:Timer ID="RefreshTimer" runat="server" Interval="10000" OnTick="OnRefreshTimerTick" />
            </ContentTemplate>
        </asp:UpdatePanel>

        <asp:UpdatePanel ID="UpdatePanelButtonWakeUp2" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Button ID="ButtonWakeUp2" runat="server" Text="Wake up" OnClick="ButtonWakeUp_OnClick" />
                <asp:Button ID="btnUpdate2" runat="server" Text="Refresh" OnClick="btnUpdate_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>

        <asp:Literal ID="LiteralShow" runat="server" Text="Show " />
        <asp:DropDownList ID="ComboMaxRows" runat="server" AutoPostBack="true"
            OnSelectedIndexChanged="ComboMaxRows_SelectedIndexChanged" />
        <asp:Literal ID="LiteralWksPerPage" runat="server" Text=" workstations a page" />
    </form>
</body>
</html>

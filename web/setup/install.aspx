<%@ Page Language="C#" AutoEventWireup="true" CodeFile="install.aspx.cs" Inherits="setup_install" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title>安装</title>
</head>
<body>
    <form id="form1" runat="server">
    <asp:Wizard ID="Wizard1" runat="server" ActiveStepIndex="0" DisplaySideBar="false"
        OnNextButtonClick="Wizard1_NextButtonClick" OnFinishButtonClick="Wizard1_FinishButtonClick">
        <WizardSteps>
            <asp:WizardStep ID="WizardStep1" runat="server" Title="数据库">
                数据库名：<asp:TextBox ID="ctldbnametextbox" runat="server"></asp:TextBox><br />
                用户名：<asp:TextBox ID="ctldbusernametextbox" runat="server"></asp:TextBox><br />
                密码：<asp:TextBox ID="ctldbpasswordtextbox" runat="server"></asp:TextBox><br />
                <asp:Label ID="ctldberrmsglabel" runat="server"></asp:Label>
            </asp:WizardStep>
            <asp:WizardStep ID="WizardStep2" runat="server" Title="创建数据表">
                创建数据表。<br />
                <asp:Label ID="ctlcreatetablelabel" runat="server"></asp:Label>
            </asp:WizardStep>
            <asp:WizardStep ID="WizardStep3" runat="server" Title="保存配置">
                保存数据库配置到web.config。<br />
                <asp:Label ID="ctlsavemysqlconfiglabel" runat="server"></asp:Label>
            </asp:WizardStep>
            <asp:WizardStep ID="WizardStep4" runat="server" Title="初始化数据">
                初始化MongoDB数据（线路、顶级域名）。<br />
                <asp:Label ID="ctlmongodbdataerrlabel" runat="server"></asp:Label>
            </asp:WizardStep>
            <asp:WizardStep ID="WizardStep5" runat="server" Title="管理员">
                管理员用户名：<asp:TextBox ID="ctlusernametextbox" runat="server"></asp:TextBox><br />
                管理员密码：<asp:TextBox ID="ctlpasswordtextbox" runat="server" TextMode="Password"></asp:TextBox>
            </asp:WizardStep>
            <asp:WizardStep ID="WizardStep6" runat="server" Title="完成" StepType="Finish">
                安装完毕，点击完成。
            </asp:WizardStep>
        </WizardSteps>
    </asp:Wizard>
    </form>
</body>
</html>

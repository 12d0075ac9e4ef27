using System.Collections.Generic;
using System.IO;
using Access_Control_Manager;
using Opc.Ua;
using Xunit;
using static Access_Control_Manager.UserAccessControlManager;

public class PermissionTests
{
    // AccessControl.xml beside UserAccounts.xml: device "Plant" allows reading and denies writing
    // to the product user account "operator"; nothing is allowed by default.
    private static UserAccessControlManager LoadServer(out string dir)
    {
        dir = Path.Combine(Path.GetTempPath(), "acl_" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        string accounts = Path.Combine(dir, "UserAccounts.xml");
        string acl = Path.Combine(dir, "AccessControl.xml");

        // Passwords are DPAPI-protected, so the account file is written through the manager.
        var manager = UserAccountManager.Parse(accounts);
        manager.AddAccount("7f3c", "operator", "op-pass", "shift operator");
        manager.Save();

        // Operation 25 = AllowRead (1) | DenyWrite (8) | AllowBrowse (16).
        File.WriteAllText(acl,
            "<UserAccessControl><UserAccountFilePath>" + accounts + "</UserAccountFilePath>" +
            "<Options Enabled=\"true\" AllowAll=\"false\" />" +
            "<RootResource><Server ID=\"Plant\">" +
            "<OpcUserAccountAccessControlEntry SecurityType=\"OPCUserAccount\" SID=\"7f3c\" Operation=\"25\" />" +
            "</Server></RootResource></UserAccessControl>");

        return new UserAccessControlManager(acl, "Plant");
    }

    private static SecurityObject Request(AccessType type, string user, string password)
    {
        var token = new UserNameIdentityToken { UserName = user, DecryptedPassword = password };
        return new SecurityObject(type, "ns=2;s=Plant.Tank1", null, "operator", null, null, token, new List<string> { "Plant", "Tank1" })
        {
            SessionID = "session-1",
        };
    }

    [Fact]
    public void ReadIsAllowedAndWriteDeniedForTheAccount()
    {
        var server = LoadServer(out string dir);
        Assert.True(server.Enabled);

        var read = Request(AccessType.Read, "operator", "op-pass");
        Assert.True(server.CheckPermission(read));

        var write = Request(AccessType.Write, "operator", "op-pass");
        Assert.False(server.CheckPermission(write));
        Assert.Equal(SecurityObject.RejectionType.AccessRejected, write.RejectionClause);

        Assert.Contains("operator", File.ReadAllText(Path.Combine(dir, "UserAccounts.xml")));
        Assert.DoesNotContain("op-pass", File.ReadAllText(Path.Combine(dir, "UserAccounts.xml")));
    }

    [Fact]
    public void WrongPasswordFallsBackToTheDefaultRefusal()
    {
        var server = LoadServer(out _);
        var read = Request(AccessType.Read, "operator", "guess");
        Assert.False(server.CheckPermission(read));
        Assert.Equal(SecurityObject.RejectionType.NotAllowedByDefault, read.RejectionClause);
    }

    [Fact]
    public void ConnectWithAnEmptyRootGetsTheDefaultPolicy()
    {
        string dir = Path.Combine(Path.GetTempPath(), "acl_" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        string acl = Path.Combine(dir, "AccessControl.xml");
        File.WriteAllText(acl,
            "<UserAccessControl><UserAccountFilePath>" + Path.Combine(dir, "UserAccounts.xml") + "</UserAccountFilePath>" +
            "<Options Enabled=\"true\" AllowAll=\"true\" /><RootResource /></UserAccessControl>");
        var server = new UserAccessControlManager(acl, "Plant");

        Assert.True(server.CheckPermission(Request(AccessType.Connect, "operator", "op-pass")));
    }
}

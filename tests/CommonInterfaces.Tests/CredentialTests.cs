using System;
using System.IO;
using System.Linq;
using CommonInterfaces;
using Xunit;

public class CredentialTests
{
    [Fact]
    public void UsernameAndPasswordAreStoredEncryptedAndReadBack()
    {
        string path = Path.Combine(Path.GetTempPath(), ServerCredentials.GetFileName("opc.tcp://localhost:57888/OpcExpert"));
        File.Delete(path);
        try
        {
            Assert.True(UACredentials.SetUsernamePassword(path, "operator", "s3cr3t!"));

            string xml = File.ReadAllText(path);
            Assert.DoesNotContain("s3cr3t!", xml);
            Assert.DoesNotContain("operator", xml);

            UACredentials read = UACredentials.Parse(path);
            Assert.Equal("operator", read.Credentials.Address);
            Assert.Equal("s3cr3t!", read.Credentials.Password);

            // A second call only replaces the login fields of the existing file.
            Assert.True(UACredentials.SetUsernamePassword(path, "admin", "other"));
            Assert.Equal("other", UACredentials.Parse(path).Credentials.Password);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void CredentialFileOfThisMachineIsNamedAfterIt()
    {
        Assert.Equal("UACredentials-" + Environment.MachineName + "-57888.xml", ServerCredentials.GetFileName("opc.tcp://127.0.0.1:57888/OpcExpert"));
        Assert.Equal("UACredentials-plant7-4840.xml", ServerCredentials.GetFileName("opc.tcp://plant7:4840"));
    }

    [Fact]
    public void DataThatIsNotProtectedDecryptsToNothing()
    {
        Assert.Equal("", Interfaces.ToInsecureString(Interfaces.DecryptString("bm90IHByb3RlY3RlZA==")));
        Assert.Equal("", Interfaces.ToInsecureString(Interfaces.DecryptString("%%%")));
    }

    [Fact]
    public void KnownServersListGivesTheFlagsOfEachColumn()
    {
        string csv = "Vendor,Description,ProgID,GUID,Support,DA1,DA2,DA3,AE,HDA,UA,Xi\n" +
                     "Acme,\"Acme, DA\",Acme.DA.1,{11111111-1111-1111-1111-111111111111},\"yes\",0,1,1,0,0,0,0\n" +
                     "Acme,Acme UA,opc.tcp://localhost:4840,,,0,0,0,0,0,1,0\n";
        var servers = Utilities.LoadKnownOPCServers(csv, "plant7", false);
        Assert.Equal(2, servers.Count);
        var da = servers.Single(s => s.ProgID == "Acme.DA.1");
        Assert.Equal("Acme, DA", da.Description);
        Assert.Equal(Utilities.ServerType.DA_2_0 | Utilities.ServerType.DA_3_0, da.Type);
        Assert.Equal(Utilities.ServerType.UA, servers.Single(s => s.ProgID.StartsWith("opc.tcp")).Type);
    }
}

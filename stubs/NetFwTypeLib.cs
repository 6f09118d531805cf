// Stand-in for Windows Firewall's COM type library (NetFwTypeLib), which has no package: the
// interfaces WindowsFirewall calls, as plain interfaces. The COM objects they stand for exist only
// on Windows; here creating them fails and WindowsFirewall logs that.
namespace NetFwTypeLib
{
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwProfile
    {
        INetFwAuthorizedApplications AuthorizedApplications { get; }
    }

    public interface INetFwAuthorizedApplications
    {
        void Add(INetFwAuthorizedApplication app);
    }

    public interface INetFwAuthorizedApplication
    {
        string Name { get; set; }
        string ProcessImageFileName { get; set; }
    }
}

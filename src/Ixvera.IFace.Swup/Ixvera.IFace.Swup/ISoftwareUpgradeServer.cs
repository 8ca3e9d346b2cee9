/*
 * Entry point: RegisterClient yields an IServerSession per client name, GetSettingsServer an
 * ISettings by name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ixvera.IFace.Swup
{
    [SuppressMessage("", "S3604")]
    public interface ISoftwareUpgradeServer {
    
        ISettings GetSettingsServer(string name);
    
        IServerSession RegisterClient(string clientName);
    }
}

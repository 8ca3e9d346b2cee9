/*
 * Listener given to IServerSession.SubscribeRuInstallation, told an ident string when an
 * installation starts.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ixvera.IFace.Swup
{
    [SuppressMessage("", "S3604")]
    public interface IRuInstallationNotifications {
    
        void RuInstallationStarted(string ruIdent);
    }
}

/*
 * Callback receiving the success flag of an IBstConfig request, one method for enable and one for
 * disable.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ixvera.IFace.Swup
{
    [SuppressMessage("", "S3604")]
    public interface IBstModificationReply {
    
        void EnableModificationResult(bool succeeded);
    
        void DisableModificationResult(bool succeeded);
    }
}

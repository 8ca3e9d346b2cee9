/*
 * Callback for IServerSession operations, receiving percentage progress updates and a final Result
 * on completion.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ixvera.IFace.Swup
{
    [SuppressMessage("", "S3604")]
    public interface IUpgradeReply {
    
        void UpgradeProgress(int percentageCompleted);
    
        void UpgradeCompleted(Result result);
    }
}

/*
 * Contract for listing BstModification entries and enabling one by id or disabling, with outcomes
 * reported asynchronously through an IBstModificationReply.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Ixvera.IFace.Swup
{
    [SuppressMessage("", "S3604")]
    public interface IBstConfig {
    
        List<BstModification> GetAvailableBstModifications();
    
        void EnableModification(int id, IBstModificationReply reply);
    
        /// <summary>
        /// Unlike EnableModification, it takes no id.
        /// </summary>
        void DisableModification(IBstModificationReply reply);
    }
}

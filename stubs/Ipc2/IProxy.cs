/*
 * Stands in for the maker's Ixvera.Proglibs.Ipc2 library: the calling end of an
 * object that lives on the other end of a connection.
 */

namespace Ixvera.Proglibs.Ipc2
{
    public interface IProxy
    {
        void ReleaseReferences();

        void IncreaseReferenceCount();

        ConnectionHandler GetConnectionHandler();
    }
}

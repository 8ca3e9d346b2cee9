/*
 * Stands in for the maker's Ixvera.Proglibs.Ipc2 library: the stub id of the
 * object that a server registers, which every new connection starts with.
 */

namespace Ixvera.Proglibs.Ipc2
{
    public enum ObjectID
    {
        SINGLETON_OBJECT = 0,
    }
}

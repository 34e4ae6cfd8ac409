using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX
{
    public delegate DsTable MountTableFieldsFromMapping(DsTable table);

    public abstract class BaseMetaData
    {
    }
}
